/*
 * Declares filter configuration operations: reset to defaults, set a highpass and lowpass pair,
 * read filters keyed by band, and make either permanent.
 */
using GalmeNex;
using System.Collections.Generic;

namespace VelvaVia
{
    interface IFilterConfig
    {
        void InitializeToDefault();

        void SetFilter(FilterSummary hpFilter, FilterSummary lpFilter);

        Dictionary<FilterSummary.enFilterBand, FilterSummary> GetFilter();

        void MakeLowpassPermanent();
        void MakeHighpassPermanent();
    }
}

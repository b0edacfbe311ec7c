/*
 * Exposes compounds and dilution-series defaults; the default series is read-only as a property
 * and is replaced through SetDefaultDilutionSeries.
 */
using System.Collections.Generic;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings
{
    public interface ICompoundSettings
    {
        CompoundCollection Compounds { get; }

        bool CumulativeDilutionSeries { get; set; }

        DilutionSeries DefaultDilutionSeries { get; }

        List<CompoundMeta> CompoundsInDatabase { get; }

        void SetDefaultDilutionSeries(DilutionSeries series);
    }
}

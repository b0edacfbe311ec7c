/*
 * Reads and writes a recording device's high-pass and low-pass filter settings as `FilterSummary`
 * objects and computes the IIR coefficients to send with them from the sample rate given at
 * construction. Subclasses decide where the properties are read from, how a filter is written and
 * how it is stored permanently, all for the channel group they pass in. `SetFilter` writes the
 * high-pass filter first, then resets the high-pass filter, and only then writes the low-pass
 * filter. Coefficients always come from Butterworth designs, whatever `FilterFamily` a summary
 * carries; the family only goes into the written properties.
 */
using System;
using System.Collections.Generic;
using Branelor.Usb;
using GalmeNex;

namespace VelvaVia
{
    internal abstract class BaseFilterConfig<T> : IFilterConfig
    {
        protected readonly CMeaUSBDeviceNet meaDevice;
        protected readonly CFilterConfigurationNet filterSetup;
        /// <summary>
        /// Maps a caller's band to the filter number the subclasses pass to the device: Highpass is
        /// 1 and Lowpass is 2. `Unknown` has no entry, so writing or making permanent a summary
        /// with that band throws `KeyNotFoundException`.
        /// </summary>
        protected readonly Dictionary<FilterSummary.enFilterBand, uint> filterNumberDict = new Dictionary<FilterSummary.enFilterBand, uint>
        {
            { FilterSummary.enFilterBand.Highpass, 1 },
            { FilterSummary.enFilterBand.Lowpass, 2 }
        };
        protected readonly T channelGroup;
        /// <summary>
        /// Used only by the two coefficient designers below.
        /// </summary>
        private readonly double sampleRate;

        protected abstract CFilterPropertyNet[] GetFilterConfigurations();
        protected abstract void SetFilterParameter(FilterSummary filter, CFilterCoefficientsNet[] coef);
        protected abstract void MakePermanent(FilterSummary.enFilterBand filterBand);

        protected BaseFilterConfig(CMeaUSBDeviceNet device, double sampleRate, T channelGroup)
        {
            this.sampleRate = sampleRate;
            this.channelGroup = channelGroup;
            meaDevice = device;
            meaDevice.GetMaxSamplingFrequency((int) DacqGroupChannelEnumNet.Array);
            // Needs `meaDevice` to be assigned first, because the configuration object is built on
            // the same device.
            filterSetup = new CFilterConfigurationNet(device);
        }

        public void InitializeToDefault()
        {
            SetButterworthAsDefault();
        }

        private void SetButterworthAsDefault()
        {
            var filters = GetFilter();
            // `GetFilter` only produces these two keys from the device's Highpass and Bandpass
            // slots. If either slot is missing, the device is left unchanged.
            if (!(filters.ContainsKey(FilterSummary.enFilterBand.Highpass) && filters.ContainsKey(FilterSummary.enFilterBand.Lowpass)))
            {
                return;
            }
            filters[FilterSummary.enFilterBand.Highpass].FilterFamily = FilterSummary.enFilterFamily.Butterworth;
            filters[FilterSummary.enFilterBand.Lowpass].FilterFamily = FilterSummary.enFilterFamily.Butterworth;
            // Frequency and order are written back as they were read; only the family changes.
            SetFilter(filters[FilterSummary.enFilterBand.Highpass], filters[FilterSummary.enFilterBand.Lowpass]);
        }

        public void SetFilter(FilterSummary hpFilter, FilterSummary lpFilter)
        {
            // The order matters: the high-pass write ends with a high-pass reset, which happens
            // before the low-pass filter is touched.
            ChangeHpFilter(hpFilter);
            ChangeLpFilter(lpFilter);
        }

        /// <summary>
        /// Only Class2 filters are read. The device's Lowpass (the hardware low-pass) maps to
        /// Unknown, its Bandpass to Lowpass and its Highpass to Highpass, so the "Lowpass" shown to
        /// callers is the device's band-pass slot. Any other band throws.
        /// </summary>
        public Dictionary<FilterSummary.enFilterBand, FilterSummary> GetFilter()
        {
            var filters = new Dictionary<FilterSummary.enFilterBand, FilterSummary>();
            foreach (var filter in GetFilterConfigurations())
            {
                if (filter.FilterType != FilterTypeEnumNet.Class2)
                {
                    continue;
                }
                switch (filter.FilterBand)
                {
                    case FilterBandEnumNet.Lowpass:
                        // Assigning through the indexer means that if the device reports two
                        // Class2 filters with the same band, the later one replaces the earlier.
                        filters[FilterSummary.enFilterBand.Unknown] = MakeFilterSummary(filter);
                        break;
                    case FilterBandEnumNet.Highpass:
                        filters[FilterSummary.enFilterBand.Highpass] = MakeFilterSummary(filter);
                        break;
                    case FilterBandEnumNet.Bandpass:
                        filters[FilterSummary.enFilterBand.Lowpass] = MakeFilterSummary(filter);
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            return filters;
        }

        private FilterSummary MakeFilterSummary(CFilterPropertyNet from)
        {
            // An inactive filter becomes a summary with frequency 0, and every other property
            // keeps its default.
            if (!from.FilterActive)
            {
                return new FilterSummary(0);
            }
            // Band and family are parsed by enum name from the device's values. Band therefore
            // follows the device's name, not the remapped key the summary is filed under in
            // `GetFilter`. A device name with no matching `FilterSummary` member makes
            // `Enum.Parse` throw.
            return new FilterSummary((int)from.CornerFrequencymHz)
            {
                Band = (FilterSummary.enFilterBand) Enum.Parse(typeof (FilterSummary.enFilterBand), from.FilterBand.ToString()),
                FilterFamily = (FilterSummary.enFilterFamily)Enum.Parse(typeof(FilterSummary.enFilterFamily), from.FilterFamily.ToString()),
                Order = (int) from.Order
            };
        }

        private void ChangeHpFilter(FilterSummary hpFilter)
        {
            // Only the first biquad of each design is kept. `coef[0]` holds the requested order
            // and `coef[1]` a first-order design at the same corner frequency. Subclasses pass
            // both slots to the device.
            var coef = new CFilterCoefficientsNet[2];
            coef[0] = GetHpCoefficients(hpFilter.Frequency, hpFilter.Order)[0];
            coef[1] = GetHpCoefficients(hpFilter.Frequency, 1)[0];
            SetFilterParameter(hpFilter, coef);
            // Runs after the new parameters are written, so the reset applies to the filter just
            // written.
            ResetHpFilter();
        }

        private void ChangeLpFilter(FilterSummary lpFilter)
        {
            // The whole biquad array is passed on, and the subclasses read `coef[0]` and `coef[1]`
            // from it. The design must therefore yield at least two biquads.
            var coef = GetLpCoefficients(lpFilter.Frequency, lpFilter.Order);
            SetFilterParameter(lpFilter, coef);
        }

        private CFilterCoefficientsNet[] GetLpCoefficients(double cornerFrequency, int order)
        {
            var iir = new ButterworthFilterLowPassNet(2, order, sampleRate, cornerFrequency, 1.0f);
            return iir.GetBiQuads();
        }

        private CFilterCoefficientsNet[] GetHpCoefficients(double cornerFrequency, int order)
        {
            var iir = new ButterworthFilterHighPassNet(1, order, sampleRate, cornerFrequency, 1.0f);
            return iir.GetBiQuads();
        }

        private void ResetHpFilter()
        {
            filterSetup.ResetHighpassFilter();
        }

        /// <summary>
        /// Reverse of the mapping in GetFilter: Lowpass becomes Bandpass, Highpass becomes Highpass
        /// and any other band falls back to Lowpass. An unknown family falls back to Bessel. The filter is
        /// always written as Class2 and active.
        /// </summary>
        protected CFilterPropertyNet MakeFilterConfiguration(FilterSummary filter)
        {
            // The millihertz frequency and the order are cast straight to `uint` for the device
            // property.
            var freqmillihertz = (uint)filter.FrequencymHz;
            var order = (uint)filter.Order;
            var filterband = FilterBandEnumNet.Lowpass;
            switch (filter.Band)
            {
                case FilterSummary.enFilterBand.Lowpass:
                    filterband = FilterBandEnumNet.Bandpass;
                    break;
                case FilterSummary.enFilterBand.Highpass:
                    filterband = FilterBandEnumNet.Highpass;
                    break;
            }
            
            var filterfamily = FilterFamilyEnumNet.Bessel;
            switch (filter.FilterFamily)
            {
                case FilterSummary.enFilterFamily.Butterworth:
                    filterfamily = FilterFamilyEnumNet.Butterworth;
                    break;
            }
            return new CFilterPropertyNet(freqmillihertz, order, filterband, filterfamily, FilterTypeEnumNet.Class2, true);
        }

        /// <summary>
        /// Both methods pass the caller's band to the subclass, which looks it up in
        /// `filterNumberDict` (Lowpass is 2, Highpass is 1).
        /// </summary>
        public void MakeLowpassPermanent()
        {
            MakePermanent(FilterSummary.enFilterBand.Lowpass);
        }

        public void MakeHighpassPermanent()
        {
            MakePermanent(FilterSummary.enFilterBand.Highpass);
        }
    }
}

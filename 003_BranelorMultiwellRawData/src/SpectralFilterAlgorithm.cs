/*
 * Holds one channel's high-pass, low-pass and notch parameters and builds a filter object for each
 * from them. Parameter changes take effect only when Initialize rebuilds the filters, and
 * FilterDataChunk then runs the active ones on the samples in place. Setters, filtering, reset and
 * initialization share one lock, so a parameter write never lands in the middle of a filter pass
 * or a rebuild.
 */
using Branelor.DataStream;
using Branelor.DspFilterNet;
using Branelor.Multiwell.Settings.RawData;

namespace Branelor.Multiwell.RawData
{
	public class SpectralFilterAlgorithm
	{
		/// <summary>
		/// Guards writes to the parameter fields and the work on the three filter objects; the
		/// getters read without it.
		/// </summary>
		private object settingsLock = new object();

		/// <summary>
		/// Each filter stays null until Initialize builds it, and filtering or reset skips a null
		/// filter.
		/// </summary>
		private FilterNet hpFilter;
		private FilterNet lpFilter;
		private FilterNet notchFilter;

		public int ID { get; }

		private long tick;
		private bool hpActive;
		private SpectralFilterAlgorithmSettings.enFamilyType hpFamilyType;
		private int hpOrder;
		private decimal hpFrequency;
		private decimal hpRippleDb;

		private bool lpActive;
		private SpectralFilterAlgorithmSettings.enFamilyType lpFamilyType;
		private int lpOrder;
		private decimal lpFrequency;
		private decimal lpRippleDb;

		private bool notchActive;
		private decimal notchFrequency;

		/// <summary>
		/// The sample rate is computed as 1,000,000 / Tick, so the default of 50 gives 20,000.
		/// </summary>
		public long Tick
		{
			get => tick;
			set
			{
				lock (settingsLock)
				{
					tick = value;
				}
			}
		}

		public bool HighPassActive
		{
			get => hpActive;
			set
			{
				lock (settingsLock)
				{
					hpActive = value;
				}
			}
		}

		public SpectralFilterAlgorithmSettings.enFamilyType HighPassFamilyType
		{
			get => hpFamilyType;
			set
			{
				lock (settingsLock)
				{
					hpFamilyType = value;
				}
			}
		}

		public int HighPassOrder
		{
			get => hpOrder;
			set
			{
				lock (settingsLock)
				{
					hpOrder = value;
				}
			}
		}

		public decimal HighPassFrequency
		{
			get => hpFrequency;
			set
			{
				lock (settingsLock)
				{
					hpFrequency = value;
				}
			}
		}

		public decimal HighPassRippleDb
		{
			get => hpRippleDb;
			set
			{
				lock (settingsLock)
				{
					hpRippleDb = value;
				}
			}
		}

		public bool LowPassActive
		{
			get => lpActive;
			set
			{
				lock (settingsLock)
				{
					lpActive = value;
				}
			}
		}

		public SpectralFilterAlgorithmSettings.enFamilyType LowPassFamilyType
		{
			get => lpFamilyType;
			set
			{
				lock (settingsLock)
				{
					lpFamilyType = value;
				}
			}
		}

		public int LowPassOrder
		{
			get => lpOrder;
			set
			{
				lock (settingsLock)
				{
					lpOrder = value;
				}
			}
		}

		public decimal LowPassFrequency
		{
			get => lpFrequency;
			set
			{
				lock (settingsLock)
				{
					lpFrequency = value;
				}
			}
		}

		public decimal LowPassRippleDb
		{
			get => lpRippleDb;
			set
			{
				lock (settingsLock)
				{
					lpRippleDb = value;
				}
			}
		}

		public bool NotchActive
		{
			get => notchActive;
			set
			{
				lock (settingsLock)
				{
					notchActive = value;
				}
			}
		}

		public decimal NotchFrequency
		{
			get => notchFrequency;
			set
			{
				lock (settingsLock)
				{
					notchFrequency = value;
				}
			}
		}

		public SpectralFilterAlgorithm(int chID)
		{
			ID = chID;
			tick = 50;  // default value -> 20kHz
		}

		/// <summary>
		/// Runs high-pass, low-pass and notch in that order on the chunk's own sample array and
		/// returns the same chunk. A filter that was never built is skipped even when it is marked
		/// active.
		/// </summary>
		public DataChunk<int> FilterDataChunk(DataChunk<int> data)
		{
			lock (settingsLock)
			{
				// High-Pass
				if (HighPassActive && HighPassFrequency > 0)
				{
					hpFilter?.Process(data.Data);
				}

				// Low-Pass
				if (LowPassActive)
				{
					lpFilter?.Process(data.Data);
				}

				// Notch
				if (NotchActive)
				{
					notchFilter?.Process(data.Data);
				}
			}

			return data;
		}

		public void Reset()
		{
			lock (settingsLock)
			{
				if (HighPassFrequency > 0)
				{
					hpFilter?.ResetState();
				}
				lpFilter?.ResetState();
				notchFilter?.ResetState();
			}
		}

		/// <summary>
		/// Builds a filter only for a positive frequency and an order above -1. When the values
		/// fail that check, a filter built earlier stays in place and keeps running while it is
		/// active.
		/// </summary>
		public void Initialize()
		{
			lock (settingsLock)
			{
				if (HighPassFrequency > 0 && HighPassOrder > -1)
				{
					InitializeHighPass();
				}

				if (LowPassFrequency > 0 && LowPassOrder > -1)
				{
					InitializeLowPass();
				}

				if (NotchFrequency > 0)
				{
					InitializeNotch();
				}
			}
		}

		private void InitializeHighPass()
		{
			ParamsNet paramsNet = new ParamsNet();
			// Converting to double keeps the division fractional, so a tick of 30 gives about
			// 33,333.3.
			paramsNet.SampleRate = 1000000 / (double)Tick;
			paramsNet.Order = HighPassOrder;
			paramsNet.Frequency = (double)HighPassFrequency;

			// Ripple is passed only for the two Chebyshev families; for other families RippleDb is
			// left unset.
			if (HighPassFamilyType == SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevI
				|| HighPassFamilyType == SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevII)
			{
				paramsNet.RippleDb = (double)HighPassRippleDb;
			}

			// The settings family is mapped onto the filter library's family by name, so each
			// setting name must also exist in FamilyType or Enum.Parse throws.
			FamilyType family = (FamilyType)System.Enum.Parse(typeof(FamilyType), HighPassFamilyType.ToString());
			hpFilter = FilterFactoryNet.CreateFilter(family, FilterType.HighPass, paramsNet);
		}

		private void InitializeLowPass()
		{
			ParamsNet paramsNet = new ParamsNet();
			paramsNet.SampleRate = 1000000 / (double)Tick;
			paramsNet.Order = LowPassOrder;
			paramsNet.Frequency = (double)LowPassFrequency;

			if (LowPassFamilyType == SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevI
				|| LowPassFamilyType == SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevII)
			{
				paramsNet.RippleDb = (double)LowPassRippleDb;
			}

			FamilyType family = (FamilyType)System.Enum.Parse(typeof(FamilyType), LowPassFamilyType.ToString());
			lpFilter = FilterFactoryNet.CreateFilter(family, FilterType.LowPass, paramsNet);
		}

		private void InitializeNotch()
		{
			ParamsNet paramsNet = new ParamsNet();
			paramsNet.SampleRate = 1000000 / (double)Tick;
			paramsNet.Frequency = (double)NotchFrequency;

			// The notch always uses the HarrisCutOff family and sets neither an order nor a
			// ripple.
			notchFilter = FilterFactoryNet.CreateFilter(FamilyType.HarrisCutOff, FilterType.NotchPass, paramsNet);
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.MeaTrace;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.Report
{
	/// <summary>
	/// One grid of trace plots per well, with one plot cell for each dose. YMin and YMax stay at
	/// the long extremes until ScaleToMinMax is called.
	/// </summary>
	class TracePlots : IDisposable
	{
		private MeaTraces traces = null;

        public long YMin { get; private set; }
		public long YMax { get; private set; }

		private bool disposed;

		public TracePlots(long tick, long conversionFactor, DilutionSeries doses, int numColumns, int plotWidth, int plotHeight)
		{
			traces = new MeaTraces();

			// The row count is the dose count divided by the column count, rounded up, with at
			// least one row. For example, 8 doses with 4 columns gives 2 rows, and 5 doses gives
			// 2 rows, so the height covers every row.
			int rows = Math.Max(1, (doses.Count + numColumns - 1) / numColumns);

			// The grid spans the plot positions, numColumns minus 1 plot widths and rows minus 1
			// plot heights, so numColumns must be above 1 or the width becomes zero.
			traces.SetGridLayout(numColumns, rows, plotWidth * (numColumns-1), plotHeight * (rows-1));
			traces.Width = plotWidth * (numColumns-1);
			traces.Height = plotHeight * rows;
			for (int doseIndex = 0; doseIndex < doses.Count; doseIndex++)
			{
				var doseLabel = doses.DoseAtIndex(doseIndex).Label;
				// The cell position comes from the dose index. For example, index 5 with 4 columns
				// is placed at column 1 and row 1.
				traces.AddChannel(doseIndex, doseLabel, (doseIndex % numColumns) * plotWidth, (doseIndex / numColumns) * plotHeight);
				traces.SetConversionFactor(doseIndex, conversionFactor);
				traces.SetTick(doseIndex, tick);
				traces.SetChannelLabel(doseIndex, doseLabel);
				traces.XRange = Branelor.Tools.Convert.Time("10 s");
				traces.SetBackColor(Color.White);
				traces.Settings.PlotBackColor = Color.White;
			}

			YMin = long.MaxValue;
			YMax = long.MinValue;
		}

		public void AddData(int doseIndex, int[] data, long timeStamp)
		{
			traces.AddContinuousData(doseIndex, data, timeStamp);
		}

		public void ScaleToMinMax()
		{
			// Adds a 10% margin above and below the data range. For example, a range from 100 to
			// 300 gives a step of 20, so the axis runs from 80 to 320.
			long step = (long)(((traces.GlobalMax - traces.GlobalMin)) * 0.1);
			traces.YRange = new MeaTraceSettings.AxisRange(traces.GlobalMin-step, traces.GlobalMax+step);
			YMin = traces.YRange.Min;
			YMax = traces.YRange.Max;
		}

		public Bitmap Export(int width)
		{
			return traces.ExportBitmap(width, traces.Height);
		}

		public void Clear()
		{
			traces.Reset();
		}

		public void SetConversionFactor(long conversionFactor)
		{
			traces.SetConversionFactor(conversionFactor);
		}

		public void SetTick(long tick)
		{
			traces.SetTick(tick);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					traces?.Dispose();
				}

				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

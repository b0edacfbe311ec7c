/*
 * Keeps one trace figure per well, each showing one chosen channel with a sub-plot per dose, and
 * routes incoming data packets into those figures. Wells are registered first, and then packets
 * are fed in per dose index. ScaleToMinMax fixes each figure's y range and copies it into the
 * public axis dictionaries, which hold no entry for a well until that call. The tick and
 * conversion factor are stored, so new wells start with the current values and existing figures
 * receive updates.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.MeaTrace;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.Report
{
	public class ReportTraceTool
	{
		public Dictionary<WellIdentifier, long> YAxisMin { get; }

		public Dictionary<WellIdentifier, long> YAxisMax { get; }

		public Dictionary<WellIdentifier, int> SelectedChannels { get; }

		private Dictionary<WellIdentifier, TracePlots> traces = new Dictionary<WellIdentifier, TracePlots>();
		private long conversionFactor;
		private long tick;

		public ReportTraceTool()
		{
			this.tick = 50;
			this.conversionFactor = 1;

			YAxisMax = new Dictionary<WellIdentifier, long>();
			YAxisMin = new Dictionary<WellIdentifier, long>();
			SelectedChannels = new Dictionary<WellIdentifier, int>();
		}

		public void SetConversionFactor(long conversionFactor)
		{
			this.conversionFactor = conversionFactor;
			foreach (TracePlots trace in traces.Values)
			{
				trace.SetConversionFactor(conversionFactor);
			}
		}

		public void SetTick(long tick)
		{
			this.tick = tick;
			foreach (TracePlots trace in traces.Values)
			{
				trace.SetTick(tick);
			}
		}

		public void AddTracesForChannel(WellIdentifier wellID, int chID, int plotWidth, int plotHeight, int numColumns, DilutionSeries doses)
		{
			// A well that is already registered is left as it is, so a second call cannot change
			// its channel or dose layout.
			if (!traces.ContainsKey(wellID))
			{
				traces.Add(wellID, new TracePlots(tick, conversionFactor, doses, numColumns, plotWidth, plotHeight));
				SelectedChannels.Add(wellID, chID);
			}
		}

		public void Work(Dictionary<int, RawDataPacket<int>> packets, int doseIndex)
		{
			foreach (RawDataPacket<int> packet in packets.Values)
			{
				foreach (var well in SelectedChannels)
				{
					// Each packet is checked for each well's selected channel; a packet without it
					// adds nothing to that well, and packet.From serves as the time stamp.
					if (packet.Data.ContainsKey(well.Value))
					{
						traces[well.Key].AddData(doseIndex, packet.Data[well.Value].Data,
							packet.From);
					}
				}
			}
		}

		public void ScaleToMinMax()
		{
			foreach (var trace in traces)
			{
				trace.Value.ScaleToMinMax();
				YAxisMin[trace.Key] = trace.Value.YMin;
				YAxisMax[trace.Key] = trace.Value.YMax;
			}
		}

		public bool ContainsTrace(WellIdentifier wellID)
		{
			return traces.ContainsKey(wellID);
		}

		public Bitmap Export(WellIdentifier wellID, int width)
		{
			// Throws KeyNotFoundException for a well that was never added or was cleared.
			return traces[wellID].Export(width);
		}

		public void Clear(WellIdentifier wellID)
		{
			if (traces.ContainsKey(wellID))
			{
				traces[wellID].Clear();
				traces.Remove(wellID);
				SelectedChannels.Remove(wellID);
				if (YAxisMin.ContainsKey(wellID)) YAxisMin.Remove(wellID);
				if (YAxisMax.ContainsKey(wellID)) YAxisMax.Remove(wellID);
			}
		}

		public void Clear()
		{
			foreach (TracePlots tracePlots in traces.Values)
			{
				tracePlots.Clear();
			}
			traces.Clear();
			SelectedChannels.Clear();
			YAxisMin.Clear();
			YAxisMax.Clear();
		}
	}
}

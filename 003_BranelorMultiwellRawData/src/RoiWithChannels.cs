/*
 * Pairs one region of interest with the keys of the channels active in it; both start empty until
 * filled.
 */
using WelviNia;
using System.Collections.Generic;

namespace Branelor.Multiwell.RawData
{
	public class RoiWithChannels
	{
		public DispatcherBase.RegionOfInterest Roi { get; }
		public List<int> Channels { get; }

		public RoiWithChannels()
		{
			Roi = new DispatcherBase.RegionOfInterest();
			Channels = new List<int>();
		}
	}
}

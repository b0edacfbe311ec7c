/*
 * Splits time around trigger events into fixed windows, called repeats, and splits each window
 * into equal-width bins. RepeatCollection creates one repeat per trigger from its pre- and
 * post-trigger spans. Under a single lock it answers which repeats and bins a timestamp or a time
 * range falls into. GetCompletedBins builds on GetBinsforTimeStamp to report only bins that the
 * given range has fully passed.
 */
namespace Branelor.Multiwell.Neuro
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	public class Repeat
	{
		public Repeat(int id, long start, long end, long binWidth, long triggerTime)
		{
			this.ID = id;
			this.Start = start;
			this.End = end;
			this.BinWidth = binWidth;
			this.TriggerTime = triggerTime;
		}

		public int ID { get; private set; }

		public long Start { get; private set; }

		public long End { get; set; }

		public long BinWidth { get; private set; }

		public long TriggerTime { get; private set; }

		/// <summary>
		/// The window is half-open, [Start, End), so a timestamp equal to End belongs to no bin of
		/// this repeat.
		/// </summary>
		public bool Contains(long timeStamp)
		{
			return timeStamp >= this.Start
				 && timeStamp < this.End;
		}

		public int GetBinIndex(long timeStamp)
		{
			if (!this.Contains(timeStamp))
				return -1;

			// E.g. Start 900, BinWidth 50 and timestamp 1020 give (1020 - 900) / 50 = 2; BinWidth
			// must not be zero or this divides by zero.
			return (int)((timeStamp - this.Start) / this.BinWidth);
		}
	}

	public class RepeatCollection : IEnumerable<Repeat>
	{
		private List<Repeat> repeats = new List<Repeat>();
		private readonly object accessLock = new object();

		public RepeatCollection(long preTrigger, long postTrigger, long binWidth)
		{
			this.PreTrigger = preTrigger;
			this.PostTrigger = postTrigger;
			this.BinWidth = binWidth;
		}

		public long PreTrigger { get; private set; }
		public long PostTrigger { get; private set; }
		public long BinWidth { get; private set; }
			
		public void AddRepeat(long triggerTime)
		{
			lock (this.accessLock)
			{
				// IDs start at 1, and each new one is one above the largest present, so IDs stay
				// unique among current repeats.
				int newID = 1;

				if (this.repeats.Count > 0)
					newID = this.repeats.Max(x => x.ID) + 1;

				// E.g. trigger 1000 with PreTrigger 100 and PostTrigger 400 gives the window [900,
				// 1400).
				Repeat newRepeat = new Repeat(newID,
											  triggerTime - this.PreTrigger,
											  triggerTime + this.PostTrigger,
											  this.BinWidth,
											  triggerTime);

				this.repeats.Add(newRepeat);
			}
		}

		public Dictionary<int, int> GetBinsforTimeStamp(long timeStamp)
		{
			Dictionary<int, int> result = new Dictionary<int, int>(); // ID, BinIndex
			
			lock (this.accessLock)
			{
				foreach (Repeat r in this.repeats)
				{
					if (r.Contains(timeStamp))
						result.Add(r.ID, r.GetBinIndex(timeStamp));
				}
			}

			return result;
		}

		public List<int> GetContainingRepeats(long from, long to)
		{
			List<int> repeatIDs = new List<int>();
			
			lock (this.accessLock)
			{
				foreach (Repeat r in this.repeats)
				{
					// End is compared inclusively here, so a repeat ending exactly at from still
					// counts, unlike in Contains.
					if (r.End >= from && r.Start < to)
						repeatIDs.Add(r.ID);
				}
			}

			return repeatIDs;
		}

		public List<KeyValuePair<int, int>> GetCompletedBins(long from, long to)
		{
			List<KeyValuePair<int, int>> completedBins = new List<KeyValuePair<int, int>>();
			
			// Samples one timestamp per bin width, then drops the pairs for the bin holding to,
			// since that bin is not complete. E.g. a repeat starting at 900 with width 50, from
			// 900 and to 1030: samples 900, 950 and 1000 give bins 0, 1 and 2, and 1030 also falls
			// in bin 2, so only 0 and 1 are returned. A BinWidth of zero or less never ends this
			// loop.
			for (long ts = from; ts < to; ts += this.BinWidth)
			{
				completedBins.AddRange(this.GetBinsforTimeStamp(ts));
			}

			foreach (KeyValuePair<int, int> pair in this.GetBinsforTimeStamp(to))
			{
				// we remove the last partly filled bin
				if (completedBins.Contains(pair))
					completedBins.Remove(pair);
			}

			return completedBins;
		}

		public Repeat GetRepeatWithID(int id)
		{
			lock (this.accessLock)
			{
				// First throws InvalidOperationException when no repeat has this ID.
				return this.repeats.First(x => x.ID == id);
			}
		}

		public List<long> GetTriggerTimeStampList()
		{
			lock (this.accessLock)
			{
				return this.repeats.Select(x => x.TriggerTime).ToList();
			}
		}

		public void Clear()
		{
			lock (this.accessLock)
			{
				this.repeats.Clear();
			}
		}
		
		public Repeat this[int index]
		{
			get
			{
				lock (this.accessLock)
				{
					// Out-of-range positions return null instead of throwing, unlike RemoveAt.
					if (index < 0 || index >= this.repeats.Count)
						return null;
							
						return this.repeats[index];
				}
			}
		}

		public int Count
		{
			get
			{
				lock (this.accessLock)
				{
					return this.repeats.Count;
				}
			}
		}
		
		public IEnumerator<Repeat> GetEnumerator()
		{
			// The list's own enumerator is returned without the lock, so repeats must not be added
			// or removed during enumeration; the List enumerator then throws
			// InvalidOperationException.
			return this.repeats.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public void Remove(Repeat r)
		{
			lock (this.accessLock)
			{
				this.repeats.Remove(r);
			}
		}
		public void RemoveAt(int index)
		{
			lock (this.accessLock)
			{
				this.repeats.RemoveAt(index);
			}
		}
		public void RemoveRange(int start, int count)
		{
			lock (this.accessLock)
			{
				this.repeats.RemoveRange(start, count);
			}
		}
	}
}

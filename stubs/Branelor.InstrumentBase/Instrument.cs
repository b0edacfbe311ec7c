// Stand-in for Branelor.InstrumentBase (the maker's library, not served): Instrument<T>, the base of an analysis step of the data flow: its ID, its name and whether it runs asynchronously; a derived class prepares itself in Initialize and works the packets handed to DoWork.
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.InstrumentBase
{
    public abstract class Instrument<T> where T : struct
    {
        public int ID { get; }
        public string Name { get; }
        public bool Asynchron { get; }

        protected Instrument(int id, string name, bool asynchron)
        {
            ID = id;
            Name = name;
            Asynchron = asynchron;
        }

        public abstract void Initialize();

        /// <summary>Works one set of packets, keyed by stream ID.</summary>
        public abstract void DoWork(Dictionary<int, RawDataPacket<T>> packets);
    }
}

/*
 * Keeps an ordered list of vendor/product ID pairs and exposes it to foreach and LINQ through
 * IEnumerable. Pairs are appended singly or in bulk, then counted, enumerated or cleared; nothing
 * checks for duplicates, so the same pair can appear twice.
 */
using System;                       // For Tuple
using System.Collections;           // For IEnumerable
using System.Collections.Generic;   // For List<>

namespace Branelor.DeviceTools
{
    public class SupportedDevices : IEnumerable<Tuple<ushort, ushort>>
    {
        //--Constructors----------------------------------------------------------------

        public SupportedDevices() { supportedDevices = new List<Tuple<ushort, ushort>>(); }

        //--Public Properties-----------------------------------------------------------

        public int Count { get { return supportedDevices.Count; } }

        //--Public Methods--------------------------------------------------------------

        public void Add(ushort vendorId, ushort productId)
        {
            // Tuple.Create infers Tuple<ushort, ushort>, storing vendor as Item1 and product as
            // Item2, the same layout AddRange expects.
            supportedDevices.Add(Tuple.Create(vendorId, productId));
        }

        public void AddRange(IEnumerable<Tuple<ushort, ushort>> deviceIDList)
        {
            // Entries are appended in the order the sequence yields them; a null list throws once
            // the loop starts.
            foreach (Tuple<ushort, ushort> deviceID in deviceIDList)
            {
                supportedDevices.Add(deviceID);
            }
        }

        public void Clear() { supportedDevices.Clear(); }

        //--Public Methods----------------------------------------------------------------

        public IEnumerator<Tuple<ushort, ushort>> GetEnumerator() { return supportedDevices.GetEnumerator(); }

        /// <summary>
        /// The non-generic enumerator forwards to the generic one, so both walk the same list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        //--Private Fields--------------------------------------------------------------

        List<Tuple<ushort, ushort>> supportedDevices;   // List of supported Vendor/Product IDs
    }
}

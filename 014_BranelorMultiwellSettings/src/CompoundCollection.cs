/*
 * Keeps a list of compounds and raises its own EvtModified whenever the list changes or any member
 * compound reports a change. The add, insert and remove methods hide the List<Compound> ones: they
 * attach or detach OnCompoundModified under accessLock, then raise the event once the lock is
 * released. Calls made through a plain List<Compound> reference reach the base methods instead, so
 * they neither subscribe the handler nor raise the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Settings
{
    /// <summary>
    /// contains a list of compounds
    /// </summary>
    public class CompoundCollection : List<Compound>
    {
        /// <summary>
        /// Shared by the mutating methods and GetWellIDs so that list changes and handler
        /// bookkeeping happen as one step.
        /// </summary>
        private object accessLock = new object();

        public event EventHandler EvtModified;

        /// <summary>
        /// Add an existing compound
        /// </summary>
        public new void Add(Compound compound)
        {
            lock (accessLock)
            {
                base.Add(compound);
                compound.EvtModified += OnCompoundModified;                
            }

            // Raised after the lock is released, so handlers can call back into this collection
            // without holding accessLock.
            SignalModified();
        }

        public new void RemoveAt(int index)
        {
            lock (accessLock)
            {
                // Detached before the removal, because after base.RemoveAt the index no longer
                // reaches this compound.
                this[index].EvtModified -= OnCompoundModified;
                base.RemoveAt(index);
            }

            SignalModified();
        }

        public new void Remove(Compound compound)
        {
            lock (accessLock)
            {
                compound.EvtModified -= OnCompoundModified;
                base.Remove(compound);
            }
            
            SignalModified();
        }

        public new void Clear()
        {
            lock (accessLock)
            {
                // Every handler is detached while the items are still in the list; base.Clear then
                // drops them.
                foreach (var compound in this)
                    compound.EvtModified -= OnCompoundModified;
                base.Clear();
            }
            
            SignalModified();
        }

        public new void Insert(int index, Compound compound)
        {
            lock (accessLock)
            {
                compound.EvtModified += OnCompoundModified;
                base.Insert(index, compound);                
            }

            SignalModified();
        }

        public new void AddRange(IEnumerable<Compound> compounds)
        {
            lock (accessLock)
            {
                // Remembers the old count so only the appended compounds are subscribed. For
                // example, with 3 items and 2 added, the loop visits indices 3 and 4.
                int c = Count;
                base.AddRange(compounds);
                for (int i = c; i < Count; i++)
                {
                    this[i].EvtModified += OnCompoundModified;
                }
            }

            SignalModified();

        }

        private void OnCompoundModified(object sender, EventArgs e)
        {
            SignalModified();
        }

        private void SignalModified()
        {
            EvtModified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// IDs of all wells in all compounds
        /// </summary>
        public List<int> GetWellIDs()
        {
            lock (accessLock)
            {
                if (Count == 0)
                    return new List<int>();
                // Concatenates each compound's well IDs in list order, so a well that is assigned
                // to two compounds appears twice.
                return this.SelectMany(x => x.WellIDs).ToList();
            }
        }

        /// <summary>
        /// Get the Dilution series for a specific well in a specific compound
        /// </summary>
        public Utilities.DilutionSeries GetDilutionSeries(int compoundID, int wellID)
        {
            // Returns null if no compound has this internal ID, and also if that compound has no
            // group containing the well.
            return Find(x => x.InternalCompoundID == compoundID)?.WellSeries(wellID);
        }
    }
}

/*
 * Abstract base for settings objects. Subclasses supply Reset and both DeepCopy forms, and call
 * NotifyParameterChange after a change. That call raises EvtPropertyChanged with the object itself
 * as sender, unless Notify is false.
 */
using System;

namespace Branelor.CardioFileIO
{
    public abstract class Property<T>
    {
        public abstract void Reset();
        public abstract void DeepCopy(T property, bool notify);
        public abstract T DeepCopy();

        public Enum LastChangedValue { get; protected set; }
        public int Version { get; protected set; }

        public bool Notify { get; set; }

        public delegate void PropertyChangedEventHandler(object sender);

        public event PropertyChangedEventHandler EvtPropertyChanged;

        public Property()
        {
            Version = 1;
            Notify = true;
        }

        protected void NotifyParameterChange()
        {
            if (Notify)
            {
                if(EvtPropertyChanged != null)
                    EvtPropertyChanged(this);
            }
        }
    }
}

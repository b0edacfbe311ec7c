// Stand-in for Branelor.Usb (the maker's USB library of the MEA device, not served): DigitalSource<T>, a digital source routed to a digital target.
namespace Branelor.Usb
{
    public class DigitalSource<T>
    {
        private readonly T source;

        public DigitalSource(T source)
        {
            this.source = source;
        }
    }
}

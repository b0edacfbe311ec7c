// Stand-in for Branelor.DataStream (the maker's library, not served): Frame, a rectangle of sensors (left, top, width, height) on a sensor array.
namespace Branelor.DataStream
{
    public class Frame
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public Frame(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public Frame(Frame source)
            : this(source.Left, source.Top, source.Width, source.Height)
        {
        }

        /// <summary>True when region lies wholly inside this frame.</summary>
        public bool Containes(Frame region)
        {
            return region.Left >= Left && region.Top >= Top
                && region.Left + region.Width <= Left + Width
                && region.Top + region.Height <= Top + Height;
        }
    }
}
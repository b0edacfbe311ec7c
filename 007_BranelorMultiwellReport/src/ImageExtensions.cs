// Stand-in beside iTextSharp.LGPLv2.Core (the served port of iTextSharp 4.1.6, which takes its bitmaps
// from SkiaSharp): Image.GetInstance(System.Drawing.Image, BaseColor) of iTextSharp 4.1.6, which the
// report calls with the GDI+ bitmaps of its plots.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using iTextSharp.text;

namespace Branelor.Multiwell.Report
{
    internal static class ImageExtensions
    {
        extension(iTextSharp.text.Image)
        {
            /// <summary>The bitmap as a PNG image; its transparent pixels take the colour (null: they stay transparent).</summary>
            public static iTextSharp.text.Image GetInstance(System.Drawing.Image image, BaseColor color)
            {
                using (var flat = new Bitmap(image.Width, image.Height))
                using (var stream = new MemoryStream())
                {
                    using (var graphics = Graphics.FromImage(flat))
                    {
                        graphics.Clear(color == null ? System.Drawing.Color.Transparent : System.Drawing.Color.FromArgb(color.R, color.G, color.B));
                        graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                    }
                    flat.Save(stream, ImageFormat.Png);
                    return iTextSharp.text.Image.GetInstance(stream.ToArray());
                }
            }
        }
    }
}

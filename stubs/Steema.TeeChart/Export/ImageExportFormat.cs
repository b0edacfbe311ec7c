// Stand-in for Steema TeeChart (not served): ImageExportFormat, one export format: the chart control
// drawn into a bitmap of Width x Height (the chart's size while these are 0), saved in the format.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Steema.TeeChart.Export
{
    public class ImageExportFormat
    {
        private readonly TChart chart;
        private readonly ImageFormat format;

        public ImageExportFormat(TChart chart, ImageFormat format)
        {
            this.chart = chart;
            this.format = format;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public void Save(Stream stream)
        {
            if (format == null)
                throw new NotSupportedException("The TeeChart stand-in exports raster images only.");
            int width = Width > 0 ? Width : Math.Max(1, chart.Width);
            int height = Height > 0 ? Height : Math.Max(1, chart.Height);
            using (var bitmap = new Bitmap(width, height))
            {
                chart.DrawToBitmap(bitmap, new Rectangle(0, 0, width, height));
                bitmap.Save(stream, format);
            }
        }
    }
}

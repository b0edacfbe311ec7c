// Stand-in for Steema TeeChart (not served): ImageExportFormat, one export format: the chart control
// drawn into a bitmap of Width x Height (the chart's size while these are 0), saved in the format; PDF as
// a one-page PDF (1 pixel = 1 point) that shows the bitmap as a JPEG image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Steema.TeeChart.Export
{
    public class ImageExportFormat
    {
        private readonly TChart chart;
        private readonly ImageFormat format;
        private readonly bool pdf;

        public ImageExportFormat(TChart chart, ImageFormat format, bool pdf = false)
        {
            this.chart = chart;
            this.format = format;
            this.pdf = pdf;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public void Save(Stream stream)
        {
            // EPS, Flex, HTML5, JScript, Metafile and SVG throw here in this stub, while TeeChart
            // writes each of those formats to the stream.
            if (format == null && !pdf)
                throw new NotSupportedException("The TeeChart stand-in exports raster images only.");
            int width = Width > 0 ? Width : Math.Max(1, chart.Width);
            int height = Height > 0 ? Height : Math.Max(1, chart.Height);
            using (var bitmap = new Bitmap(width, height))
            {
                chart.DrawToBitmap(bitmap, new Rectangle(0, 0, width, height));
                if (pdf)
                    WritePdf(stream, bitmap);
                else
                    bitmap.Save(stream, format);
            }
        }

        private static void WritePdf(Stream stream, Bitmap bitmap)
        {
            var jpeg = new MemoryStream();
            bitmap.Save(jpeg, ImageFormat.Jpeg);
            string content = $"q {bitmap.Width} 0 0 {bitmap.Height} 0 0 cm /Im0 Do Q";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {bitmap.Width} {bitmap.Height}] /Resources << /XObject << /Im0 4 0 R >> >> /Contents 5 0 R >>",
                $"<< /Type /XObject /Subtype /Image /Width {bitmap.Width} /Height {bitmap.Height} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {jpeg.Length} >>",
                $"<< /Length {content.Length} >>"
            };
            var file = new MemoryStream();
            void Write(string text)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text);
                file.Write(bytes, 0, bytes.Length);
            }
            var offsets = new List<long>();
            Write("%PDF-1.4\n");
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(file.Position);
                Write($"{i + 1} 0 obj\n{objects[i]}\n");
                if (i == 3)
                {
                    Write("stream\n");
                    jpeg.WriteTo(file);
                    Write("\nendstream\n");
                }
                else if (i == 4)
                {
                    Write($"stream\n{content}\nendstream\n");
                }
                Write("endobj\n");
            }
            long xref = file.Position;
            Write($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (long offset in offsets)
                Write($"{offset:D10} 00000 n \n");
            Write($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            file.WriteTo(stream);
        }
    }
}

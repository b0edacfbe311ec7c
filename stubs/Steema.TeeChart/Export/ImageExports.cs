// Stand-in for Steema TeeChart (not served): ImageExports, the image formats a chart exports to. The
// raster formats write the chart control as drawn (the stand-in draws no series); the vector and
// script formats are not made by the stand-in.
using System.Drawing.Imaging;

namespace Steema.TeeChart.Export
{
    public class ImageExports
    {
        public ImageExports(TChart chart)
        {
            Bitmap = new ImageExportFormat(chart, ImageFormat.Bmp);
            GIF = new ImageExportFormat(chart, ImageFormat.Gif);
            JPEG = new ImageExportFormat(chart, ImageFormat.Jpeg);
            PNG = new ImageExportFormat(chart, ImageFormat.Png);
            TIFF = new ImageExportFormat(chart, ImageFormat.Tiff);
            EPS = new ImageExportFormat(chart, null);
            Flex = new ImageExportFormat(chart, null);
            HTML5 = new ImageExportFormat(chart, null);
            JScript = new ImageExportFormat(chart, null);
            Metafile = new ImageExportFormat(chart, null);
            PDF = new ImageExportFormat(chart, null, pdf: true);
            SVG = new ImageExportFormat(chart, null);
        }

        public ImageExportFormat Bitmap { get; }
        public ImageExportFormat EPS { get; }
        public ImageExportFormat Flex { get; }
        public ImageExportFormat GIF { get; }
        public ImageExportFormat HTML5 { get; }
        public ImageExportFormat JPEG { get; }
        public ImageExportFormat JScript { get; }
        public ImageExportFormat Metafile { get; }
        public ImageExportFormat PDF { get; }
        public ImageExportFormat PNG { get; }
        public ImageExportFormat SVG { get; }
        public ImageExportFormat TIFF { get; }
    }
}

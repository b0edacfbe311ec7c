/*
 * Wraps one SvgDocument, loaded from a file path, an XmlDocument, raw bytes or a stream, and
 * renders it into bitmaps of any requested size. ReplaceColor edits the fill and stroke colors of
 * the loaded document in place, so every GetBitmap call after it draws the new colors. The
 * document is never reloaded from its source.
 */
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using System;
using System.IO;
using Svg;

namespace Branelor.Multiwell.GUI.Utils
{
    /// based on: Branelor.TopoMapping.SvgVectorMap
    public class SvgGraphic
    {
        private SvgDocument svgDoc;

        public SvgGraphic(string path)
        {
            svgDoc = Svg.SvgDocument.Open(path);
        }

        public SvgGraphic(XmlDocument xml)
        {
            svgDoc = Svg.SvgDocument.Open(xml);
        }

        public SvgGraphic(byte[] resource)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null; //Don't load external svg references
            MemoryStream ms = new MemoryStream(resource);
            xml.Load(ms);
            svgDoc = Svg.SvgDocument.Open(xml);
        }

        public SvgGraphic(Stream s)
        {
            svgDoc = Svg.SvgDocument.Open<SvgDocument>(s);
        }

        public Bitmap GetBitmap(int width, int height)
        {
            // Bitmap throws for a width or height below 1, so both are clamped; a request for 0×30
            // yields a 1×30 bitmap.
            width = Math.Max(1, width);
            height = Math.Max(1, height);

            Bitmap bitmap = new Bitmap(width, height);
            using (Svg.ISvgRenderer renderer = Svg.SvgRenderer.FromImage(bitmap))
            {
                var svgSize = svgDoc.GetDimensions();
                // Each axis is scaled on its own, so the aspect ratio is not kept: a 100×50
                // document drawn into 200×200 gets factors 2 and 4. A document that reports zero
                // size is drawn unscaled.
                if (svgSize.Width > 0 && svgSize.Height > 0)
                    renderer.ScaleTransform(bitmap.Width / svgSize.Width, bitmap.Height / svgSize.Height, MatrixOrder.Append);
                svgDoc.Draw(renderer);
            }
            return bitmap;
        }

        /// <summary>
        /// Replace a specific color in the document
        /// </summary>
        /// <param name="source">Source color</param>
        /// <param name="target">Target color</param>
        public void ReplaceColor(Color source, Color target)
        {
            // Only top-level children are walked here; ChangeFill and ChangeStroke recurse into
            // the nested ones.
            foreach (SvgElement element in svgDoc.Children)
            {
                ChangeFill(element, source, target);
                ChangeStroke(element, source, target);
            }
        }

        private void ChangeFill(SvgElement element, Color sourceColor, Color replaceColor)
        {
            // Only SvgPath fills are changed; other shape elements keep their colors, though their
            // children are still searched.
            if (element is SvgPath)
            {
                SvgPath path = (element as SvgPath);
                if (path.Fill is SvgColourServer)
                {
                    SvgColourServer colorServer = (path.Fill as SvgColourServer);
                    // ToArgb compares the packed ARGB values, so Color.Red and Color.FromArgb(255,
                    // 255, 0, 0) match, while the same color with a different alpha does not.
                    if (colorServer.Colour.ToArgb() == sourceColor.ToArgb())
                    {
                        path.Fill = new SvgColourServer(replaceColor);
                    }
                }
            }
            if (element.Children.Count > 0)
            {
                foreach (SvgElement childElement in element.Children)
                {
                    ChangeFill(childElement, sourceColor, replaceColor);
                }
            }
        }

        private void ChangeStroke(SvgElement element, Color sourceColor, Color replaceColor)
        {
            if (element is SvgPath)
            {
                SvgPath path = (element as SvgPath);
                if (path.Stroke is SvgColourServer)
                {
                    SvgColourServer colorServer = (path.Stroke as SvgColourServer);
                    if (colorServer.Colour.ToArgb() == sourceColor.ToArgb())
                    {
                        path.Stroke = new SvgColourServer(replaceColor);
                    }
                }
            }
            if (element.Children.Count > 0)
            {
                foreach (SvgElement childElement in element.Children)
                {
                    ChangeStroke(childElement, sourceColor, replaceColor);
                }
            }
        }
    }
}

/*
 * Builds parts of an iTextSharp PDF report: numbered figure captions, image figures held together
 * with their captions, and sections added to a chapter with a named anchor and a bookmark.
 * GenerateSection sets the shared section field before it calls the subclass's DoGenerateSection,
 * so any caption made in that step can read the section number.
 */
using System.Collections.Generic;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Branelor.Multiwell.Report
{
    public abstract class BaseElement
    {
        /// <summary>
        /// Counts figures for each instance and is never reset, so captions keep counting up across
        /// every call on the same object.
        /// </summary>
        private int figureCounter = 0;
        
        protected Section section;

        protected Paragraph MakeFigureCaption(string title)
        {
            figureCounter++;
            // Needs section to be set by GenerateSection first. For example, a first chunk of
            // "2.1. " loses its last character and gives "Figure 2.1.", and with the counter at 3
            // the label becomes "Figure 2.1.3: ".
            string strSectionIndex = "Figure " + section.Title.Chunks[0]?.ToString();
            string figureNumber = strSectionIndex.Remove(strSectionIndex.Length - 1) + figureCounter.ToString() + ": ";
            Paragraph captionel = new Paragraph();
            Phrase text = new Phrase(new Phrase(figureNumber, ReportGenerator.FigureCaptionFont));
            captionel.Add(text);

            Phrase comment = new Phrase(new Phrase(title, ReportGenerator.SmallFont));
            captionel.Add(comment);
            return captionel;
        }

        /// <summary>
        /// Adds no caption but still takes a number, so the next captioned figure skips one.
        /// </summary>
        protected Paragraph MakeFigure(Image image)
        {
            Paragraph wellPlot = new Paragraph();
            wellPlot.Add(image);
            figureCounter++;
            return wellPlot;
        }

        protected Paragraph MakeFigure(Image image, string caption)
        {
            Paragraph figure = new Paragraph();
            PdfPTable figureAndCaption = new PdfPTable(1);
            // The single-column borderless table keeps the image and its caption on the same page.
            figureAndCaption.KeepTogether = true;
            figureAndCaption.DefaultCell.Border = Rectangle.NO_BORDER;
            figureAndCaption.AddCell(image);
            figureAndCaption.AddCell(MakeFigureCaption(caption));
            figure.Add(figureAndCaption);
            return figure;
        }
    }

    /// <summary>
    /// This class implements a report section.  
    /// </summary>
    public abstract class BaseSection : BaseElement
    {
        private readonly string sectionName;

        private readonly string parentChapterName;

        protected BaseSection(string sectionName, string parentChapterName) 
        {
            this.sectionName = sectionName;
            this.parentChapterName = parentChapterName;
        }

        public void GenerateSection(Chapter chapter, PdfWriter writer)
        {
            // section title, needed for ToC
            Anchor title = new Anchor(sectionName, ReportGenerator.SubTitleFont);
            // Joining the chapter name to the section name keeps anchor names distinct when two
            // chapters have sections with the same name.
            title.Name = parentChapterName + ":" + sectionName;
            ToCObject sectiontitle = new ToCObject(title, sectionName);

            Paragraph t = new Paragraph();

            t.Font = ReportGenerator.SubTitleFont;
            t.Add(title);
            // Sets the shared section field, which MakeFigureCaption reads during
            // DoGenerateSection.
            section = chapter.AddSection(t);

            //Bookmark
            section.BookmarkTitle = sectiontitle.Text;

            //empty line
            chapter.Add(new Paragraph("\n"));

            DoGenerateSection(chapter, writer);
        }

        protected abstract void DoGenerateSection(Chapter chapter, PdfWriter writer);
    }

    public abstract class BaseTitlePage
    {
        public abstract Paragraph GenerateTitle(Document report, PdfWriter writer);
    }
}

/*
 * Builds one PDF chapter of the report. The constructor makes a named title anchor from the
 * chapter name, plus one named anchor per section name. GenerateChapter wraps the title in an
 * iTextSharp Chapter and lets the subclass add its own content through DoGenerateChapter. It then
 * appends each BaseSection in list order, with a blank paragraph after each.
 */
using System.Collections.Generic;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Branelor.Multiwell.Report
{
    public abstract class BaseChapter : BaseElement
    {
        #region ** properties

        /// <summary>
        /// The anchor's Name is set to the chapter name, which makes the title a named destination
        /// in the PDF.
        /// </summary>
        internal ToCObject ChapterTitle { get; private set; }
        internal List<ToCObject> SectionTitles { get; private set; }
        protected List<BaseSection> sections;
        public string HeaderText { get; set; }

        #endregion

        #region ** constructors

        protected BaseChapter(string name, IEnumerable<string> sectionNames)
        {
            Anchor anchor = new Anchor(name, ReportGenerator.TitleFont) { Name = name };
            ChapterTitle = new ToCObject(anchor, name);
            HeaderText = name;
            SectionTitles = new List<ToCObject>();
            sections = new List<BaseSection>();
            // A null section name list leaves SectionTitles empty instead of failing.
            if (sectionNames != null)
            {
                foreach (string sectionName in sectionNames)
                {
                    // Section anchor names join chapter and section name with a colon, as in
                    // "Settings:Filters", so equal section names in different chapters still get
                    // distinct anchors.
                    ToCObject tocSubSectionTitle = new ToCObject(
                        new Anchor(sectionName, ReportGenerator.SubTitleFont) { Name = name + ":" + sectionName }, sectionName
                        );
                    SectionTitles.Add(tocSubSectionTitle);
                }
            }
        }

        #endregion

        #region ** methods

        public Chapter GenerateChapter(PdfWriter writer, int chapterCount)
        {
            Paragraph paragraph = new Paragraph();
            paragraph.Font = ReportGenerator.TitleFont;
            paragraph.Add(ChapterTitle.Anchor);

            // The chapter is kept in the inherited section member, and subclass content goes in
            // before any BaseSection is appended.
            section = new Chapter(paragraph, chapterCount);
            DoGenerateChapter((Chapter)section, writer);

            foreach (BaseSection anySection in sections)
            {
                anySection.GenerateSection((Chapter)section, writer);
                section.Add(new Paragraph("\n"));
            }

            return (Chapter)section;
        }

        protected abstract void DoGenerateChapter(Chapter chapter, PdfWriter writer);

        #endregion
    }
}

/*
 * Writes the table of contents as linked entries and leaves a blank space beside each one for its
 * page number, which is not yet known at this point. Each entry gets an empty template that is
 * handed to the page event handler, whose chapter and section events fill it later. Chapters and
 * sections use separate lists, so entries must be added in the order the chapters and sections are
 * written.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Font = iTextSharp.text.Font;

namespace Branelor.Multiwell.Report
{
	internal class TableOfContentsPage
	{
		private const float xOffset = 530f;
		private const float sectionIndentation = 20f;
		private const float templateSize = 50f;

		private readonly PdfWriter writer;
		private readonly Document report;
		private readonly PageHeaderFooter eventHandler;
		private readonly PdfContentByte cb ;

		internal TableOfContentsPage(Document report, PdfWriter writer, PageHeaderFooter eventHandler)
		{
			this.report = report;
			this.writer = writer;
			this.eventHandler = eventHandler;
			this.cb = this.writer.DirectContent;

		}

		internal void AddChapter(ToCObject chapter)
		{
			var pdfTemplate = cb.CreateTemplate(templateSize, templateSize);

			Anchor anchor = new Anchor(new Paragraph(chapter.Text, ReportGenerator.TableHeaderFont));
			anchor.Reference = "#" + chapter.Anchor.Name;
			Paragraph chapterTitle = new Paragraph();
			chapterTitle.Add(anchor);
			report.Add(chapterTitle);

			var verticalPosition = writer.GetVerticalPosition(false);

			// Placed at a fixed x of 530, at the writer's vertical position just after the entry
			// was added.
			cb.AddTemplate(pdfTemplate, xOffset, verticalPosition);

			eventHandler.AddToCChapterTemplate(pdfTemplate);
		}

		internal void AddSection(ToCObject section)
		{
			var pdfTemplate = cb.CreateTemplate(templateSize, templateSize);

			Anchor anchor = new Anchor(new Paragraph(section.Text, ReportGenerator.SmallFont));
			anchor.Reference = "#" + section.Anchor.Name;
			Paragraph sectionTitle = new Paragraph();
			sectionTitle.Add(anchor);
			sectionTitle.IndentationLeft = sectionIndentation;
			report.Add(sectionTitle);

			var verticalPosition = writer.GetVerticalPosition(false);

			cb.AddTemplate(pdfTemplate, xOffset, verticalPosition);

			eventHandler.AddToCSectionTemplate(pdfTemplate);
		}
	}
}

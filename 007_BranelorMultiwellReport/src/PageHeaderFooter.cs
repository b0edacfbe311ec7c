/*
 * Draws a running header and footer on each PDF page and writes page numbers into the blank
 * templates that the table of contents leaves beside its entries. The report writer registers one
 * instance as its page event handler. The contents page pushes chapter and section templates into
 * it in entry order, and the chapter and section events later fill them in that same order. Shown
 * page numbers are the physical page minus one. Text uses the static fonts set by the
 * ReportGenerator constructor.
 */
using System;
using Branelor.Multiwell.Report;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Collections.Generic;

namespace Branelor.Multiwell.Report
{
	public class PageHeaderFooter: PdfPageEventHelper
	{
		public enum enPageNumberPosition
		{
			Off,
			Header,
			Footer
		}

		public enum enPageNumberAlignment
		{
			Left,
			Center,
			Right,
			Alternating
		}

		/// <summary>
		/// Index of the next chapter template to fill. It advances on every chapter event, even
		/// when no template is left, so the n-th chapter written always pairs with the n-th chapter
		/// entry.
		/// </summary>
		private int chapterCounter = 0;
		private int sectionCounter = 0;

		public string FooterText { get; set; }
		public string HeaderText { get; set; }
		public enPageNumberAlignment PageNumberAlignment { get; set; }

		public enPageNumberPosition PageNumberPosition { get; set; }

		private List<PdfTemplate> chapterTemplates = new List<PdfTemplate>();
		private List<PdfTemplate> sectionTemplates = new List<PdfTemplate>();

		public PageHeaderFooter()
		{
			FooterText = "";
			HeaderText = "";
			PageNumberAlignment = enPageNumberAlignment.Alternating;
			PageNumberPosition = enPageNumberPosition.Footer;
		}

		internal void AddToCChapterTemplate(PdfTemplate template)
		{
			chapterTemplates.Add(template);
		}

		internal void AddToCSectionTemplate(PdfTemplate template)
		{
			sectionTemplates.Add(template);
		}

		public override void OnChapter(PdfWriter writer, Document document, float paragraphPosition, Paragraph title)
		{
			base.OnChapter(writer, document, paragraphPosition, title);

			// Chapters beyond the registered templates, for example when no table of contents was
			// built, are skipped without error.
			if (chapterTemplates.Count > chapterCounter)
			{
				chapterTemplates[chapterCounter].BeginText();
				chapterTemplates[chapterCounter].SetFontAndSize(ReportGenerator.TableHeaderFont.GetCalculatedBaseFont(false), ReportGenerator.NormalFont.Size);
				chapterTemplates[chapterCounter].SetTextMatrix(0, 0);
				// The template is already drawn beside its entry, so text written at its origin
				// appears there; a chapter starting on physical page 4 shows 3.
				chapterTemplates[chapterCounter].ShowText((writer.PageNumber - 1).ToString());
				chapterTemplates[chapterCounter].EndText();
			}
			chapterCounter++;
		}

		public override void OnSection(PdfWriter writer, Document document, float paragraphPosition, int depth, Paragraph title)
		{
			base.OnSection(writer, document, paragraphPosition, depth, title);

			if (sectionTemplates.Count > sectionCounter)
			{
				sectionTemplates[sectionCounter].BeginText();
				sectionTemplates[sectionCounter].SetFontAndSize(ReportGenerator.SmallFont.GetCalculatedBaseFont(false), ReportGenerator.SmallFont.Size);
				sectionTemplates[sectionCounter].SetTextMatrix(0, 0);
				sectionTemplates[sectionCounter].ShowText((writer.PageNumber - 1).ToString());
				sectionTemplates[sectionCounter].EndText();
			}
			sectionCounter++;
		}

		public override void OnEndPage(PdfWriter writer, Document document)
		{
			// Physical page 1 gives 0, so the first page gets no header or footer, and page 2 is
			// labelled 1.
			int pageN = writer.PageNumber - 1;
			if (pageN > 0)
			{
				AddHeader(writer, pageN);
				AddFooter(writer, pageN);
			}
		}

		private void AddHeader(PdfWriter writer, int pageNumber)
		{
			PdfPTable head = new PdfPTable(3);
			// Relative widths 24:24:2 over the locked 520 points give columns of about 249.6,
			// 249.6 and 20.8 points, so the right column fits only a short number.
			head.SetWidths(new int[] { 24, 24, 2 });
			head.TotalWidth = 520;
			head.LockedWidth = true;
			head.DefaultCell.FixedHeight = 15;
			head.DefaultCell.Border = PdfPCell.BOTTOM_BORDER;

			Phrase textPhrase = new Phrase(HeaderText, ReportGenerator.SmallFont);
			Phrase numberPhrase = new Phrase(pageNumber.ToString(), ReportGenerator.SmallFont);

			if (PageNumberPosition == enPageNumberPosition.Header)
			{
				head = MakeWithPageNumber(head, textPhrase, numberPhrase, pageNumber);
			}
			else
			{
				head = MakeWithoutPageNumber(head, textPhrase);
			}
			// Written straight onto the page content at absolute coordinates, with the table's top
			// edge at x 34, y 830, outside the document flow and margins.
			head.WriteSelectedRows(0, -1, 34, 830, writer.DirectContent);
		}

		private void AddFooter(PdfWriter writer, int pageNumber)
		{
			PdfPTable foot = new PdfPTable(3);
			foot.SetWidths(new int[] { 24, 24, 2 });
			foot.TotalWidth = 520;
			foot.LockedWidth = true;
			foot.DefaultCell.FixedHeight = 25;
			foot.DefaultCell.Border = PdfPCell.NO_BORDER;

			Phrase textPhrase = new Phrase(FooterText, ReportGenerator.SmallFont);
			Phrase numberPhrase = new Phrase(pageNumber.ToString(), ReportGenerator.SmallFont);

			if (PageNumberPosition == enPageNumberPosition.Footer)
			{
				foot = MakeWithPageNumber(foot, textPhrase, numberPhrase, pageNumber);
			}
			else
			{
				foot = MakeWithoutPageNumber(foot, textPhrase);
			}
			foot.WriteSelectedRows(0, -1, 34, 50, writer.DirectContent);
		}

		/// <summary>
		/// Fills the three cells left to right according to the alignment; with Center the number
		/// takes the middle cell, where the text otherwise goes.
		/// </summary>
		private PdfPTable MakeWithPageNumber(PdfPTable table, Phrase textPhrase, Phrase numberPhrase, int pageNumber)
		{
			switch (PageNumberAlignment)
			{
				case enPageNumberAlignment.Left:
					table.AddCell(numberPhrase);
					table.AddCell(textPhrase);
					table.AddCell("");
					break;
				case enPageNumberAlignment.Center:
					table.AddCell("");
					table.AddCell(numberPhrase);
					table.AddCell("");
					break;
				case enPageNumberAlignment.Right:
					table.AddCell("");
					table.AddCell(textPhrase);
					table.AddCell(numberPhrase);
					break;
				case enPageNumberAlignment.Alternating:
					// On shown page 2 the number goes in the right cell, and on page 3 in the left
					// one.
					if (pageNumber % 2 == 0)
					{
						table.AddCell("");
						table.AddCell(textPhrase);
						table.AddCell(numberPhrase);
					}
					else
					{
						table.AddCell(numberPhrase);
						table.AddCell(textPhrase);
						table.AddCell("");
					}
					break;
				default:
					// Reached only for values cast into the enum that match no named member.
					throw new ArgumentOutOfRangeException();
			}

			return table;
		}

		private PdfPTable MakeWithoutPageNumber(PdfPTable table, Phrase textPhrase)
		{
			table.AddCell("");
			table.AddCell(textPhrase);
			table.AddCell("");
			return table;
		}
	}
}

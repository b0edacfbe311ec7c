/*
 * Writes the whole PDF report: an optional title page, an optional table of contents, then each
 * chapter on a new page with that chapter's header text. A PageHeaderFooter is the writer's page
 * event handler. The table of contents registers page-number templates with it before any chapter
 * is written, and those templates are filled as the chapters are added. The fonts are static, and
 * each new instance's constructor replaces them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Branelor.Multiwell.Report
{
	public class ReportGenerator: IDisposable
	{
		public static iTextSharp.text.Font TitleFont;
		public static iTextSharp.text.Font SubTitleFont;
		public static iTextSharp.text.Font TableHeaderFont;
		public static iTextSharp.text.Font NormalFont;
		public static iTextSharp.text.Font SmallFont;
		public static iTextSharp.text.Font FigureCaptionFont;

		public BaseTitlePage TitlePage { get; set; }

		public List<BaseChapter> Chapters { get; set; }

		public bool CreateTableOfContents { get; set; }

		private Document report = null;

		public ReportGenerator()
		{
			Chapters = new List<BaseChapter>();
			CreateTableOfContents = true;
			var font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
			TitleFont = new iTextSharp.text.Font(font, 24, iTextSharp.text.Font.BOLD);
			SubTitleFont = new iTextSharp.text.Font(font, 18);
			TableHeaderFont = new iTextSharp.text.Font(font, 11, iTextSharp.text.Font.BOLD);
			NormalFont = new iTextSharp.text.Font(font, 11);
			SmallFont = new iTextSharp.text.Font(font, 9);
			FigureCaptionFont = new iTextSharp.text.Font(font, 9, iTextSharp.text.Font.BOLD);
		}

		public void GenerateReport(string fileName, CancellationToken? token = null)
		{
			report = new Document();
			int figureCounter = 1;
			// Cancellation is checked once before the file is created and again before each
			// chapter. In either case the document is closed and the method returns without
			// throwing.
			if (token != null)
			{
				if (token.Value.IsCancellationRequested)
				{
					report.Close();
					return;
				}
			}
			try
			{
				// FileMode.Create overwrites any existing file of that name.
				PdfWriter writer = PdfWriter.GetInstance(report, new FileStream(fileName, FileMode.Create));
				writer.SetLinearPageMode();
				PageHeaderFooter eventHandler = new PageHeaderFooter();
				writer.PageEvent = eventHandler;

				// Widens iText's default margins by 10 points on the sides and 20 at top and
				// bottom.
				report.SetMargins(report.LeftMargin + 10, report.RightMargin + 10, report.TopMargin + 20, report.BottomMargin + 20);
				report.Open();

				if (TitlePage != null)
				{
					report.Add(TitlePage.GenerateTitle(report, writer));
					report.NewPage();
				}

				if (CreateTableOfContents)
				{
					eventHandler.HeaderText = "Table of Contents";

					TableOfContentsPage tocPage = new TableOfContentsPage(report, writer, eventHandler);

					foreach (BaseChapter chapter in Chapters)
					{
						tocPage.AddChapter(chapter.ChapterTitle);
						foreach (var section in chapter.SectionTitles)
						{
							tocPage.AddSection(section);
						}
					}
				}

				foreach (BaseChapter chapter in Chapters)
				{
					if (token != null)
					{
						if (token.Value.IsCancellationRequested)
						{
							report.Close();
							return;
						}
					}
					// Without a table of contents, the first chapter gets no break of its own.
					if (CreateTableOfContents || Chapters.IndexOf(chapter) > 0)
					{
						report.NewPage();
					}
					// Set after the page break, so the page that the break closes still carries
					// the previous header text.
					eventHandler.HeaderText = chapter.HeaderText;

					// Figure numbers start at 1 and grow by one per chapter.
					report.Add(chapter.GenerateChapter(writer, figureCounter++));
				}
				report.NewPage();

				report.Close();
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				report.Close();
				throw;
			}
		}

		#region Disposable

		private bool disposed;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Closes a document that GenerateReport left open; a closed or never-created
					// one is skipped.
					if (report != null && report.IsOpen())
						report.Close();
				}

				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}

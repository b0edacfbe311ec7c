/*
 * Draws the title page: a title and subtitle around a thick horizontal rule, the creation time
 * near the bottom, and an optional logo in the top-right corner. The rule and text go straight
 * onto the page content at fixed coordinates, so the returned paragraph carries only the logo, or
 * nothing.
 */
using System;
using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Branelor.Multiwell.Report
{
	public class TitlePage : BaseTitlePage
	{
		private const float logoHeight = 60;

		#region Parameters

		public string LogoFileName { get; set; }

		public string SubTitle { get; set; }

		public string Title { get; set; }

		#endregion

		public override Paragraph GenerateTitle(Document report, PdfWriter writer)
		{
			Paragraph pTitle = new Paragraph();

			if (!string.IsNullOrEmpty(LogoFileName) && File.Exists(LogoFileName))
			{
				iTextSharp.text.Image logo = iTextSharp.text.Image.GetInstance(LogoFileName);
				// Keeps the aspect ratio at a height of 60 points; for example, a 200 by 100 image
				// becomes 120 by 60 and is placed 36 points in from the right and top edges.
				float scaledWidth = logoHeight * logo.PlainWidth / logo.PlainHeight;
				logo.ScaleAbsolute(scaledWidth, logoHeight);
				logo.SetAbsolutePosition(report.PageSize.Width - scaledWidth - 36, report.PageSize.Height - 36 - logoHeight);
				pTitle.Add(logo);
			}
			var cb = writer.DirectContent;
			cb.SetLineWidth(3);
			cb.SetColorStroke(new iTextSharp.text.BaseColor(System.Drawing.Color.Black));
			cb.MoveTo(20, 500);
			cb.LineTo(report.PageSize.Width - 20, 500);
			cb.Stroke();

			cb.BeginText();
			cb.SetFontAndSize(ReportGenerator.TitleFont.GetCalculatedBaseFont(false), ReportGenerator.TitleFont.Size);
			cb.SetTextMatrix(40, 520);
			cb.ShowText(Title);
			cb.EndText();

			cb.BeginText();
			cb.SetFontAndSize(ReportGenerator.SubTitleFont.GetCalculatedBaseFont(false), ReportGenerator.SubTitleFont.Size);
			cb.SetTextMatrix(40, 470);
			cb.ShowText(SubTitle);
			cb.EndText();

			cb.BeginText();
			cb.SetFontAndSize(ReportGenerator.SmallFont.GetCalculatedBaseFont(false), ReportGenerator.SmallFont.Size);
			cb.SetTextMatrix(40, 40);
			cb.ShowText("Created on: " + DateTime.Now.ToShortDateString() + ", " + DateTime.Now.ToShortTimeString());
			cb.EndText();

			return pTitle;
		}
	}
}

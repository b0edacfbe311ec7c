/*
 * Builds a PDF chapter with a picture of the plate, its wells coloured by compound group, followed
 * by a one-column legend that names each group on its colour. The wellColors list drives both
 * parts: its index is the group number given to the plate renderer, and its order is the legend's
 * row order. Wells that belong to any group are drawn active, and all other wells of the plate are
 * drawn deactivated.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.Multiwell.GUI;
using GalmeNex;
using System.Drawing;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Color = System.Drawing.Color;
using Image = iTextSharp.text.Image;
using Rectangle = System.Drawing.Rectangle;

namespace Branelor.Multiwell.Report
{
	public class PlateOverviewChapter : BaseChapter
	{
		private readonly Dictionary<int, string> wellLabels;
		private readonly List<(Color color, HashSet<int> wells, string text)> wellColors;
		private readonly IWellPlate plate;

		public PlateOverviewChapter(string name, IWellPlate plate, Dictionary<int, string> wellLabels,
			List<(Color color, HashSet<int> wells, string text)> wellColors) : base(name, null)
		{
			this.plate = plate;
			this.wellLabels = wellLabels;
			this.wellColors = wellColors;
		}

		protected override void DoGenerateChapter(Chapter chapter, PdfWriter writer)
		{
			// A plate with no wells gets no picture, but the legend table is still added.
			if (plate.WellCount > 0)
			{
				BitmapMultiwellSelection multiwell = new BitmapMultiwellSelection();
				multiwell.Initialize(plate, BitmapMultiwellSelection.enSelectionMode.Groups, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
				// Rendered at 1000 by 600 pixels, then scaled to 500 by 300 points in the PDF.
				using (Bitmap renderedBitmap = new Bitmap(1000, 600))
				{
					multiwell.Width = 1000;
					multiwell.Height = 600;
					Console.WriteLine(multiwell.Handle);
					for (int i = 0; i < wellColors.Count; i++)
					{
						multiwell.SetGroup(i, wellColors[i].color);
						multiwell.SetGroupSelection(i, wellColors[i].wells.ToList(), false);
					}

                    Dictionary<int, BitmapWellPanel.enState> states = GetWellStates();
                    multiwell.SetWellStates(states, false);
					multiwell.SetWellLabels(wellLabels, true);
					multiwell.DrawToBitmap(renderedBitmap, new Rectangle(0, 0, renderedBitmap.Width, renderedBitmap.Height));
					Image img = Image.GetInstance(renderedBitmap, iTextSharp.text.BaseColor.White);
					img.ScaleAbsolute(500, 300);
					multiwell.Finish();
					multiwell.Dispose();
					chapter.Add(img);
				}
			}

			var emptyLine = new Paragraph("\n");
			chapter.Add(emptyLine);

			// add compound table
			var table = new PdfPTable(1);
			// The Windows Forms Left value is 0, which matches iText's left alignment constant.
			table.HorizontalAlignment = (int)HorizontalAlignment.Left;
			table.DefaultCell.PaddingBottom = 5;
			table.DefaultCell.PaddingLeft = 5;
			table.AddCell(new Phrase("Compounds", ReportGenerator.TableHeaderFont));
			foreach (var entry in wellColors)
			{
				Color color = entry.color;
				string text = entry.text;
				PdfPCell cell = new PdfPCell();
				cell.Phrase = new Phrase(text, ReportGenerator.NormalFont);
				// Only red, green and blue are copied, so any alpha in the group colour is
				// dropped.
				iTextSharp.text.BaseColor baseColor = new iTextSharp.text.BaseColor(color.R, color.G, color.B);
				cell.BackgroundColor = baseColor;
				table.AddCell(cell);
			}
			chapter.Add(table);
		}

		private Dictionary<int, BitmapWellPanel.enState> GetWellStates()
		{
			// Every well the plate reports starts deactivated. A well listed in several groups is
			// set active more than once. An ID the plate does not report is added by the indexer
			// rather than throwing.
			var states = plate.GetWellIDs().ToDictionary(x => x, x => BitmapWellPanel.enState.Deactivated);
            foreach (var entry in wellColors)
			{
				foreach (int wellID in entry.wells)
				{
					states[wellID] = BitmapWellPanel.enState.Active;
				}
			}

			return states;
		}
	}
}

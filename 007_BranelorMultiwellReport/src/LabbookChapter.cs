/*
 * Writes lab book metadata as one PDF chapter. DoGenerateChapter adds three two-column label/value
 * tables in a fixed order: general identity, study details and notes. Each table is preceded by
 * two blank paragraphs, and each value is read from the stored LabBook when the chapter is
 * generated.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.Report
{
    public class LabbookChapter : BaseChapter
    {
        /// <summary>
        /// Held by reference and read only during generation, so edits made to the lab book before
        /// generation appear in the report.
        /// </summary>
        private readonly LabBook labBook;

        /// <summary>
        /// Null section names mean the chapter has no section anchors; its content comes only from
        /// DoGenerateChapter.
        /// </summary>
        public LabbookChapter(string name, LabBook labBook)
            : base(name, null)
        {
            this.labBook = labBook;
        }

        /// <summary>
        /// The two blank paragraphs before each table set the vertical spacing between the tables.
        /// </summary>
        protected override void DoGenerateChapter(Chapter chapter, PdfWriter writer)
        {
            chapter.Add(new Paragraph("\n"));
            chapter.Add(new Paragraph("\n"));
            chapter.Add(CreateGeneralTable());
            chapter.Add(new Paragraph("\n"));
            chapter.Add(new Paragraph("\n"));
            chapter.Add(CreateStudyTable());
            chapter.Add(new Paragraph("\n"));
            chapter.Add(new Paragraph("\n"));
            chapter.Add(CreateNotesTable());
        }

        /// <summary>
        /// Five rows, from institution to operator, each a header-font label beside a normal-font
        /// value, with a 30%/70% width split.
        /// </summary>
        private PdfPTable CreateGeneralTable()
        {
            PdfPTable table = new PdfPTable(2);
            table.HorizontalAlignment = Element.ALIGN_LEFT;
            table.DefaultCell.PaddingBottom = 5f;
            table.DefaultCell.PaddingLeft = 5f;
            table.SetWidths(new float[] { 0.30F, 0.70F });

            table.AddCell(new Phrase("Institution", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.Institution, ReportGenerator.NormalFont));

            table.AddCell(new Phrase("Director", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.Director, ReportGenerator.NormalFont));

            table.AddCell(new Phrase("Lab", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.Lab, ReportGenerator.NormalFont));

            table.AddCell(new Phrase("Scientist", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.Scientist, ReportGenerator.NormalFont));

            table.AddCell(new Phrase("Operator", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.Operator, ReportGenerator.NormalFont));

            return table;
        }

        /// <summary>
        /// Eight study and cell line rows in the same layout as the general table. The culture age
        /// comes from the CellCultureAgeString text.
        /// </summary>
        private PdfPTable CreateStudyTable()
        {
            PdfPTable table = new PdfPTable(2);
            table.HorizontalAlignment = Element.ALIGN_LEFT;
            table.DefaultCell.PaddingBottom = 5f;
            table.DefaultCell.PaddingLeft = 5f;
            table.SetWidths(new float[] { 0.30F, 0.70F });

            table.AddCell(new Phrase("Study ID", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.StudyID, ReportGenerator.NormalFont));

            table.AddCell(new Phrase("Study Name", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.StudyName, ReportGenerator.NormalFont));

            table.AddCell(new Phrase("Experiment ID", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.ExperimentID, ReportGenerator.NormalFont));

            table.AddCell(new Phrase("Plate ID", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.PlateID, ReportGenerator.NormalFont));

            table.AddCell(new Phrase("Cell Line ID", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.CellLineID, ReportGenerator.NormalFont));

            table.AddCell(new Phrase("Cell Line Name", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.CellLineName, ReportGenerator.NormalFont));

            // CellCultureAgeString is printed as it stands, so its formatting is decided by
            // LabBook.
            table.AddCell(new Phrase("Cell Culture Age", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.CellCultureAgeString, ReportGenerator.NormalFont));

            table.AddCell(new Phrase("Dilution Medium", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.DilutionMedium, ReportGenerator.NormalFont));

            return table;
        }

        /// <summary>
        /// A single row whose value cell holds the whole notes text.
        /// </summary>
        private PdfPTable CreateNotesTable()
        {
            PdfPTable table = new PdfPTable(2);
            table.HorizontalAlignment = Element.ALIGN_LEFT;
            table.DefaultCell.PaddingBottom = 5f;
            table.DefaultCell.PaddingLeft = 5f;
            table.SetWidths(new float[] { 0.30F, 0.70F });

            table.AddCell(new Phrase("Notes", ReportGenerator.TableHeaderFont));
            table.AddCell(new Phrase(labBook.Notes, ReportGenerator.NormalFont));

            return table;
        }
    }
}

// Stand-in for Syncfusion.XlsIO (commercial, not served): RangeImpl, the range of a sheet or one cell of it
// (by its A1 address), read and written through NPOI.
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Syncfusion.XlsIO
{
    internal class RangeImpl : IRange
    {
        private readonly ISheet sheet;
        private readonly CellReference address;

        public RangeImpl(ISheet sheet, string name)
        {
            this.sheet = sheet;
            address = name == null ? null : new CellReference(name);
        }

        public IRange this[string name] => new RangeImpl(sheet, name);

        public string Text
        {
            get => Cell.ToString();
            set => Cell.SetCellValue(value);
        }

        public bool Boolean
        {
            get => Cell.BooleanCellValue;
            set => Cell.SetCellValue(value);
        }

        public double Number
        {
            get => Cell.NumericCellValue;
            set => Cell.SetCellValue(value);
        }

        /// <summary>The cell at the address, created when it does not exist yet.</summary>
        private ICell Cell
        {
            get
            {
                IRow row = sheet.GetRow(address.Row) ?? sheet.CreateRow(address.Row);
                return row.GetCell(address.Col) ?? row.CreateCell(address.Col);
            }
        }
    }
}

// Stand-in for Syncfusion.XlsIO (commercial, not served): IRange, a cell by its A1 address and its value as
// text, boolean or number.
namespace Syncfusion.XlsIO
{
    public interface IRange
    {
        IRange this[string name] { get; }
        string Text { get; set; }
        bool Boolean { get; set; }
        double Number { get; set; }
    }
}

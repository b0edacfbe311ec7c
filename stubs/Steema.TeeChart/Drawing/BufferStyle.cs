// Stand-in for Steema TeeChart (not served): BufferStyle, how a chart buffers its drawing.
namespace Steema.TeeChart.Drawing
{
    public enum BufferStyle
    {
        None,
        DoubleBuffer
    }
}

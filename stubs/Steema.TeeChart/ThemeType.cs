// Stand-in for Steema TeeChart (not served): ThemeType, the colour themes of a chart.
namespace Steema.TeeChart
{
    public enum ThemeType
    {
        Report,
        Office2016DarkGray
    }
}

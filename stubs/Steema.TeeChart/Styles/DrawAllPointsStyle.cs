// Stand-in for Steema TeeChart (not served): DrawAllPointsStyle, how a fast line thins points that share a pixel.
namespace Steema.TeeChart.Styles
{
    public enum DrawAllPointsStyle
    {
        MinMax
    }
}

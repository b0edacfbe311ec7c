using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.Settings.RawData
{
  /// <summary>
  /// spectral filter analysis settings.
  /// </summary>
  public class SpectralFilterAnalysisSettings : SpectralFilterAlgorithmSettings, IAnalysisSettings
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="id">ID of the algorithm.</param>
    /// <param name="tick">Sampling frequency.</param>
    public SpectralFilterAnalysisSettings(int id, long tick) : base(id, tick)
    {
    }

    /// <summary>
    /// Copy operator.
    /// </summary>
    /// <param name="analysisSettings">Source settings.</param>
    /// <param name="copyID">Flag whether to copy ID or not.</param>
    public void Copy(SpectralFilterAlgorithmSettings analysisSettings, bool copyID = true)
    {
      // This delegates to the base copy; any extra state held by this class is not copied here.
      base.Copy(analysisSettings, copyID);
     
    }

    /// <summary>
    /// Copy operator.
    /// </summary>
    /// <param name="analysisSettings">Source settings.</param>
    /// <param name="copyID">Flag whether to copy ID or not.</param>
    public void Copy(SpectralFilterAnalysisSettings analysisSettings, bool copyID = true)
    {
      // This overload is picked when the argument is statically an analysis settings object; it
      // does the same base copy.
      base.Copy(analysisSettings, copyID);
    }
  }
}

/*
 * Declares a settings class whose only members are two private constants, a version number and a
 * name, plus an empty constructor.
 */
using Branelor.Multiwell;

namespace Branelor.Multiwell.Settings {
  public class MultiwellSelectionSettings {
    #region fields
    private const int writeVersion = 1;
    private const string name = "MultiwellSelectionSettings";
    #endregion

    #region construction
    public MultiwellSelectionSettings() {
    }
    #endregion
  }
}

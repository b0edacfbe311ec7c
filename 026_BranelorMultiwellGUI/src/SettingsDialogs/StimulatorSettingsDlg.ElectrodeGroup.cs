namespace Branelor.Multiwell.GUI.SettingsDialogs
{
   public partial class StimulatorSettingsDlg
   {
      /// <summary>
      /// Electrode groups of the stimulation electrode selection: 0 the regular, 1 the inverted
      /// stimulus pattern.
      /// </summary>
      private enum enElectrodeGroup
      {
         Plus2Minus,
         Minus2Plus
      }
   }
}

using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Cardio;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	partial class CardioChannelSelectionConfigDlg
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;


	}
}

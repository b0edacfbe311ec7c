/*
 * Holds a zero-based Dig-In port index and shows it to users as a one-based label.
 */
namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	internal class DigInItem
	{
		#region Properties

		public int Index { get; }

		#endregion


		#region Ctor

		public DigInItem(int index)
		{
			this.Index = index;
		}

		#endregion


		#region Methods

		public override string ToString()
		{
			// Index 0 yields "Dig-In 1".
			return "Dig-In " + (Index + 1);
		}

		#endregion
	}
}

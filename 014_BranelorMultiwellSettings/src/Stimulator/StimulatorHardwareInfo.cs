namespace Branelor.Multiwell.Settings.Stimulator
{
	/// <summary>
	/// Stores information regarding the current stimulator hardware. This class was written to allow proper
	/// programming of low level interactions with the stimulator.
	/// </summary>
	public class StimulatorHardwareInfo
	{
		/// <summary>
		/// Describes the attached hardware; none of this class is saved to XML.
		/// </summary>
		public bool StimulatorIsPresent { get; set; }
		public int MaxNumberOfPulses { get; set; }

		public GalmeNex.StimulatorSettings StimulatorSettings { get; set; }
	}
}

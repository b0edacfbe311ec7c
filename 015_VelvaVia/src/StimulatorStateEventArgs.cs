/*
 * Event arguments that carry two stimulator states, one for stimulation and one for stimulus
 * download. Both are set by the constructor and are read-only from outside.
 */
using System;

namespace VelvaVia
{
	//-------------------------------------
	public class StimulatorStateEventArgs : EventArgs
	{
		public enStimulatorState Stimulate { get; private set; }
		public enStimulatorState DownloadStimulus { get; private set; }

		//-------------------------------------
		public StimulatorStateEventArgs(enStimulatorState stimulate, enStimulatorState downloadStimulus)
		{
			Stimulate = stimulate;
			DownloadStimulus = downloadStimulus;
		}
	}
}

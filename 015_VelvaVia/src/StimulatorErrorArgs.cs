/*
 * Event arguments that pair a stimulator error value with a message text. Both are set by the
 * constructor and are read-only from outside.
 */
using System;

namespace VelvaVia
{
	//-------------------------------------
	public class StimulatorErrorArgs : EventArgs
	{
		public enStimulatorError Error { get; private set; }
		public string Message { get; private set; }

		//-------------------------------------
		public StimulatorErrorArgs(enStimulatorError error, string message)
		{
			Error = error;
			Message = message;
		}
	}
}

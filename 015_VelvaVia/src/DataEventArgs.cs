/*
 * Event arguments that pair a stream Guid with a raw Int32 data packet, both fixed at
 * construction.
 */
using System;
using Branelor.DataStream;

namespace VelvaVia
{
	public class DataEventArgs : EventArgs
	{
		public DataEventArgs(Guid stream, RawDataPacket<int> dataPacket)
		{
			Stream = stream;
			DataPacket = dataPacket;
		}

		public RawDataPacket<int> DataPacket { get; }
		public Guid Stream { get; }
	}
}

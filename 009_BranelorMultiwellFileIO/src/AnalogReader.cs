/*
 * Declares the contract for reading analog streams from an opened file. IAnalogReader extends
 * IEventReader, so an implementer also supplies RecordingID, FileOpen, FileClose, GetEventStreams
 * and GetEvents. Start takes streams with optional channel lists and one or more regions of
 * interest, and Stop ends the read. Data arrives through EvtRawData and reader state through
 * EvtReaderState.
 */
using System;
using System.Collections.Generic;
using WelviNia;
using Branelor.DataStream;
using Branelor.Multiwell.Utilities;
using System.Runtime.InteropServices;
namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// A bool test on one region of interest; IRawDataProvider.SetCallback accepts one.
    /// </summary>
    public delegate bool RequestNecessaryCallback(DispatcherBase.RegionOfInterest roi);

    public interface IAnalogReader : IEventReader
    {
        bool IsFileOpen { get; }
        Dictionary<Guid, InfoStreamAnalog> GetAnalogStreams();
        void Start(List<Guid> streams, List<DispatcherBase.RegionOfInterest> roi);
        void Start(Guid stream, DispatcherBase.RegionOfInterest roi);
        void Start(Guid stream, List<DispatcherBase.RegionOfInterest> roi);
        void Start(Guid stream, List<int> channels, DispatcherBase.RegionOfInterest roi);
        void Start(Guid stream, List<int> channels, List<DispatcherBase.RegionOfInterest> roi);
        void Start(List<Guid> streams, DispatcherBase.RegionOfInterest roi);
        /// <summary>
        /// Each tuple pairs a stream ID with its own channel list, so different streams can be read
        /// with different channels in one call.
        /// </summary>
        void Start(List<(Guid Id, List<int> Channels)> streams, DispatcherBase.RegionOfInterest roi);
        void Start(List<(Guid Id, List<int> Channels)> streams, List<DispatcherBase.RegionOfInterest> roi);
        void Start(Guid stream, List<(DispatcherBase.RegionOfInterest roi, List<int> Channels)> rois);
        void Stop();
        RawDataFileIO.InfoFile GetFileInfo(string fileName);
        bool RoiEndSendsPacketWithLastFlag { get; set; }
        event EventHandler<RawDataEventArgs> EvtRawData;
        event EventHandler<DispatcherBase.StateEventArgs> EvtReaderState;
    }
}

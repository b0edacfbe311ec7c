namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// Interface for a class to read the file and the name/path of the file.
    /// </summary>
    public interface IFileReader
	{
		/// <summary>
		/// Selects which recording of the file subsequent reads refer to.
		/// </summary>
		int RecordingID
		{
			get;
			set;
		}

		/// <summary>
		/// Open the given file.
		/// </summary>
		void FileOpen(string file);

		/// <summary>
		/// Close the current/last file.
		/// </summary>
		void FileClose();
    }

    /// <summary>
    /// Interface for a class to read an event stream from a file.
    /// </summary>
    public interface IEventReader : IFileReader
    {
        /// <summary>
        /// Keys are stream GUIDs; GetEvents takes one of these keys together with an entity ID from
        /// that stream.
        /// </summary>
        System.Collections.Generic.Dictionary<System.Guid, Branelor.DataStream.InfoStreamEvent> GetEventStreams();
        System.Collections.Generic.List<Branelor.DataStream.DataEvent<long>> GetEvents(System.Guid stream, int id);
    }
}

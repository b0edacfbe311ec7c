using Branelor.DataStream;
using Branelor.RawDataFileIO;
using System;
using System.IO;

namespace Branelor.CardioFileIO
{
  /// <summary>
  /// Reads a file built from fixed-width text fields of the form "key=value". Headers are linked by
  /// absolute file positions, and a position of -1 ends each chain.
  /// </summary>
  public class RawDataReader : RawDataIO
  {
    private BinaryReader file;
    private RawDataFileHdr fileHdr;
    private System.Collections.Generic.List<RawDataRecordingHdr> recordingHdr = new System.Collections.Generic.List<RawDataRecordingHdr>();
    /// <summary>
    /// Only FileOpen sets this and only FileClose clears it. GetFileInfo and FileGUID replace the
    /// shared reader without changing it.
    /// </summary>
    private bool isFileOpen;

    // Current recording for which data segments are read and returned
    private int currentRecordingID = -1;

    // File position of previous data segment header
    private long fPosPreviousSegmentHdr = -1;

    // File position of previous channel data segment header
    private long fPosPreviousChSegmentHdr = -1;

    // File position of next data segment header
    private long fPosNextSegmentHdr = -1;

    // File position of next channel data segment header
    private long fPosNextChSegmentHdr = -1;

    public RawDataFileHdr FileHdr { get { return fileHdr; } }
    public System.Collections.Generic.List<RawDataRecordingHdr> RecordingHdr { get { return recordingHdr; } }
    public bool IsFileOpen { get { return isFileOpen; } }

    /// <summary>
    /// Default constructor.
    /// </summary>
    public RawDataReader()
    { }


    /// <summary>
    /// Opens an mcd-file for reading.
    /// </summary>
    /// <param name="fileName"></param>
    public void FileOpen(string fileName)
    {
      recordingHdr.Clear();
      file = new BinaryReader(File.OpenRead(fileName));
      fileHdr = ReadFileHdr();

      // A first-recording position of -1 means the file holds no recordings, so the header list
      // stays empty.
      if (fileHdr.FPosFirstRecordingHdr != -1)
      {
        recordingHdr.Add(ReadRecordingHdr(fileHdr.FPosFirstRecordingHdr));

        // Follows the chain of recording headers until one holds -1 as its next position. Each
        // header read seeks to its own position first.
        while (recordingHdr[recordingHdr.Count - 1].FPosNextRecordingHdr != -1)
          recordingHdr.Add(ReadRecordingHdr(recordingHdr[recordingHdr.Count - 1].FPosNextRecordingHdr));
      }
      isFileOpen = true;
    }


    /// <summary>
    /// Gets version number and file id from an mcd-file.
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    public InfoFile GetFileInfo(string fileName)
    {
      // This ID of "" with version -1 is returned when the file does not exist.
      var infoFile = new InfoFile("", -1);
      if (File.Exists(fileName))
      {
        // This uses the shared file field for its own reader and puts the reader of an open file
        // back afterwards.
        var openFile = file;
        try
        {
        using (file = new BinaryReader(File.OpenRead(fileName)))
        {
          // Reads the first two 50-character fields. A value is kept only if its key matches,
          // otherwise the result is "" or -1.
          var fileID = ReadStringField("FileID", 50);
          int fileVersion = ReadIntField("FileVersion", 50);
          // Strips the eol marker and trailing blanks and line breaks from the ID.
          infoFile = new InfoFile(fileID.Replace(eol, "").TrimEnd(new char[] { ' ', '\r', '\n' }), fileVersion);
        }
        }
        finally
        {
          file = openFile;
        }
      }
      return infoFile;
    }

    /// <summary>
    /// Closes a currently open mcd-file.
    /// </summary>
    public void FileClose()
    {
      isFileOpen = false;
      fileHdr = null;
      // Throws if no file was opened before.
      file.Close();
    }

    /// <summary>
    /// Reads and returs the global unique identifierof the file
    /// </summary>
    /// <returns></returns>
    public Guid FileGUID(string fileName)
    {
      Guid guid;
      // The reader of an open file is put back afterwards, as in GetFileInfo.
      var openFile = file;
      if (File.Exists(fileName))
        try
        {
        using (file = new BinaryReader(File.OpenRead(fileName)))
        {
          // This local variable hides the field, so the header of an open file is not replaced.
          RawDataFileHdr fileHdr;
          fileHdr = ReadFileHdr();
          guid = fileHdr.Guid;
        }
        }
        finally
        {
          file = openFile;
        }
      else
      {
        return new Guid("00000000000000000000000000000000");
      }
      return guid;
    }


    /// <summary>
    /// Jumps to the first data segment of the given recording in the currently open mcd-file.
    /// </summary>
    /// <param name="recordingID">ID of a measurement recording.</param>
    /// <returns>'True' if jump was successful.</returns>
    /// <remarks>If it is all data of one recording to be read, call this method after
    ///  a new mcd-file was opend. Otherwise call this method after data of an other recording
    ///  was read.
    /// </remarks>
    public bool JumpToData(int recordingID)
    {
      // Stores the recording and points the next-segment position at its first data segment. If no
      // recording has the ID, it returns false and leaves the state as it was.
      foreach (RawDataRecordingHdr rhdr in recordingHdr)
      {
        if (rhdr.RecordingID == recordingID)
        {
          currentRecordingID = rhdr.RecordingID;
          fPosNextSegmentHdr = rhdr.FPosRecordingData;
          file.BaseStream.Seek(rhdr.FPosRecordingData, SeekOrigin.Begin);
          return true;
        }
      }
      return false;
    }


    /// <summary>
    /// Jumps to the data segment of the defined recording and timestamp in the currently open mcd-file.
    /// </summary>
    /// <param name="recordingID">ID of a measurement recording</param>
    /// <param name="timeStamp">The timestamp of the data segment to jump to.</param>
    /// <returns>'True' if jump was successful.</returns>
    /// <remarks>The method compares the timestamp with the intervall of the data segment
    /// starting at the timestamp. If the intervall containes the timestamp, the file position
    /// will be placed at the beginning of this data segment.
    /// </remarks>
    public bool JumpToData(int recordingID, long timeStamp)
    {
      // Reads segments of the first segment's channel until one ends at or after the timestamp,
      // then steps back one header.
      if (JumpToData(recordingID)) //Set file position at the first data segment
      {
        //Check the first segment of the channel data
        RawDataSegment dataSegment = ReadNextDataSegment();

        int chID = dataSegment.ChID;
        // A segment ends at its start plus sample count times tick. For example, start 1000 with
        // 200 samples at tick 50 ends at 11000.
        long chendtimestamp = dataSegment.TimeStamp + (dataSegment.Data.Length * recordingHdr[recordingID].Channels[chID].Tick);

        // A timestamp before the end of the first segment puts the position back at the
        // recording's first segment.
        if (timeStamp < chendtimestamp)
        {
          return JumpToData(recordingID);
        }
        else
          do
          {
            // Follows only the channel of the first segment, and returns false when the chain
            // ends.
            dataSegment = ReadNextDataSegment(chID);
            if (dataSegment == null)
              return false; // no data

            chendtimestamp = dataSegment.TimeStamp + (dataSegment.Data.Length * recordingHdr[recordingID].Channels[chID].Tick);

          } while (timeStamp > chendtimestamp);

        //read the last segment of the last interval
        ReadPreviousDataSegment();

        return true;
      }
      else
        return false;
    }


    /// <summary>
    /// Reads the next data segment in the currently open mcd-file.
    /// </summary>
    /// <returns>Next set of data of a channel.</returns>
    public RawDataSegment ReadNextDataSegment()
    {
      // -1 marks the end of the segment chain. The first call after JumpToData reads from the
      // current stream position.
      if (fPosNextSegmentHdr == -1)
        return null; //end of file

      var dataSegment = new RawDataSegment { RecordingID = currentRecordingID };

      // The field order is fixed: channel ID, four link positions, timestamp, sample count, then
      // the samples as 16-bit values.
      dataSegment.ChID = ReadIntField(50);
      // The channel ID must be a key in the channel table, or the lookup throws
      // KeyNotFoundException.
      dataSegment.Tick = recordingHdr[currentRecordingID].Channels[dataSegment.ChID].Tick;

      fPosPreviousSegmentHdr = ReadLongField(50);
      fPosPreviousChSegmentHdr = ReadLongField(50);
      fPosNextSegmentHdr = ReadLongField(50);
      fPosNextChSegmentHdr = ReadLongField(50);

      dataSegment.TimeStamp = ReadLongField(50);
      // Rejects a sample count larger than the remaining bytes can hold at two bytes per sample,
      // so a damaged header cannot force a huge allocation.
      int dataBlockLength = CheckCount(ReadIntField(50), sizeof(ushort));
      dataSegment.Data = new ushort[dataBlockLength];

      for (int i = 0; i < dataBlockLength; i++)
        dataSegment.Data[i] = file.ReadUInt16();

      return dataSegment;
    }

    /// <summary>
    /// Reads the next data segment for a defined channel.
    /// </summary>
    /// <param name="chID">Channel ID for which the next data segment is read.</param>
    /// <returns>Next set of data of a defined channel.</returns>
    public RawDataSegment ReadNextDataSegment(int chID)
    {
      if (fPosNextSegmentHdr == -1)
        return null; //end of file

      var dataSegment = new RawDataSegment();

      //read next segment header for defined channel ID (chID)
      do
      {
        dataSegment.RecordingID = currentRecordingID;
        dataSegment.ChID = ReadIntField(50);

        fPosPreviousSegmentHdr = ReadLongField(50);
        fPosPreviousChSegmentHdr = ReadLongField(50);
        fPosNextSegmentHdr = ReadLongField(50);
        fPosNextChSegmentHdr = ReadLongField(50);

        // Returns null when the header just read has no successor and belongs to another channel.
        if (fPosNextSegmentHdr == -1 && dataSegment.ChID != chID)
          return null; //end of file
        // Headers of other channels are skipped by seeking to their next-segment position without
        // reading their samples.
        if (dataSegment.ChID != chID)
        {
          if (fPosNextSegmentHdr != -1)
            file.BaseStream.Seek(fPosNextSegmentHdr, System.IO.SeekOrigin.Begin); //seek to next segment
        }

      } while (dataSegment.ChID != chID);


      //read segment data
      dataSegment.TimeStamp = ReadLongField(50);
      dataSegment.Tick = recordingHdr[currentRecordingID].Channels[dataSegment.ChID].Tick;
      int dataBlockLength = CheckCount(ReadIntField(50), sizeof(ushort));
      dataSegment.Data = new ushort[dataBlockLength];

      for (int i = 0; i < dataBlockLength; i++)
        dataSegment.Data[i] = file.ReadUInt16();

      // Jumps straight to this channel's next segment, so the next call starts at a matching
      // header.
      if (fPosNextChSegmentHdr != -1)
        file.BaseStream.Seek(fPosNextChSegmentHdr, System.IO.SeekOrigin.Begin); //seek to next segment

      return dataSegment;
    }


    /// <summary>
    /// Reads the previous data segment in the currently open mcd-file.
    /// </summary>
    /// <returns>Previous set of data of a channel.</returns>
    /// <remarks>The method starts reading from the position of the previous
    /// data segment of the current data segment.</remarks>
    public RawDataSegment ReadPreviousDataSegment()
    {
      // -1 means no segment precedes the last one read.
      if (fPosPreviousSegmentHdr == -1)
        return null; //no previous segment

      var dataSegment = new RawDataSegment();

      // Seeks to an absolute position, so the current stream position does not matter. Reading
      // this header also resets all four link positions from it.
      file.BaseStream.Seek(fPosPreviousSegmentHdr, SeekOrigin.Begin);

      dataSegment.RecordingID = currentRecordingID;
      dataSegment.ChID = ReadIntField(50);

      fPosPreviousSegmentHdr = ReadLongField(50);
      fPosPreviousChSegmentHdr = ReadLongField(50);
      fPosNextSegmentHdr = ReadLongField(50);
      fPosNextChSegmentHdr = ReadLongField(50);

      dataSegment.TimeStamp = ReadLongField(50);
      dataSegment.Tick = recordingHdr[currentRecordingID].Channels[dataSegment.ChID].Tick;
      int DataBlockLength = CheckCount(ReadIntField(50), sizeof(ushort));
      dataSegment.Data = new ushort[DataBlockLength];

      for (int i = 0; i < DataBlockLength; i++)
        dataSegment.Data[i] = file.ReadUInt16();

      return dataSegment;
    }


    /// <summary>
    /// The field order is fixed. The unnamed read below skips one field whose value is not kept.
    /// </summary>
    private RawDataFileHdr ReadFileHdr()
    {
      var hdr = new RawDataFileHdr
      {
        Magic = ReadStringField(50),
        FileVersion = ReadIntField(50),
        FPosFirstRecordingHdr = ReadLongField(50),
      };

      string expString = ReadStringField(50);
      // Enum.Parse throws if the text is not a member name.
      hdr.Experiment = (enExperiment)Enum.Parse(typeof(enExperiment), expString);

      string layString = ReadStringField(50);
      hdr.Layout = (enLayout)Enum.Parse(typeof(enLayout), layString);

      ReadStringField(50);
      hdr.DateTicks = ReadLongField(50);
      hdr.FileType = ReadStringField(50);
      hdr.ProgramVersion = ReadStringField(50);

      // The GUID field exists only from version 2 on. Version-1 files keep the default Guid.
      if (hdr.FileVersion >= 2)
        hdr.Guid = new Guid(ReadStringField(50));

      hdr.Comment = ReadStringField(fieldCommentSize);
      hdr.CheckSum = ReadLongField(50);

      return hdr;
    }


    private RawDataRecordingHdr ReadRecordingHdr(long fPos)
    {
      file.BaseStream.Seek(fPos, System.IO.SeekOrigin.Begin);

      var hdr = new RawDataRecordingHdr
      {
        RecordingID = ReadIntField(50),
        FPosRecordingData = ReadLongField(50),
        FPosRecordingTrailer = ReadLongField(50),
        FPosNextRecordingHdr = ReadLongField(50),
        RecordingTypeAS = ReadStringField(50),
        TimeStampAS = ReadStringField(50),
        DurationAS = ReadStringField(50),
        DoseAS = ReadStringField(50),
        Label = ReadStringField(50),
        Comment = ReadStringField(fieldCommentSize),
        Stimulate = new PropertyStimulateExtSTG(),
      };

      hdr.Stimulate.StimulateAS = ReadStringField(50);
      hdr.Stimulate.StimulateCompleteRecording = null;
      // Stimulate is derived from StimulateAS. The pulse fields follow only when it is true, and
      // the sync-out fields only from version 3 on.
      if (hdr.Stimulate.Stimulate)
      {
        hdr.Stimulate.StgModeAS = ReadStringField(50);
        hdr.Stimulate.FirstPhaseAmplitudeAS = ReadStringField(50);
        hdr.Stimulate.FirstPhaseDurationAS = ReadStringField(50);
        hdr.Stimulate.SecondPhaseAmplitudeAS = ReadStringField(50);
        hdr.Stimulate.SecondPhaseDurationAS = ReadStringField(50);
        hdr.Stimulate.InterPulseIntervalAS = ReadStringField(50);
        // Reads the version through FileHdr, so the file header must be read before any recording
        // header.
        if (FileHdr.FileVersion >= 3)
        {
          hdr.Stimulate.SyncOutAS = ReadStringField(50);
          hdr.Stimulate.SyncOutExtensionAS = ReadStringField(50);
        }
      }
      // Each channel takes four 50-character fields, so the count is checked at 200 bytes per
      // channel.
      int channelCount = CheckCount(ReadIntField(50), 4 * 50);
      for (int i = 0; i < channelCount; i++)
      {
        var channel = new InfoChannel()
        {
          ID = ReadIntField(50),
          ADZero = ReadIntField(50),
          ConversionFactor = Branelor.Tools.Convert.Voltage(ReadStringField(50), -9),
          Tick = Branelor.Tools.Convert.Time(ReadStringField(50)),
          Unit = new Unit(enUnit.µV, -9)
        };
        // A duplicate channel ID makes Add throw ArgumentException.
        hdr.Channels.Add(channel.ID, channel);
      }

      return hdr;
    }

    private int CheckCount(int count, long bytesPerItem)
    {
      // Counts the bytes left from the current position to the end of the stream.
      long remaining = file.BaseStream.Length - file.BaseStream.Position;
      if (count > remaining / bytesPerItem)
        throw new EndOfStreamException("Data file: item count exceeds the remaining file length.");
      return count;
    }

    private string ReadStringField(int fieldSize)
    {
      var field = new string(file.ReadChars(fieldSize));

      // Trims the field and returns the text between the first and second '='. Without any '=', it
      // returns "".
      var arr = field.Trim().Split(new char[] { '=' });
      if (arr.Length > 1)
        return arr[1];
      else
        return "";
    }

    private string ReadStringField(string identifier, int fieldSize)
    {
      var arr = ReadField(fieldSize);
      if ((arr.Length > 1) && (arr[0].Replace(eol, "") == identifier)) return arr[1];
      return "";
    }

    private int ReadIntField(string identifier, int fieldSize)
    {
      var arr = ReadField(fieldSize);
      if ((arr.Length > 1) && (arr[0].Replace(eol, "") == identifier)) return int.Parse(arr[1]);
      return -1;
    }

    private string[] ReadField(int fieldSize)
    {
      var field = new string(file.ReadChars(fieldSize));

      return field.Split(new char[] { '=' });
    }

    /// <summary>
    /// Returns 0 when there is no '='. Non-numeric text throws FormatException.
    /// </summary>
    private int ReadIntField(int fieldSize)
    {
      var field = new string(file.ReadChars(fieldSize));

      var arr = field.Split(new char[] { '=' });
      if (arr.Length > 1)
        return int.Parse(arr[1]);
      else
        return 0;
    }

    private long ReadLongField(int fieldSize)
    {
      var field = new string(file.ReadChars(fieldSize));

      var arr = field.Split(new char[] { '=' });
      if (arr.Length > 1)
        return long.Parse(arr[1]);
      else
        return 0;
    }

    private double ReadDoubleField(int fieldSize)
    {
      var field = new string(file.ReadChars(fieldSize));

      var arr = field.Split(new char[] { '=' });
      if (arr.Length > 1)
        return double.Parse(arr[1]);
      else
        return 0;
    }

  }
}

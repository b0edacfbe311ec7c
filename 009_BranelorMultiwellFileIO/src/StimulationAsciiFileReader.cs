/*
 * Parses a whitespace-separated stimulation ASCII file into a stimulus pattern and a sync pattern.
 * ImportFile opens the file and calls ImportFileInternal, which reads the header with ReadHeader.
 * It then repeatedly finds a channel heading with ReadToNextChannel and reads its value and time
 * pairs with ReadChannelData until no further channel is found. A line counter is passed by
 * reference through these readers so that error messages carry the line number in the file.
 */
using Branelor.Multiwell.Settings.Stimulator;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Branelor.Multiwell.FileIO
{
	public class StimulationAsciiFileReader
	{
		/// <summary>
		/// Import Results
		/// </summary>
		public class ImportResult
		{
			public string FileName { get; }

			public ResultTuple Result { get; set; }

			public StimulatorSettings.enStimulationMode StimulationMode { get; set; }

			public ChannelReadResult Stimulus { get; set; }

			public ChannelReadResult Sync { get; set; }

			public ImportResult(string fileName)
			{
				FileName = fileName;
				// Starts as failed so that a result returned early is never taken for success.
				Result = ResultTuple.CreateFailTuple("Not imported");
			}
		}

		public ImportResult ImportFile(string fileName)
		{
			var res = new ImportResult(fileName);
			if (!File.Exists(fileName))
			{
				res.Result = ResultTuple.CreateFailTuple($"Unable to find file {fileName}");
				return res;
            }
			try
			{
				using (TextReader reader = new StreamReader(fileName))
				{
					// False only when the header is invalid; that header error is then returned
					// unchanged.
					if(!ImportFileInternal(reader, res))
                    {
						return res;
                    }
				}
			}
			catch(Exception e)
            {
				res.Result = ResultTuple.CreateFailTuple("Error reading file: " + e.Message);
			}

			// The channel loop always ends with a failure from ReadToNextChannel at end of file,
			// so the outcome is decided here. The import succeeds if either channel was read, and
			// this also replaces any earlier read error or caught exception message.
			if ((res.Sync != null) || (res.Stimulus != null))
			{
				res.Result = ResultTuple.CreateOkTuple();
			}
			else
            {
				res.Result = ResultTuple.CreateFailTuple("The ASCII file needs to contain at least the channel 1 or the first sync channel");
			}
			return res;
		}

		/// <summary>
		/// Channel Read Results
		/// </summary>
		public class ChannelReadResult
		{
			public int ID { get; }

			public string ChannelName { get; set; }

			public ResultTuple Result { get; set; }

			/// <summary>
			/// Value and time pairs in file order; for example, the line "1.5 100" gives (1.5,
			/// 100).
			/// </summary>
			public List<(double value, long time)> Pattern { get; }

			public ChannelReadResult(int id)
			{
				ID = id;
				Result = ResultTuple.CreateFailTuple("Not imported");
				Pattern = new List<(double value, long time)>();
				ChannelName = "Channel " + id.ToString();
			}
		}

		/// <summary>
		/// Header Read Results
		/// </summary>
		public class HeaderReadResult
		{
			public int NumChannels { get; set; }

			public int FormatVersion { get; set; }

			public ResultTuple Result { get; set; }

			public StimulatorSettings.enStimulationMode StimulationMode { get; set; }

			public bool NumChannelsFound { get; set; }

			public bool FormatVersionFound { get; set; }

			public bool StimulationModeFound { get; set; }

			public HeaderReadResult()
			{
				Result = ResultTuple.CreateFailTuple("Not imported");
			}
		}

		private bool ImportFileInternal(TextReader reader, ImportResult result)
        {
			var lineCount = 0;
			// lineCount carries on across the header and channel readers so every error reports
			// its line in the file.
			HeaderReadResult hr = ReadHeader(reader, ref lineCount);
			if (!hr.Result.IsOK())
			{
				result.Result = hr.Result;
				return false;
			}
			result.StimulationMode = hr.StimulationMode;
			ResultTuple tr;
			do
			{
				(tr, var channelID) = ReadToNextChannel(reader, ref lineCount);
				if (tr.IsOK())
				{
					var chr = ReadChannelData(reader, channelID, ref lineCount);
					// A bad data block stops the loop, while channels already read are kept.
					if (!chr.Result.IsOK())
					{
						result.Result = chr.Result;
						break;
					}
					else
					{
						AddToImportResult(result, chr, hr);
					}
				}
				else
				{
					result.Result = tr;
				}
			}
			while (tr.IsOK());
			// True even after a channel error, so ImportFile decides the result from which
			// channels were found.
			return true;
		}

		void AddToImportResult(ImportResult importResult, ChannelReadResult channelResult, HeaderReadResult headerResult)
        {
			if(channelResult.Result.IsOK() && headerResult.Result.IsOK())
            {
				// For example, with 4 channels in the header, channel 1 is the stimulus and
				// channel 5 the sync. Channels 2 to 4 are not kept, and a repeated channel ID
				// replaces the earlier one.
				if (channelResult.ID == 1)
				{
					channelResult.ChannelName = "Stimulus";
					importResult.Stimulus = channelResult;
				}
				else if(channelResult.ID == headerResult.NumChannels + 1)
				{
					channelResult.ChannelName = "Sync";
					importResult.Sync = channelResult;
				}
			}
        }

		internal HeaderReadResult ReadHeader(TextReader reader, ref int lineCount)
		{
			var res = new HeaderReadResult();
			var regex = new Regex(@"\s+");
			// Header lines are matched by prefix in any order. Reading stops at end of file, at a
			// line that fails to parse, or once all three values are found, leaving the channel
			// blocks unread.
			var allowedChannelCounts = new int[] { 1, 2, 4, 6, 8 };
			string line;
			do
			{
				line = reader.ReadLine();
				lineCount++;
				if (!string.IsNullOrEmpty(line))
				{
					if (line.StartsWith("channels"))
					{
						if (!ReadChannelCount(lineCount, regex, line, res))
						{
							break;
						}
					}
					else if (line.StartsWith("output mode"))
					{
						if (!ReadOutputMode(lineCount, regex, line, res))
						{
							break;
						}
					}
					else if (line.StartsWith("format"))
					{
						if (!ReadFormatVersion(lineCount, regex, line, res))
						{
							break;
						}
					}
					if (res.FormatVersionFound && res.NumChannelsFound && res.StimulationModeFound)
					{
						break;
					}
				}
			} while (line != null);
			// These checks replace any message set by the line parsers; a missing channels line
			// leaves NumChannels at 0, which fails the first check.
			if (!allowedChannelCounts.Contains(res.NumChannels))
			{
				res.Result = ResultTuple.CreateFailTuple("Invalid number of channels!");
			}
			else if(res.FormatVersion != 4)
            {
				res.Result = ResultTuple.CreateFailTuple("Only format version 4 is supported");
			}
			else if (!res.StimulationModeFound)
            {
				res.Result = ResultTuple.CreateFailTuple("Output Mode not specified");
			}
			else
			{
				res.Result = ResultTuple.CreateOkTuple();
			}
			return res;
		}

		static bool ReadFormatVersion(int lineCount, Regex regex, string line, HeaderReadResult result)
        {
			var splitData = regex.Split(line);
			// Splitting on whitespace, "format 4" gives two tokens, but trailing whitespace adds
			// an empty token and the line is rejected.
			if (splitData.Length == 2)
			{
				if (int.TryParse(splitData[1], out var formatVersion))
				{
					result.FormatVersion = formatVersion;
					result.FormatVersionFound = true;
				}
				else
				{
					result.Result = ResultTuple.CreateFailTuple("Error reading format at line " + lineCount.ToString());
					return false;
				}
			}
			else
			{
				result.Result = ResultTuple.CreateFailTuple("Error reading format at line " + lineCount.ToString());
				return false;
			}
			return true;
		}

		static bool ReadOutputMode(int lineCount, Regex regex, string line, HeaderReadResult result)
        {
			var splitData = regex.Split(line);
			// "output mode voltage" splits into three tokens, and the mode word is compared
			// without regard to case.
			if (splitData.Length == 3)
			{
				if(splitData[2].ToLower() == "voltage")
                {
					result.StimulationMode = StimulatorSettings.enStimulationMode.Voltage;
					result.StimulationModeFound = true;
				}
				else if(splitData[2].ToLower() == "current")
                {
					result.StimulationMode = StimulatorSettings.enStimulationMode.Current;
					result.StimulationModeFound = true;
				}
				else
				{
					result.Result = ResultTuple.CreateFailTuple("Error reading output mode at line " + lineCount.ToString());
					return false;
				}
			}
			else
			{
				result.Result = ResultTuple.CreateFailTuple("Error reading output mode at line " + lineCount.ToString());
				return false;
			}
			return true;
		}

		static bool ReadChannelCount(int lineCount, Regex regex, string line, HeaderReadResult result)
        {
			var splitData = regex.Split(line);
			if (splitData.Length == 2)
			{
				if (int.TryParse(splitData[1], out var channelCount))
				{
					result.NumChannels = channelCount;
					result.NumChannelsFound = true;
				}
				else
				{
					result.Result = ResultTuple.CreateFailTuple("Error reading channels at line " + lineCount.ToString());
					return false;
				}
			}
			else
			{
				result.Result = ResultTuple.CreateFailTuple("Error reading channels at line " + lineCount.ToString());
				return false;
			}
			return true;
		}

		internal ChannelReadResult ReadChannelData(TextReader reader, int channelID, ref int lineCount)
		{
			var res = new ChannelReadResult(channelID);
			// Starts as OK and becomes a failure only through a bad line or an empty block.
			res.Result = ResultTuple.CreateOkTuple();
			var regex = new Regex(@"\s+");
			string line;
			do
			{
				line = reader.ReadLine();
				lineCount++;
				if (!string.IsNullOrEmpty(line))
				{
					var splitData = regex.Split(line);
					if (splitData.Length == 2)
					{
						// A "value time" column heading is skipped.
						if((splitData[0] == "value") && (splitData[1] == "time"))
						{
							continue;
						}
						// The non-short-circuit & runs both parses. The value uses the invariant
						// culture, so its decimal separator is a dot, while the time uses the
						// current culture.
						if (double.TryParse(splitData[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var value) & long.TryParse(splitData[1], out var time))
						{
							res.Pattern.Add((value: value, time: time));
						}
						else
						{
							res.Result = ResultTuple.CreateFailTuple("Error reading line " + lineCount.ToString());
							break;
						}
					}
					else
					{
					    res.Result = ResultTuple.CreateFailTuple("Error reading line " + lineCount.ToString());
						break;
					}
				}
			} while (!string.IsNullOrEmpty(line));
			// A block with no pairs is a failure even when no line was bad.
			if (res.Pattern.Count == 0)
			{
				res.Result = ResultTuple.CreateFailTuple("No stimulus definition found");
			}
			return res;
		}

		internal (ResultTuple, int) ReadToNextChannel(TextReader reader, ref int lineCount)
		{
			// -1 means that no channel heading has been seen yet.
			int channelID = -1;
			var regex = new Regex(@"\s+");
			string line;
			do
			{
				line = reader.ReadLine();
				lineCount++;
				if (!string.IsNullOrEmpty(line))
				{
					var splitData = regex.Split(line);
					// Blank lines and lines that are not exactly two tokens are skipped during the
					// search.
					if (splitData.Length == 2)
					{
						// Only the first token's prefix is checked, so "channel 3" sets the ID to
						// 3, and a later heading replaces an earlier one.
						if (splitData[0].StartsWith("channel"))
						{
							if (!int.TryParse(splitData[1], out channelID))
							{
								return (ResultTuple.CreateFailTuple("Failed to read channel number at line " + lineCount.ToString()), channelID);
							}
						}
						else
						{
							// The first other two-token line after a heading marks the start of
							// the data; it is consumed here, so ReadChannelData begins on the line
							// after it.
							if (channelID > -1)
							{
								return (ResultTuple.CreateOkTuple(), channelID);
							}
							else
							{
								return (ResultTuple.CreateFailTuple("Failed to find channel ID"), channelID);
							}
						}
					}
				}
			} while (line != null);
			// Reached at end of file; ImportFileInternal ends its loop on this failure.
			return (ResultTuple.CreateFailTuple("Failed to find start of channel values"), channelID);
		}
	}
}

/*
 * Keeps an in-memory record of program events and writes them to two kinds of text log. The
 * constructor prunes old general logs in the folder and opens a new timestamped one that stays
 * open. Log appends each event to the full history and to a buffer, optionally writes it to the
 * general log, and raises EvtNewEvent. WriteExperimentLog drains the buffer into a separate
 * per-experiment file and puts a header in front the first time. Reset empties both lists. A lock
 * on the history list serialises these calls and the general log writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Branelor.CardioFileIO
{
    public class ActivityLog
    {
        /// <summary>
        /// One log entry. A new Event has type Undefined, DateTime.MinValue and an empty message,
        /// and it is included in experiment logs until the caller sets otherwise.
        /// </summary>
        public class Event
        {
            public enum enEvent
            {
                Undefined,
                NoCategory,
                ProgramStart,
                ProgramClose,
                DacqSelection,
                MeaAdded,
                MeaLayoutChanged,
                MeaRemoved,
                ViabilityStart,
                ViabilityStop,
                ExperimentStandby,
                ExperimentStart,
                ExperimentStop,
                ApplyPhase,
                TestPhase,
                DigitalEvent,
                DeviceError,
                Warning
            }

            public enEvent Type { get; set; }

            public DateTime DateTime { get; set; }

            public string Message { get; set; }

            public bool IncludeInExperimentLog { get; set; }

            public Event()
            {
                Type = enEvent.Undefined;
                DateTime = DateTime.MinValue;
                Message = "";
                IncludeInExperimentLog = true;
            }
        }

        public event Action<Event> EvtNewEvent;

        public event Action EvtReset;

        private const string fileExtension = ".log";

        private StreamWriter generalLogWriter;

        private string softwareVersion;

        /// <summary>
        /// Every event since the last Reset. Its lock also guards the buffer and the general log
        /// writer.
        /// </summary>
        private List<Event> allEvents;

        /// <summary>
        /// Events not yet written by WriteExperimentLog. Both lists gain events together and are
        /// emptied together by Reset, but only this one is cleared after each write, so its count
        /// never exceeds that of allEvents.
        /// </summary>
        private List<Event> bufferedEventsForExperimentLog;

        /// <summary>
        /// Multi-line description of the acquisition hardware. When it is null, neither log gets
        /// the device block.
        /// </summary>
        public string DataSourceInfo { get; set; }

        public ActivityLog(string pathToGeneralLogFiles, string softwareVersion)
        {
            allEvents = new List<Event>();
            bufferedEventsForExperimentLog = new List<Event>();

            this.softwareVersion = softwareVersion;

            // check the amount of .log files
            List<string> logFiles = Directory.GetFiles(pathToGeneralLogFiles, "*" + fileExtension).ToList();
            // Files named by the timestamp pattern below sort oldest first. The loop then deletes
            // from the front until 99 remain, so there are 100 once the new file is created.
            logFiles.Sort();

            while (logFiles.Count >= 100)
            {
                File.Delete(Path.Combine(pathToGeneralLogFiles, logFiles[0]));
                logFiles.RemoveAt(0);
            }

            // create a new general activity log file
            string fileName = DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss") + fileExtension;
            // The writer stays open for the object's lifetime and opens in append mode, so a
            // second instance started within the same second writes into the same file.
            generalLogWriter = new StreamWriter(Path.Combine(pathToGeneralLogFiles, fileName), true, System.Text.Encoding.UTF8);
            generalLogWriter.WriteLine("Cardio2D " + softwareVersion + " Log");
            generalLogWriter.WriteLine("");
            generalLogWriter.Flush();
        }

        /// <summary>
        /// Records an event under the lock. Passing notify as false suppresses EvtNewEvent. The
        /// event is raised after the lock is released, so handlers don't run while it is held.
        /// </summary>
        public void Log(Event @event, bool writeGeneralLog, bool notify = true)
        {
            lock (allEvents)
            {
                allEvents.Add(@event);

                // Every event is buffered, even one with IncludeInExperimentLog false. That flag
                // is checked only when the buffer is written out.
                bufferedEventsForExperimentLog.Add(@event);

                if (writeGeneralLog)
                {
                    // merge date and time and write a line into the log file
                    generalLogWriter.WriteLine(EventAS(@event));
                    // A data-acquisition selection is followed by the hardware description, framed
                    // by blank lines.
                    if (@event.Type == Event.enEvent.DacqSelection)
                    {
                        generalLogWriter.WriteLine("");
                        WriteDataSourceDeviceInfo(generalLogWriter);
                        generalLogWriter.WriteLine("");
                    }
                    // Flushing after each entry keeps the open file current, since the writer is
                    // never closed between calls.
                    generalLogWriter.Flush();
                }
            }
            if (notify)
            {
                EvtNewEvent?.Invoke(@event);
            }
        }

        private void WriteDataSourceDeviceInfo(StreamWriter writer)
        {
            if (DataSourceInfo != null)
            {
                // Splitting on '\n' rewrites each line with the writer's own line ending.
                string[] lines = DataSourceInfo.Split('\n');
                foreach (string line in lines)
                {
                    writer.WriteLine(line);
                }
                writer.Flush();
            }
        }

        /// <summary>
        /// Formats one line as the date and 24-hour time (yyyy-MM-dd HH:mm:ss), then ": ", the enum
        /// member name, " - " and the message, for example "&lt;time&gt;: ExperimentStart -
        /// &lt;message&gt;".
        /// </summary>
        private string EventAS(Event @event)
        {
            string timeAS = @event.DateTime.ToString("yyyy-MM-dd HH:mm:ss");
            string type = @event.Type.ToString();
            return timeAS + ": " + type + " - " + @event.Message;
        }

        /// <summary>
        /// Clears the history and the buffer, then raises EvtReset outside the lock. The general
        /// log file is left as it is.
        /// </summary>
        public void Reset()
        {
            lock (allEvents)
            {
                allEvents.Clear();
                bufferedEventsForExperimentLog.Clear();
            }
            EvtReset?.Invoke();
        }

        /// <summary>
        /// Returns a new list so callers can iterate while other threads log. The Event objects in
        /// it are the same instances as in the history.
        /// </summary>
        public List<Event> GetPastEvents()
        {
            lock (allEvents)
            {
                return new List<Event>(allEvents);
            }
        }

        /// <summary>
        /// Meant to be called repeatedly with the same directory and name during an experiment.
        /// Each call appends only the events logged since the previous call.
        /// </summary>
        public void WriteExperimentLog(string directory, string fileName)
        {
            lock (allEvents)
            {
                // if the experiment has just started, also write a header
                if (allEvents.Count == bufferedEventsForExperimentLog.Count)
                {
                    // Equal counts mean no event has been drained since the last Reset, so this is
                    // treated as the first write. The file opens with append false, replacing any
                    // file of that name. This pass also runs when both lists are empty.
                    using (StreamWriter outputFile = new StreamWriter(Path.Combine(directory, fileName + fileExtension), false,
                           System.Text.Encoding.UTF8))
                    {
                        DateTime now = DateTime.Now;
                        outputFile.WriteLine("Cardio2D " + softwareVersion + " Experiment Log");
                        outputFile.WriteLine();
                        outputFile.WriteLine("File Name: " + fileName);
                        outputFile.WriteLine("Date: " + now.ToString("yyyy-MM-dd"));
                        outputFile.WriteLine("Time: " + now.ToString("HH:mm:ss"));
                        outputFile.WriteLine();
                        outputFile.WriteLine();

                        outputFile.WriteLine("Data Acquisition Hardware");
                        outputFile.WriteLine();
                        WriteDataSourceDeviceInfo(outputFile);
                        outputFile.WriteLine();
                        outputFile.WriteLine();

                        outputFile.WriteLine("Event Log");
                        outputFile.WriteLine();
                        outputFile.Flush();
                        outputFile.Close();
                    }
                }

                // write all the events that are currently in the event buffer
                if (bufferedEventsForExperimentLog.Count > 0)
                {
                    // Appends the buffered events after the header, or after the events written by
                    // earlier calls.
                    using (StreamWriter outputFile = new StreamWriter(Path.Combine(directory, fileName + fileExtension), true,
                           System.Text.Encoding.UTF8))
                    {
                        foreach (Event e in bufferedEventsForExperimentLog)
                        {
                            if (e.IncludeInExperimentLog)
                            {
                                outputFile.WriteLine(EventAS(e));
                            }
                        }
                        outputFile.Flush();
                        outputFile.Close();
                    }

                    // The buffer is cleared even of the events skipped above, so excluded events
                    // are never written later.
                    bufferedEventsForExperimentLog.Clear();
                }
            }
        }
    }
}

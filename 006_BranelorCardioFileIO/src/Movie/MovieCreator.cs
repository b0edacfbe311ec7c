/*
 * Renders a sequence of maps on a background thread. The thread walks a timestamp from the
 * property's From value up to its To value in SampleInterval steps. At each step it reads raw
 * values for ProcessDataChIDs from the buffer, scales them by ConversionFactor and hands them to
 * the map creator together with ShowChIDs. StopMovie and PauseMovie only set volatile flags, which
 * the loop checks on every pass. EvtState reports Running and Finished from the worker thread, so
 * handlers run there and not on the caller's thread.
 */
using System.Collections.Generic;
using System.Threading;
using Branelor.Mapping;
using Branelor.Tools;

namespace Branelor.CardioFileIO.Movie
{
    /// <summary>
    /// Responsible for creation of movies.
    /// </summary>
    public class MovieCreator
    {
        public delegate void StateEventHandler(object sender, StateEventArgs e);

        public event StateEventHandler EvtState;

        public enum enTask
        {
            CreateMovie,
        }

        public enum enTaskState
        {
            Running,
            Finished,
        }

        public class StateEventArgs : System.EventArgs
        {
            public enTask Task { get; }
            public enTaskState TaskState { get; }

            public StateEventArgs(enTask task, enTaskState taskState)
            {
                this.Task = task;
                this.TaskState = taskState;
            }
        }
        /// <summary>
        /// Multiplier applied to every raw int sample to get the long value that is passed on. If
        /// it is never set it stays 0, and every processed value becomes 0.
        /// </summary>
        public long ConversionFactor { get; set; }

        /// <summary>
        /// These lists are created once and never replaced. Callers fill them before StartMovie,
        /// and the worker reads them on every frame.
        /// </summary>
        public List<int> ShowChIDs { get; }
        public List<int> ProcessDataChIDs { get; }

        public MovieCreator(Buffer buffer, MapCreator mapCreator, PropertyMovieRecorder property)
        {
            this.buffer = buffer;
            this.mapCreator = mapCreator;
            this.property = property;

            ShowChIDs = new List<int>();
            ProcessDataChIDs = new List<int>();
        }

        /// <summary>
        /// Start movie.
        /// </summary>
        public void StartMovie()
        {
            // Clears any earlier stop request so that the new thread does not exit at once. A
            // pause set earlier is not cleared here.
            stopMovie = false;
            workerThread = new Thread(new ThreadStart(CreateMovie));
            workerThread.Start();
        }

        /// <summary>
        /// Stop movie.
        /// </summary>
        public void StopMovie()
        {
            // Only raises the flag. The frame in progress still completes, the loop ends at its
            // next check, and nothing waits for the thread.
            stopMovie = true;
        }

        /// <summary>
        /// Pause or continue movie.
        /// </summary>
        /// <param name="pause">true for pause.</param>
        public void PauseMovie(bool pause)
        {
            // While paused, the loop sleeps for 100 ms per pass without advancing the timestamp,
            // and it still honours a stop request.
            pauseMovie = pause;
        }

        /// <summary>
        /// Worker thread.
        /// </summary>
        private void CreateMovie()
        {
            NotifyState(enTask.CreateMovie, enTaskState.Running);

            // The range and step are read once. Changes made to the property during a run do not
            // affect that run.
            long from = property.From;
            long to = property.To;
            long interval = property.SampleInterval;

            // First frame or properties were changed.
            mapCreator.Update();

            // The end value is excluded. For example, From 0, To 5000 and interval 1000 give
            // frames at 0, 1000, 2000, 3000 and 4000.
            long ts = from;
            while (ts < to && !stopMovie)
            {
                if (pauseMovie)
                {
                    Thread.Sleep(100);
                    continue;
                }

                Dictionary<int, int> rawData = buffer.Get(ProcessDataChIDs, ts);
                Dictionary<int, long> processData = new Dictionary<int, long>();
                // The thresholds dictionary is passed on empty for every frame.
                Dictionary<int, long> thresholds = new Dictionary<int, long>();

                // An int times a long gives a long. For example, a raw value of -12 with a factor
                // of 1000 becomes -12000.
                foreach (KeyValuePair<int, int> p in rawData)
                    processData.Add(p.Key, p.Value * ConversionFactor);

                mapCreator.Create(ts, ShowChIDs, processData, thresholds);
                ts += interval;
            }

            NotifyState(enTask.CreateMovie, enTaskState.Finished);
        }

        /// <summary>
        /// Notify state changes.
        /// </summary>
        private void NotifyState(enTask task, enTaskState taskState)
        {
            EvtState?.Invoke(this, new StateEventArgs(task, taskState));
        }

        private Buffer buffer;
        /// <summary>
        /// Movieproperty.
        /// </summary>
        private PropertyMovieRecorder property;
        /// <summary>
        /// Separate instance for proessing.
        /// </summary>
        private MapCreator mapCreator;
        /// <summary>
        /// Thread for background processing.
        /// </summary>
        private Thread workerThread;
        /// <summary>
        /// Volatile so that writes from the controlling thread are seen by the worker loop.
        /// </summary>
        private volatile bool stopMovie;
        private volatile bool pauseMovie;
    }
}

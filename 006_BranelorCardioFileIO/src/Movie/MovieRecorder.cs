/*
 * Writes map frames into an MPEG4 video through VideoCreator, at the frame rate held in the
 * recorder properties. Start sizes the output and allocates a reusable canvas, adding a 100-pixel
 * legend strip on the right when a legend is requested. Without a legend, AddMap sends each bitmap
 * straight to the video. With a legend, AddMap only draws into the canvas, and AddLegend finishes
 * the frame and sends it. So each frame needs AddMap followed by AddLegend. Start and Stop raise
 * Running and Finished through EvtState.
 */
using System;
using System.Drawing;
using BranelorVideoCreator;
using Math = System.Math;

namespace Branelor.CardioFileIO.Movie
{
    /// <summary>
    /// Responsible for creation of movies.
    /// </summary>
    public class MovieRecorder
    {
        /// <summary>
        /// Width in pixels of the strip kept to the right of the map for the legend.
        /// </summary>
        private const int legendWidth = 100;

        private readonly PropertyMovieRecorder settings;
        private VideoCreator videoCreator;
        /// <summary>
        /// Canvas used to compose map and legend. It is reallocated on every Start.
        /// </summary>
        private Bitmap frame;
        private bool hasLegend;

        public event EventHandler<StateEventArgs> EvtState;

        public enum enTask
        {
            Recording
        }

        public enum enTaskState
        {
            Running,
            Finished
        }

        public class StateEventArgs : EventArgs
        {
            public enTask Task { get; }
            public enTaskState TaskState { get; }
            public StateEventArgs(enTask task, enTaskState taskState)
            {
                this.Task = task;
                this.TaskState = taskState;
            }
        }

        public bool IsRecording { get; set; }

        public MovieRecorder(PropertyMovieRecorder prop)
        {
            settings = prop;
            videoCreator = new VideoCreator(false, false);
        }

        public void Start(string fileName, int width, int height, bool addLegend)
        {
            hasLegend = addLegend;
            // For example, 640 by 480 with a legend gives a 740 by 480 output and canvas.
            if (hasLegend)
                TransferSettings(width + legendWidth, height);
            else
                TransferSettings(width, height);

            videoCreator.Initialize(fileName);
            IsRecording = true;
            EvtState?.Invoke(this, new StateEventArgs(enTask.Recording, enTaskState.Running));
            videoCreator.Start();
        }

        private void TransferSettings(int width, int height)
        {
            videoCreator.Settings.Codec = VideoCreatorSettings.enCodec.MPEG4;
            videoCreator.Settings.Format = VideoCreatorSettings.enFormat.None;
            // The rate is read from the settings only here, so later changes take effect at the
            // next Start.
            videoCreator.Settings.InputFrameRate = settings.FrameRate;
            videoCreator.Settings.OutputFrameRate = settings.FrameRate;
            videoCreator.Settings.OutputSize = new Size(width, height);

            // The canvas matches the output size, so composed frames pass the size check in
            // AddFrameToVideo.
            frame = new Bitmap(width, height);
        }

        public void AddLegend(Bitmap bm)
        {
            if (hasLegend)
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(frame))
                {
                    // The legend is at most 100 pixels wide, anchored to the right edge and
                    // stretched to full height. A 60-pixel legend in a 740-wide frame occupies x
                    // 680 to 740.
                    int w = Math.Min(legendWidth, bm.Width);
                    g.DrawImage(bm, new System.Drawing.Rectangle(frame.Width - w, 0, w, frame.Height));
                }

                // With a legend, this is the only call that emits a frame. Without one, AddLegend
                // does nothing.
                AddFrameToVideo(frame);
            }
        }

        public void AddMap(Bitmap bm)
        {
            if (hasLegend)
            {
                // Clears the whole canvas, including the legend strip, so parts the next legend
                // does not cover show the background and not the previous frame.
                ClearFrame();

                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(frame))
                {
                    // The map is stretched into the area to the left of the legend strip, for
                    // example 640 by 480 in a 740-wide canvas.
                    g.DrawImage(bm, new System.Drawing.Rectangle(0, 0, frame.Width - legendWidth, frame.Height));
                }
            }
            else
                AddFrameToVideo(bm);
        }

        private void AddFrameToVideo(Bitmap bm)
        {
            // A bitmap that matches the output size is passed as is. Any other size, such as a 320
            // by 240 map for 640 by 480 output, is passed together with the target size.
            if (bm.Width == videoCreator.Settings.OutputSize.Width && bm.Height == videoCreator.Settings.OutputSize.Height)
                videoCreator.Add(bm);
            else
                videoCreator.Add(bm, videoCreator.Settings.OutputSize);
        }

        private void ClearFrame()
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(frame))
            {
                using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.SystemColors.Control))
                {
                    g.FillRectangle(brush, 0, 0, frame.Width, frame.Height);
                }
            }
        }

        public void Stop()
        {
            videoCreator.Stop();
            IsRecording = false;
            EvtState?.Invoke(this, new StateEventArgs(enTask.Recording, enTaskState.Finished));
        }
    }
}

// Stand-in for BranelorVideoCreator (the maker's video encoder, not served): VideoCreator, a plain stand-in
// that takes the frames of a video and encodes none of them (no encoder is at hand).
using System.Drawing;

namespace BranelorVideoCreator
{
    public class VideoCreator
    {
        public VideoCreatorSettings Settings { get; } = new VideoCreatorSettings();

        public VideoCreator(bool showProgress, bool keepFrames)
        {
        }

        public void Initialize(string fileName)
        {
        }

        public void Start()
        {
        }

        public void Add(Bitmap frame)
        {
        }

        public void Add(Bitmap frame, Size size)
        {
        }

        public void Stop()
        {
        }
    }
}

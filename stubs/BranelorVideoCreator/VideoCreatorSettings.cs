// Stand-in for BranelorVideoCreator (the maker's video encoder, not served): VideoCreatorSettings, codec,
// container, frame rates and frame size of a video.
using System.Drawing;

namespace BranelorVideoCreator
{
    public class VideoCreatorSettings
    {
        public enum enCodec
        {
            MPEG4
        }

        public enum enFormat
        {
            None
        }

        public enCodec Codec { get; set; }
        public enFormat Format { get; set; }
        public int InputFrameRate { get; set; }
        public int OutputFrameRate { get; set; }
        public Size OutputSize { get; set; }
    }
}

using GalmeNex;

namespace Branelor.Multiwell.Remote.IPC
{
    /// <summary>
    /// One program instance's slot in the memory the instances share: the headstage it uses and
    /// the plate ID assigned to it. An unused slot holds a headstage with an empty serial.
    /// </summary>
    public class SharedMemoryInfo
    {
        public InfoHeadstage HeadstageInfo { get; set; } = new InfoHeadstage(string.Empty);
        public string PlateId { get; set; } = string.Empty;
    }
}

// Stand-in for Syncfusion.Shared.Base (commercial, not served): SerializeMode, where AppStateSerializer keeps its state.
namespace Syncfusion.Runtime.Serialization
{
    public enum SerializeMode
    {
        XMLFile
    }
}

/*
 * Two named display modes, Continuous and Overlay, numbered zero and one.
 */
namespace Branelor.MeaTrace
{
    public enum enDisplayMode
    {
        Continuous,
        Overlay
    }
}

namespace Branelor.Multiwell.Utilities
{
    /// <summary>
    /// An object that takes over the content of another of its kind in place, so references to it
    /// stay valid (AlgorithmClassParameter copies its value this way).
    /// </summary>
    public interface ICopyable
    {
        void Copy(ICopyable source);
    }
}

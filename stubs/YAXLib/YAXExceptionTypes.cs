// Stand-in for YAXLib (XML serialization library, not served): YAXExceptionTypes.
namespace YAXLib
{
    /// <summary>How a problem found while deserializing is treated.</summary>
    public enum YAXExceptionTypes
    {
        Ignore,
        Warning,
        Error
    }
}

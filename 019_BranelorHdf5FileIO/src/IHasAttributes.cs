/*
 * Lets code reach the attributes of both files and groups.
 */
namespace Branelor.Hdf5.FileIO
{
    public interface IHasAttributes
    {
        Hdf5Attributes Attributes { get; }
    }
}

/*
 * Lets code reach the subgroups of both files and groups.
 */
namespace Branelor.Hdf5.FileIO
{
    public interface IHasGroups
    {
        NamedItemList<Hdf5Group> Groups { get; }
    }
}

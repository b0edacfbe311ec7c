/*
 * Lets code reach the datasets of both files and groups.
 */
namespace Branelor.Hdf5.FileIO
{
    public interface IHasDatasets
    {
        Hdf5Datasets Datasets { get; }
    }
}

/*
 * Builds an Hdf5Dataset from file and dataset identifiers and a path, and opens it before
 * returning it.
 */
namespace Branelor.Hdf5.FileIO
{
    internal static class DatasetHelper
    {
        public static Hdf5Dataset LoadDataset(long fileId, long datasetId, string fullPath)
        {
            var dataset = new Hdf5Dataset(fileId, datasetId, fullPath);
            dataset.Open();
            return dataset;
        }
    }
}

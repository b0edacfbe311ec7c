/*
 * Versioned, identified settings for HDF5 storage: they list column names with raw types,
 * serialise to bytes, and are restored from bytes plus a version.
 */
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.Multiwell.Settings
{
    public interface ISettingsHdf
    {
        int Version { get; }
        Identifier ID { get; }

        List<System.Tuple<string, enRawDataType>> GetH5DataType();
        byte[] ToArray();
        void ToObject(byte[] buffer, int version);
    }
}

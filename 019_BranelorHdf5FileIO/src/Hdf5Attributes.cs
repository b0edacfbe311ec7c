/*
 * Reads and writes scalar attributes of one object through the H5A by-name calls, using the file
 * id and the object's path, so no object handle is held between calls. Add maps int, long or
 * string to an HDF5 type, writes one value from pinned bytes and then closes every handle. The
 * indexer opens the attribute and picks the read by type class and size. Read pins the buffer for
 * the native read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// The attributes of one object, reached by the object's path, so they stay readable after the
    /// object's own handle was closed. Values are int, long (Int64) and string.
    /// </summary>
    public class Hdf5Attributes
    {
        private readonly long fileId;
        private readonly string objectPath;

        internal Hdf5Attributes(long fileId, string objectPath)
        {
            this.fileId = fileId;
            this.objectPath = objectPath;
        }

        public bool Exists(string name)
        {
            // The call returns a positive value when the attribute exists, 0 when it does not and
            // a negative value on error, so an error also counts as absent.
            return H5A.exists_by_name(fileId, objectPath, name) > 0;
        }

        /// <summary>
        /// Writes a new attribute; an existing one is not replaced (Hdf5AttributeAlreadyExistException).
        /// </summary>
        public void Add<T>(string name, T value)
        {
            // Checked first because creating an attribute that already exists fails.
            if (Exists(name))
                throw new Hdf5AttributeAlreadyExistException();

            long type;
            byte[] bytes;
            // Casting to object lets the type patterns test the generic T. A null value and any
            // other type, such as double, reach the default case.
            switch ((object)value)
            {
                case int i:
                    type = H5T.copy(H5T.NATIVE_INT32);
                    // BitConverter gives the machine byte order, which matches the NATIVE types.
                    bytes = BitConverter.GetBytes(i);
                    break;
                case long l:
                    type = H5T.copy(H5T.NATIVE_INT64);
                    bytes = BitConverter.GetBytes(l);
                    break;
                case string s:
                    // a fixed-length string with its terminating zero
                    bytes = Encoding.UTF8.GetBytes(s + "\0");
                    type = H5T.copy(H5T.C_S1);
                    // The type size is the byte count including the zero: "abc" is 4 bytes, and
                    // "é" followed by the zero is 3.
                    H5T.set_size(type, new IntPtr(bytes.Length));
                    break;
                default:
                    throw new Hdf5UnsupportedDataTypeException();
            }

            // A scalar dataspace holds exactly one value.
            long space = H5S.create(H5S.class_t.SCALAR);
            long attribute = H5A.create_by_name(fileId, objectPath, name, type, space);
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            // If the create failed, the write is skipped, the handles are still closed and the -1
            // result throws afterwards.
            int result = attribute < 0 ? -1 : H5A.write(attribute, type, handle.AddrOfPinnedObject());
            // Unpinned only after the write, because the library reads from that address during
            // the call.
            handle.Free();
            H5A.close(attribute);
            H5S.close(space);
            H5T.close(type);
            if (result < 0)
                throw new Hdf5UnknownException();
        }

        /// <summary>
        /// Deletes the attribute name, e.g. to write it again with a new value.
        /// </summary>
        public void Remove(string name)
        {
            H5A.delete_by_name(fileId, objectPath, name);
        }

        public Hdf5Attribute this[string name]
        {
            get
            {
                if (!Exists(name))
                    throw new KeyNotFoundException(name);

                long attribute = H5A.open_by_name(fileId, objectPath, name);
                long type = H5A.get_type(attribute);
                H5T.class_t typeClass = H5T.get_class(type);
                // The size is both the buffer length for fixed strings and the choice between
                // 32-bit and 64-bit integers.
                int size = H5T.get_size(type).ToInt32();
                try
                {
                    // Only fixed-length strings are handled; variable-length strings and
                    // floating-point values end in the unsupported exception.
                    if (typeClass == H5T.class_t.STRING && H5T.is_variable_str(type) <= 0)
                    {
                        byte[] text = Read(attribute, type, new byte[size]);
                        // The text is cut at the first zero byte, and at the buffer's end when
                        // there is none: size 4 holding "ab" and two zeros reads "ab".
                        int end = Array.IndexOf(text, (byte)0);
                        return new Hdf5Attribute(name, Encoding.UTF8.GetString(text, 0, end < 0 ? text.Length : end));
                    }
                    if (typeClass == H5T.class_t.INTEGER && size == 4)
                        return new Hdf5Attribute(name, Read(attribute, H5T.NATIVE_INT32, new int[1])[0]);
                    if (typeClass == H5T.class_t.INTEGER && size == 8)
                        return new Hdf5Attribute(name, Read(attribute, H5T.NATIVE_INT64, new long[1])[0]);
                    throw new Hdf5UnsupportedDataTypeException();
                }
                finally
                {
                    // Runs on every return and exception, so the type and attribute handles are
                    // always released.
                    H5T.close(type);
                    H5A.close(attribute);
                }
            }
        }

        private static T[] Read<T>(long attribute, long memoryType, T[] buffer)
        {
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            // The handle is freed before the result is checked, so the pin is released even when
            // the read fails.
            int result = H5A.read(attribute, memoryType, handle.AddrOfPinnedObject());
            handle.Free();
            if (result < 0)
                throw new Hdf5UnknownException();
            return buffer;
        }
    }
}

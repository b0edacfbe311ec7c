/*
 * Builds the in-memory tree of groups and datasets, and creates new groups, through the
 * HDF.PInvoke bindings. Loading lists a group's link names, opens each child by path, and wraps it
 * as an Hdf5Dataset or Hdf5Group. Group wrappers then load their own children. Creating a group
 * closes its native handle at once and flushes the file.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using HDF.PInvoke;
using System.Runtime.InteropServices;

namespace Branelor.Hdf5.FileIO
{
    internal static class GroupHelper
    {

        public static void PopulateChildrenObjects<T>(long _fileId, T _parentObject) where T : Hdf5Object
        {
            List<string> groupNames = new List<string>();
            // A failed open returns a non-positive id, in which case nothing is loaded and no
            // error is raised.
            long group_id = H5G.open(_fileId, _parentObject.Path.FullPath);
            if (group_id > 0)
            {
                // see http://www.hdfgroup.org/ftp/HDF5/current/src/unpacked/examples/h5_group.c

                ulong n;
                n = 0;
                // The names are collected through the lambda's captured list, so the pinned
                // ArrayList passed as op_data is only allocated and freed again.
                GCHandle gch = GCHandle.Alloc(new ArrayList());
                IntPtr op_data = (IntPtr)gch;
                // Visits links by name in native order starting at index 0. Returning 0 tells HDF5
                // to continue to the next link.
                H5L.iterate(group_id, H5.index_t.NAME, H5.iter_order_t.NATIVE, ref n, (long _objectId, IntPtr _namePtr, ref H5L.info_t _info, IntPtr _data) =>
                {
                    string objectName = Marshal.PtrToStringAnsi(_namePtr);
                    groupNames.Add(objectName);
                    return 0;
                }, op_data);

                // Names are gathered and the group is closed before any child is opened, because
                // children are opened by full path rather than through this handle.
                gch.Free();
                H5G.close(group_id);

                // load now every child
                foreach (string _objectName in groupNames)
                {
                    object o = GetObject(_fileId, _parentObject, _objectName);
                    if (o != null)
                    {
                        // Objects that are neither datasets nor groups are dropped, as is any
                        // child whose parent lacks the matching container interface.
                        if (o is Hdf5Dataset)
                        {
                            IHasDatasets datasetContainer = _parentObject as IHasDatasets;
                            if (datasetContainer != null)
                                datasetContainer.Datasets.Add(o as Hdf5Dataset);
                        }
                        else
                         if (o is Hdf5Group)
                        {
                            IHasGroups groupContainer = _parentObject as IHasGroups;
                            if (groupContainer != null)
                                groupContainer.Groups.Add(o as Hdf5Group);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Resolves one child by path. Returns null if the object cannot be opened or is neither a
        /// dataset nor a group.
        /// </summary>
        public static object GetObject(long _fileId, Hdf5Object _parent, string _objectName)
        {
            Hdf5Path path = _parent.Path.Append(_objectName);
            object result = null;
            if (path != null)
            {
                String path_name = path.FullPath;
                H5O.info_t object_info = new H5O.info_t();
                // The object type read here decides which wrapper is built below.
                H5O.get_info_by_name(_fileId, path_name, ref object_info);

                long objectId = H5O.open(_fileId, path_name);
                if (objectId > 0)
                {
                    if (object_info.type == H5O.type_t.DATASET)
                        result = DatasetHelper.LoadDataset(_fileId, objectId, path_name);
                    if (object_info.type == H5O.type_t.GROUP)
                    {
                        // The subgroup fills in its own children before it is returned, so loading
                        // continues down the tree.
                        var subHdf5Group = new Hdf5Group(_fileId, objectId, path_name) { FileId = _fileId };
                        subHdf5Group.LoadChildObjects();
                        result = subHdf5Group;
                    }

                    // The opened object id is closed once its wrapper has been built.
                    H5O.close(objectId);
                }
            }
            return result;
        }

        /// <summary>
        /// The group is added to the list only when creation succeeded; on failure the method
        /// returns null and the list is unchanged.
        /// </summary>
        public static Hdf5Group CreateGroupAddToList(NamedItemList<Hdf5Group> _groups, long _fileId, Hdf5Path _parentPath, string _name)
        {
            Hdf5Group group = CreateGroup(_fileId, _parentPath, _name);
            if (group != null)
                _groups.Add(group);

            return group;
        }



        public static Hdf5Group CreateGroup(long _fileId, Hdf5Path _parentPath, string _name)
        {

            Hdf5Path newPath = _parentPath.Append(_name);
            long objectId = H5G.create(_fileId, newPath.FullPath);
            if (objectId > 0)
            {
                Hdf5Group group = new Hdf5Group(_fileId, objectId, newPath.FullPath);
                // The native handle is closed right away and the file is flushed, so the new group
                // is on disk when this method returns.
                H5G.close(objectId);
                FileHelper.FlushToFile(_fileId);
                return group;
            }
            return null;
        }
    }
}

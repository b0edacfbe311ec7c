/*
 * Joins a parent HDF5 path and a child name with a single slash. For example, "/g" and "/g/" both
 * give "/g/d" for child "d". A null path or the root "/" gives just the child name, with no
 * leading slash.
 */
using System;


namespace Branelor.Hdf5.FileIO
{
    public static class PathHelper
    {

        public static Hdf5Path Append(this Hdf5Path _path, string _childName)
        {
            if (_childName == null)
                throw new ArgumentNullException("_childName");

            
            if (_path == null || _path.FullPath == "/")
                return new Hdf5Path(_childName);
            else
            {
                String fullPath = _path.FullPath;
                if (fullPath.EndsWith("/"))
                    return new Hdf5Path(fullPath + _childName);
                else
                    return new Hdf5Path(fullPath + "/" + _childName);

            }
        }



    }


}

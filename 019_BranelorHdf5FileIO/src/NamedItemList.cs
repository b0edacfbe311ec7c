using System.Collections.Generic;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// The groups or datasets below one object, in the order they were loaded or created.
    /// </summary>
    public class NamedItemList<T> : List<T> where T : Hdf5Object
    {
    }
}
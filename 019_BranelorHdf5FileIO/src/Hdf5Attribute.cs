namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// One attribute as read from the file: int, long, double or string.
    /// </summary>
    public class Hdf5Attribute
    {
        public string Name { get; }
        public object Value { get; }

        public Hdf5Attribute(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}
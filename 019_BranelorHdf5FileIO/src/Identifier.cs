/*
 * Pairs a type name and GUID with an instance name and GUID, and saves them as four string
 * attributes named ID.Type, ID.TypeID, ID.Instance and ID.InstanceID. GUIDs are written as text
 * and parsed back on Read.
 */
using System;
namespace Branelor.Hdf5.FileIO
{
    [Serializable]
    public class Identifier
    {
        public string Type { get; set; }
        public Guid TypeID { get; set; }
        public string Instance { get; set; }
        public Guid InstanceID { get; set; }

        /// <summary>
        /// Starts with empty strings and Guid.Empty.
        /// </summary>
        public Identifier()
        {
            Type = "";
            TypeID = Guid.Empty;
            Instance = "";
            InstanceID = Guid.Empty;
        }

        public Identifier(string type, Guid typeID, string instance, Guid instanceID)
        {
            Type = type;
            TypeID = typeID;
            Instance = instance;
            InstanceID = instanceID;
        }

        /// <summary>
        /// Overwrites this instance in place, whereas Copy() returns a new instance.
        /// </summary>
        public void Copy(Identifier source)
        {
            Type = source.Type;
            TypeID = source.TypeID;
            Instance = source.Instance;
            InstanceID = source.InstanceID;
        }
        public Identifier Copy()
        {
            var id = new Identifier()
            {
                Type = this.Type,
                TypeID = this.TypeID,
                Instance = this.Instance,
                InstanceID = this.InstanceID
            };
            return id;
        }

        public void Write<T>(T obj)
            where T : IHasAttributes
        {
            obj.Attributes.Add("ID.Type", Type);
            // Guid.ToString uses the default D format, which Guid.Parse in Read accepts.
            obj.Attributes.Add("ID.TypeID", TypeID.ToString());
            obj.Attributes.Add("ID.Instance", Instance);
            obj.Attributes.Add("ID.InstanceID", InstanceID.ToString());
        }

        public void Read<T>(T obj)
            where T : IHasAttributes
        {
            // All four attributes must exist, otherwise nothing is changed and an exception is
            // thrown. A malformed GUID string makes Guid.Parse throw after Type has already been
            // assigned.
            if (obj.Attributes.Exists("ID.Type")
            && obj.Attributes.Exists("ID.TypeID")
            && obj.Attributes.Exists("ID.Instance")
            && obj.Attributes.Exists("ID.InstanceID"))
            {
                Type = (string)obj.Attributes["ID.Type"].Value;
                TypeID = Guid.Parse((string)obj.Attributes["ID.TypeID"].Value);
                Instance = (string)obj.Attributes["ID.Instance"].Value;
                InstanceID = Guid.Parse((string)obj.Attributes["ID.InstanceID"].Value);
            }
            else
                throw new Hdf5MissingIdentifierException("Missing identifier attributes");
        }
    }
}

// Stand-in for Syncfusion.Shared.Base (commercial, not served): AppStateSerializer, named values kept in an XML file (path + ".xml").
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Syncfusion.Runtime.Serialization
{
    public class AppStateSerializer
    {
        private readonly string fileName;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public AppStateSerializer(SerializeMode mode, object persistPath)
        {
            fileName = persistPath + ".xml";
            if (File.Exists(fileName))
            {
                foreach (var e in XDocument.Load(fileName).Root.Elements("Value"))
                    values[(string)e.Attribute("Key")] = e.Value;
            }
        }

        public void SerializeObject(string key, object value)
        {
            // This stub keeps only the value's ToString text, so DeserializeObject returns a
            // string, whereas Syncfusion's serializer stores the object and gives it back.
            values[key] = value?.ToString();
        }

        public object DeserializeObject(string key)
        {
            return values.TryGetValue(key, out var value) ? value : null;
        }

        public void PersistNow()
        {
            var root = new XElement("AppState");
            foreach (var pair in values)
                root.Add(new XElement("Value", new XAttribute("Key", pair.Key), pair.Value ?? string.Empty));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            new XDocument(root).Save(fileName);
        }
    }
}

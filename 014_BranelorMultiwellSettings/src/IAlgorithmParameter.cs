/*
 * One named setting that can be written as a string, read from XML, compared, and set or fetched
 * untyped.
 */
using System.Xml;

namespace Branelor.Multiwell.Settings
{
	public interface IAlgorithmParameter
    {
        string FieldName { get; }

        string Write();

        void Read(XmlReader r);

        bool Equals(IAlgorithmParameter other);

        void Set(object o);

        object Get();

        object Parse(object o);
	}
}

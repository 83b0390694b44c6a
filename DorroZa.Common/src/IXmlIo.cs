/*
 * Loads LINQ to XML documents from a file path and saves them to one.
 */
using System.Xml.Linq;

namespace DorroZa.Common
{
	public interface IXmlIo
	{
		XDocument Load(string path);
		void Save(string path, XDocument document);
	}
}

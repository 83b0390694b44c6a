/*
 * Thin wrapper that loads and saves whole XDocuments by file path, passing each call straight to
 * System.Xml.Linq.
 */
using System.Xml.Linq;

namespace DorroZa.Common
{
    public class XmlIo : IXmlIo
    {
        public XDocument Load(string path)
        {
            return XDocument.Load(path);
        }

        public void Save(string path, XDocument document)
        {
            document.Save(path);
        }
    }
}

/*
 * Adapts the framework XmlSerializer to the IXmlSerializer abstraction. The service builds one for
 * a root type plus extra known types, and the wrapper forwards reads and writes to it.
 */
using System;

namespace DorroZa.Common
{
    public class XmlSerializationService : IXmlSerializationService
    {
        public IXmlSerializer CreateSerializer(Type type, Type[] extraTypes)
        {
            return new XmlSerializer(new System.Xml.Serialization.XmlSerializer(type, extraTypes));
        }
    }

    public class XmlSerializer : IXmlSerializer
    {
        private readonly System.Xml.Serialization.XmlSerializer m_impl;

        public XmlSerializer(System.Xml.Serialization.XmlSerializer impl)
        {
            if (impl == null) throw new ArgumentNullException("impl");
            m_impl = impl;
        }

        public T Deserialize<T>(System.IO.TextReader reader)
        {
            // The cast throws InvalidCastException when the deserialized object is not a T.
            return (T)m_impl.Deserialize(reader);
        }

        public void Serialize<T>(System.IO.TextWriter writer, T @object)
        {
            m_impl.Serialize(writer, @object);
        }
    }
}

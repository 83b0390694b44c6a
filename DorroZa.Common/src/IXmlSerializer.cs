/*
 * Deserializes a generic type from a TextReader and serializes one to a TextWriter.
 */
using System.IO;

namespace DorroZa.Common
{
	public interface IXmlSerializer
	{
		T Deserialize<T>(TextReader reader);
		void Serialize<T>(TextWriter writer, T @object);
	}
}

/*
 * Computes a hash of a byte array and returns it as bytes.
 */
namespace DorroZa.Common
{
	public interface IHashFunction
	{
		byte[] CalculateHash(byte[] data);
	}
}

/*
 * Computes a 16-byte MD5 digest of a byte array, creating and disposing a new hasher on each call.
 */
using System.Security.Cryptography;

namespace DorroZa.Common
{
    /// <inheritdoc />
    public class HashFunction: IHashFunction
    {
        /// <inheritdoc />
        public byte[] CalculateHash(byte[] data)
        {
            using (var hasher = new MD5Cng())
            {
                return hasher.ComputeHash(data);
            }
        }
    }
}

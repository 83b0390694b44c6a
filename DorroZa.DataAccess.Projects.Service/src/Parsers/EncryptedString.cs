/*
 * Holds Base64 ciphertext for XML serialization as a CipherText attribute.
 */
using System;
using System.Xml.Serialization;

namespace DorroZa.DataAccess.Projects.Service.Parsers
{
    [Serializable]
    public class EncryptedString
    {
        [XmlAttribute("CipherText")]
        public string CipherText { get; set; }

    }
}

/*
 * Represents router authentication as a base type with three choices: none, plain text with a
 * secret, or MD5 with a byte key id and a key.
 */
namespace DorroZa.Simulator.Models
{
    public abstract class RouterAuthentication
    {
    }

    public class NoRouterAthentication : RouterAuthentication
    {
    }

    public class PlainTextRouterAuthentication : RouterAuthentication
    {
        public string Secret { get; set; }
    }

    public class Md5RouterAuthentication : RouterAuthentication
    {
        public byte KeyId { get; set; }
        public string Key { get; set; }
    }
}

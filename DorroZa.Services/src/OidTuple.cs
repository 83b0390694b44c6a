namespace DorroZa.Services
{
    /// <summary>
    /// Pairs string representation of an Object Identifier (OID) with a value.
    /// </summary>
    public class OidTuple
    {
        public string Oid { get; set; }

        public object Value { get; set; }
    }
}

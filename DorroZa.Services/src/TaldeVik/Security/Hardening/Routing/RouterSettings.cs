using System.Collections.Generic;

namespace DorroZa.Services.TaldeVik.Security.Hardening.Routing
{
    /// <summary>
    /// Whether OSPF and RIP run and the authentication of each VLAN interface for them.
    /// </summary>
    public class RouterSettings
    {
        public OspfSettings OspfSettings { get; set; }
        public RipSettings RipSettings { get; set; }
    }

    public class OspfSettings
    {
        public bool IsEnabled { get; set; }
        public IDictionary<string, RouterAuthentication> AuthSettingsPerInterface { get; set; }
    }

    public class RipSettings
    {
        public bool IsEnabled { get; set; }
        public IDictionary<string, RouterAuthentication> AuthSettingsPerInterface { get; set; }
    }

    /// <summary>
    /// The kind of authentication is told apart by subclass: MD5, plain text or none.
    /// </summary>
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

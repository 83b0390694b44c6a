namespace DorroZa.Tests.Cli
{
    /// <summary>
    /// Device output for GetPortDetails on a 4.x device with ports Eth 1 to 3: Eth 1 up with RSTP
    /// and link alarm, Eth 2 down, Eth 3 disabled; the FRNT ring runs over Eth 1 and 2.
    /// </summary>
    public static class PortDetailsScript
    {
        public static ScriptedCliSession ExpectPortDetails(this ScriptedCliSession session)
        {
            return session
                .Expect("show port detail", "/",
                    "Eth 1",
                    "  MAC       : 00:07:7c:00:00:01",
                    "  Link      : up",
                    "  Alarm     : alarm",
                    "Eth 2",
                    "  MAC       : 00:07:7c:00:00:02",
                    "  Link      : down",
                    "  Alarm     : off",
                    "Eth 3",
                    "  MAC       : 00:07:7c:00:00:03",
                    "  Link      : disabled")
                .Expect("show aggregates", "/")
                .Expect("config spanning-tree", "/config/spanning-tree")
                .Expect("show stp-port all", "/config/spanning-tree",
                    "Port      Enabled  Admin edge",
                    "Eth 1     yes      no",
                    "Eth 2     no       yes")
                .ExpectSilent("abort => /config", "abort => /")
                .Expect("config frnt", "/config/frnt-1")
                .Expect("show", "/config/frnt-1", "Mode       : Member", "Ring ports : Eth 1-2")
                .ExpectSilent("abort => /config", "abort => /", "config => /config")
                .Expect("show dual-homing", "/config")
                .ExpectSilent("abort => /");
        }
    }
}

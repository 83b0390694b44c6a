namespace VendorBranding
{
    /// <summary>
    /// Disabled is -1 so that 0 to 7 match the priority levels directly.
    /// </summary>
    public enum VlanPriority {
        Disabled = -1,
        Lowest0 = 0,
        Prio1 = 1,
        Prio2 = 2,
        Prio3 = 3,
        Prio4 = 4,
        Prio5 = 5,
        Prio6 = 6,
        Highest7 = 7,

        // The same values under the names the vendor defaults and the VLAN view use.
        Default = Disabled,
        Pri0Low = Lowest0,
        Pri1 = Prio1,
        Pri2 = Prio2,
        Pri3 = Prio3,
        Pri4 = Prio4,
        Pri5 = Prio5,
        Pri6 = Prio6,
        Pri7High = Highest7,
        BestEffort = 0,
        Background = 1,
        Spare = 2,
        ExcellentEffort = 3,
        ControlledLoad = 4,
        Video = 5,
        Voice = 6,
        NetworkControl = 7
    }
}

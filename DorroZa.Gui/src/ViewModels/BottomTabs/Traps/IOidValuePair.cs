/*
 * Holds one OID and its value as two settable strings.
 */
namespace DorroZa.Gui.ViewModels.BottomTabs.Traps
{
    public interface IOidValuePair
    {
        string Oid { get; set; }

        string Value { get; set; }
    }
}

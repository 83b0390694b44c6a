/*
 * Declares the management hardening view model: commands to scan, clear, fill and apply, and a
 * list of responses with a selected subset. Its fill group offers per-protocol options for Telnet,
 * IP config, HTTP and SNMPv2 write, plus a password option.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    public interface IViewModel
    {
        bool IsIdle { get; }
        bool IsScanning { get; }
        bool IsApplying { get; }
        bool HasResults { get; }

        ObservableCollection<ResponseBase> SelectedEntries { get; }

        ICommand Scan { get; }
        ICommand Clear { get; }
        ICommand Apply { get; }
        ICommand RemoveResponseEntries { get; }
        ICommand Fill { get; }

        // FILLING GROUP.

        bool ShouldShowAutofill { get; }

        /// <summary>
        /// Each ShouldShow flag pairs with one fill option group below, so the view can hide groups
        /// that do not apply.
        /// </summary>
        bool ShouldShowHttpFillOptions { get; }
        bool ShouldShowSnmpv2WriteFillOptions { get; }
        bool ShouldShowTelnetFillOptions { get; }

        bool ShouldShowIpConfigFillOptions { get; }
        bool ShouldShowPasswordFillOptions { get; }

        IEnumerable<PasswordFillOption> AvailablePasswordFillOptions { get; }

        PasswordFillOption PasswordFillOption { get; set; }
        /// <summary>
        /// WillFillPassword has no setter, so the implementation derives it.
        /// </summary>
        bool WillFillPassword { get; }
        string FillPassword { get; set; }

        IEnumerable<ProtocolFillOption> AvailableTelnetFillOptions { get; }
        ProtocolFillOption TelnetFillOption { get; set; }

        IEnumerable<ProtocolFillOption> AvailableIpConfigFillOptions { get; }
        ProtocolFillOption IpConfigFillOption { get; set; }

        IEnumerable<ProtocolFillOption> AvailableHttpFillOptions { get; }
        ProtocolFillOption HttpFillOption { get; set; }

        IEnumerable<ProtocolFillOption> AvailableSnmpv2WriteFillOptions { get; }
        ProtocolFillOption Snmpv2WriteFillOption { get; set; }

        // Response-related.

        ObservableCollection<ResponseBase> Responses { get; set; }

        /// <summary>
        /// A method pair for removing entries, separate from the RemoveResponseEntries command
        /// above.
        /// </summary>
        void DoRemoveResponseEntry();
        bool CanRemoveResponseEntry();
    }
}

/*
 * Holds the result rows and the bulk fill settings for the hardening view. Replacing Responses
 * re-notifies every property and command derived from the rows. Each fill option picks keep or
 * disable for one protocol, or whether to change default passwords. DoFill writes these choices
 * onto every vulnerable-device row, replacing any edits made to individual rows.
 */
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security;
using GalaSoft.MvvmLight.CommandWpf;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    public partial class ViewModel
    {
        private ObservableCollection<ResponseBase> m_responses;

        public ObservableCollection<ResponseBase> Responses
        {
            get { return m_responses; }
            set
            {
                // For a collection, Equals is reference equality, so setting the same instance
                // does nothing. Changes made inside the collection never reach this setter.
                if (Equals(m_responses, value)) return;

                m_responses = value;

                RaisePropertyChanged(nameof(HasResults));

                RaisePropertyChanged(nameof(ShouldShowHttpFillOptions));
                RaisePropertyChanged(nameof(ShouldShowAutofill));
                RaisePropertyChanged(nameof(ShouldShowSnmpv2WriteFillOptions));
                RaisePropertyChanged(nameof(ShouldShowTelnetFillOptions));
                RaisePropertyChanged(nameof(ShouldShowIpConfigFillOptions));
                RaisePropertyChanged(nameof(ShouldShowPasswordFillOptions));

                // Clear, Apply and Fill build a new command on each read, so raising their names
                // makes the view fetch commands with updated CanExecute.
                RaisePropertyChanged(nameof(Clear));
                RaisePropertyChanged(nameof(Apply));
                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged(nameof(Responses));
            }
        }

        // Fill
        private void DoFill()
        {
            // Only vulnerable-device rows are touched. Error and "no vulnerabilities" rows have
            // nothing to fill.
            foreach (var d in Responses.OfType<DeviceWithVulnerability>())
            {
                ApplyFillPassword(d);
                ApplyFillProtocols(d);
            }
        }

        private void ApplyFillPassword(DeviceWithVulnerability deviceWithVulnerability)
        {
            // Only rows flagged as using a default password are changed.
            if (deviceWithVulnerability.UsesDefaultPassword)
            {
                // Reset follows the option on every such row. The new password is only written
                // when the option is DoChange, so choosing not to change turns Reset off but keeps
                // any password already typed into the row.
                deviceWithVulnerability.VulnerablePassword.Reset = m_passwordFillOption.Value == PasswordFillOption.Code.DoChange;
                if (m_passwordFillOption.Value == PasswordFillOption.Code.DoChange)
                    deviceWithVulnerability.VulnerablePassword.NewPassword = FillPassword;
            }
        }

        private void ApplyFillProtocols(DeviceWithVulnerability deviceWithVulnerability)
        {
            // Each of the four protocols has its own option, applied independently.
            ApplyFillProtocol(deviceWithVulnerability, InsecureProtocol.Telnet, TelnetFillOption.Value);
            ApplyFillProtocol(deviceWithVulnerability, InsecureProtocol.IpConfig, IpConfigFillOption.Value);
            ApplyFillProtocol(deviceWithVulnerability, InsecureProtocol.Http, HttpFillOption.Value);
            ApplyFillProtocol(deviceWithVulnerability, InsecureProtocol.Snmp, Snmpv2WriteFillOption.Value);
        }

        private void ApplyFillProtocol(DeviceWithVulnerability deviceWithVulnerability, InsecureProtocol protocol, ProtocolFillOption.Code fillOption)
        {
            // A protocol is only changed if the scan listed it for this row, so a Disable option
            // never adds a protocol entry. Single assumes there is at most one entry per protocol.
            if (deviceWithVulnerability.VulnerableProtocols.Any(p => p.Protocol == protocol))
            {
                // Disable is true only for Code.Disable. Any other option value clears it.
                deviceWithVulnerability.VulnerableProtocols.Single(p => p.Protocol == protocol).Disable = fillOption == ProtocolFillOption.Code.Disable;
            }
        }

        // AvailablePasswordFillOptions
        public IEnumerable<PasswordFillOption> AvailablePasswordFillOptions => PasswordFillOption.Values;

        // PasswordFillOption
        private PasswordFillOption m_passwordFillOption;

        public PasswordFillOption PasswordFillOption
        {
            set
            {
                if (Equals(m_passwordFillOption, value)) return;

                m_passwordFillOption = value;

                // Also raises WillFillPassword and FillPassword, because whether the fill password
                // is used depends on this option.
                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged(nameof(WillFillPassword));
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(FillPassword));
            }
            get => m_passwordFillOption;
        }

        // WillFillPassword
        public bool WillFillPassword => PasswordFillOption.Value == PasswordFillOption.Code.DoChange;

        // FillPassword
        private string m_fillPassword;

        public string FillPassword
        {
            set
            {
                // Compares strings with ordinal equality. An actual change also re-notifies
                // FillPasswordStrength, which re-runs the password evaluator on each read.
                if (string.Equals(m_fillPassword, value)) return;

                m_fillPassword = value;

                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged(nameof(FillPasswordStrength));
                RaisePropertyChanged();
            }
            get => m_fillPassword;
        }

        // FillPasswordStrength
        public PasswordStrength FillPasswordStrength => m_passwordEvaluator.Examine(FillPassword);

        // AvailableTelnetFillOptions
        public IEnumerable<ProtocolFillOption> AvailableTelnetFillOptions => ProtocolFillOption.Values;

        // TelnetFillOption
        private ProtocolFillOption m_telnetFillOption;

        /// <summary>
        /// This setter and the three below share one pattern: ignore an equal value, store it, then
        /// notify Fill and the property itself.
        /// </summary>
        public ProtocolFillOption TelnetFillOption
        {
            set
            {
                if (Equals(m_telnetFillOption, value)) return;

                m_telnetFillOption = value;

                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged();
            }
            get => m_telnetFillOption;
        }

        // AvailableIpConfigFillOptions
        public IEnumerable<ProtocolFillOption> AvailableIpConfigFillOptions => ProtocolFillOption.Values;

        // IpConfigFillOption
        private ProtocolFillOption m_ipConfigFillOption;

        /// <summary>
        /// Controls whether DoFill disables IpConfig on rows that list it.
        /// </summary>
        public ProtocolFillOption IpConfigFillOption
        {
            set
            {
                if (Equals(m_ipConfigFillOption, value)) return;

                m_ipConfigFillOption = value;

                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged();
            }
            get => m_ipConfigFillOption;
        }

        // AvailableHttpFillOptions
        public IEnumerable<ProtocolFillOption> AvailableHttpFillOptions => ProtocolFillOption.Values;

        // HttpFillOption
        private ProtocolFillOption m_httpFillOption;

        /// <summary>
        /// Controls whether DoFill disables HTTP on rows that list it.
        /// </summary>
        public ProtocolFillOption HttpFillOption
        {
            set
            {
                if (Equals(m_httpFillOption, value)) return;

                m_httpFillOption = value;

                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged();
            }
            get => m_httpFillOption;
        }

        // AvailableSnmpv2WriteFillOptions
        public IEnumerable<ProtocolFillOption> AvailableSnmpv2WriteFillOptions => ProtocolFillOption.Values;

        // Snmpv2WriteFillOption
        private ProtocolFillOption m_snmpv2WriteFillOption;

        /// <summary>
        /// Applied to the Snmp entries, which OnScanFinished creates from a default SNMP community
        /// finding.
        /// </summary>
        public ProtocolFillOption Snmpv2WriteFillOption
        {
            set
            {
                if (Equals(m_snmpv2WriteFillOption, value)) return;

                m_snmpv2WriteFillOption = value;

                RaisePropertyChanged(nameof(Fill));
                RaisePropertyChanged();
            }
            get => m_snmpv2WriteFillOption;
        }
    }
}

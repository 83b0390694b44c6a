/*
 * Describes one protocol that can be turned off, pairing an InsecureProtocol value with a display
 * name and a Disable flag that starts out true.
 */
using DorroZa.Services.TaldeVik.Security;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management {

  public class VulnerableProtocol: WeViewModelBase {

    private bool m_disable;
    private InsecureProtocol m_protocol;

    public VulnerableProtocol() {
      // The assignment goes through the setter, and the field starts false, so this raises a
      // change for Disable during construction.
      Disable = true;
    }
    
    public string ProtocolName {
      get {
        switch (Protocol) {
          case InsecureProtocol.Http:      return "HTTP";
          case InsecureProtocol.IpConfig:  return "IPConfig";
          case InsecureProtocol.Telnet:    return "Telnet";
          // Any value other than the three cases above gets this name, including an enum member
          // added later.
          default:                         return "SNMPv2 Write Community";
        }
      }
    }

    public bool Disable {
      get => m_disable;
      set {
        if (m_disable == value) return;

        m_disable = value;
        RaisePropertyChanged(nameof(Disable));
      }
    }

    public InsecureProtocol Protocol {
      get => m_protocol;
      set {
        if (m_protocol == value) return;

        m_protocol = value;
        // ProtocolName is computed from Protocol, so its change is raised together with the change
        // for Protocol.
        RaisePropertyChanged(nameof(ProtocolName));
        RaisePropertyChanged(nameof(Protocol));
      }
    }

  }

}

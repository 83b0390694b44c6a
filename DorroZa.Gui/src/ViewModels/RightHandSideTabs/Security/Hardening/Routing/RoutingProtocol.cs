/*
 * Holds the authentication settings of one routing protocol: the protocol, the authentication
 * kind, a key and a key id, plus display text that comes from the authentication kind.
 */
using System;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Routing {

  public class RoutingProtocol : WeViewModelBase {

    private string m_key;
    private byte m_keyId;
    private ProtocolAuthentication m_protocolAuthentication;
    private ProtocolName m_protocol;

    public ProtocolName Protocol {
      get => m_protocol;
      set {
        if (m_protocol == value) return;

        m_protocol = value;
        RaisePropertyChanged(nameof(Protocol));
      }
    }

    public RoutingProtocol() {
      // Key ids start at 1 instead of the byte default of 0.
      m_keyId = 1;
    }

    public ProtocolAuthentication ProtocolAuthentication {
      get {
        return m_protocolAuthentication;
      }
      set {
        if (m_protocolAuthentication == value) return;

        m_protocolAuthentication = value;
        RaisePropertyChanged(nameof(AuthenticationDescription));
        RaisePropertyChanged(nameof(ProtocolAuthentication));
        // After the named changes, a change for all properties is raised, so every binding
        // re-reads the values, not only AuthenticationDescription.
        RaiseAllPropertiesChanged();
      }
    }

    public byte KeyId {
      get {
        return m_keyId;
      }
      set {
        if (m_keyId == value) return;

        m_keyId = value;
        RaisePropertyChanged(nameof(KeyId));
        // KeyId and Key also raise a change for all properties, while Protocol raises only its own
        // change.
        RaiseAllPropertiesChanged();
      }
    }

    public string Key {
      get {
        return m_key;
      }
      set {
        if (string.Equals(m_key, value, StringComparison.Ordinal)) return;

        m_key = value;
        RaisePropertyChanged(nameof(Key));
        RaiseAllPropertiesChanged();
      }
    }

    public string AuthenticationDescription {
      get {
        switch (ProtocolAuthentication) {
          case ProtocolAuthentication.Md5: return "MD5";
          case ProtocolAuthentication.PlainText: return "Plain text";
          // Any value other than Md5 and PlainText, including one the enum does not define, reads
          // as no authentication.
          default: return "No authentication";
        }
      }
    }

  }

}

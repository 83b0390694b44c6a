/*
 * Tracks one device with the VLAN entries found on it and the error texts from scanning and
 * applying. UsesAnyVlanProtocol is true when the collection has items. NoVulnerabilitesFound is
 * true only when the collection is empty and both error texts are null or empty. The collection
 * setter and the two error setters raise changes for the derived flags and for all properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Routing {

  public class DeviceWithVlans : WeViewModelBase {

    private ObservableCollection<Vlan> m_vlanProtocols;

    private string m_applyErrorResponse;
    private string m_scanErrorResponse;

    private IVendorDeviceNode m_device;

    public DeviceWithVlans() {
      // The collection starts empty so that both derived flags can call Any on it; assigning null
      // through VlanProtocols would make them throw on the next read.
      m_vlanProtocols = new ObservableCollection<Vlan>();
    }

    public IVendorDeviceNode Device {
      get => m_device;
      set {
        if (Equals(m_device, value)) return;

        m_device = value;
        RaisePropertyChanged(nameof(Device));
      }
    }

    public ObservableCollection<Vlan> VlanProtocols {
      set {
        // ObservableCollection does not override Equals, so this is a reference check, and a
        // different collection with the same items is still stored.
        if (Equals(VlanProtocols, value)) return;
        
        m_vlanProtocols = value;

        RaiseAllPropertiesChanged();
        RaisePropertyChanged(nameof(UsesAnyVlanProtocol));
        RaisePropertyChanged(nameof(NoVulnerabilitesFound));
        RaisePropertyChanged(nameof(VlanProtocols));
      }
      get {
        return m_vlanProtocols;
      }
    }

    public bool UsesAnyVlanProtocol => VlanProtocols.Any();

    /// <summary>
    /// For example, an empty collection with ScanErrorResponse set to any non-empty text gives
    /// false, just as one stored VLAN does.
    /// </summary>
    public bool NoVulnerabilitesFound => !VlanProtocols.Any() &&
      string.IsNullOrEmpty(m_applyErrorResponse) &&
      string.IsNullOrEmpty(m_scanErrorResponse);

    public string ApplyErrorResponse {
      get {
        return m_applyErrorResponse;
      }
      set {
        if (string.Equals(m_applyErrorResponse, value, StringComparison.Ordinal)) return;
        m_applyErrorResponse = value;
        RaisePropertyChanged(nameof(NoVulnerabilitesFound));
        RaisePropertyChanged(nameof(ApplyErrorResponse));
        RaiseAllPropertiesChanged();
      }
    }

     public string ScanErrorResponse {
      get {
        return m_scanErrorResponse;
      }
      set {
        if (string.Equals(m_scanErrorResponse, value, StringComparison.Ordinal)) return;
        m_scanErrorResponse = value;
        RaisePropertyChanged(nameof(NoVulnerabilitesFound));
        RaisePropertyChanged(nameof(ScanErrorResponse));
        RaiseAllPropertiesChanged();
      }
    }

  }

}

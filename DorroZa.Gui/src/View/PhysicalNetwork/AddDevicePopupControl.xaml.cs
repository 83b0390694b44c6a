/*
 * Collects the details of a device added by hand and reports the outcome through one of two
 * callbacks. On Add, it closes itself and picks an OEM, vendor or unknown device factory by
 * looking up the selected model or family in the vendor's device descriptions. It then fills the
 * new node from the view model and passes it to the add callback. Cancel, or closing by any other
 * path, ends in the cancel callback, and m_actionPerformed stops a close after Add or Cancel from
 * firing it again.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using Microsoft.Practices.ServiceLocation;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.Gui.ViewModels;
using DorroZa.Gui.ViewModels.PhysicalNetwork.AddDevice;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.View.PhysicalNetwork
{
  public partial class AddDevicePopupControl
  {
    private readonly Action<INetworkNode> m_onAdd;
    private readonly Action m_onCancel;
    /// <summary>
    /// Both button handlers set this before Close, so OnClosed can tell a button close from any
    /// other close.
    /// </summary>
    private bool m_actionPerformed;
    private readonly PopupControlViewModel m_viewModel;

    public AddDevicePopupControl(Action<INetworkNode> onAdd, Action onCancel)
    {
      if (onAdd == null) throw new ArgumentNullException(nameof(onAdd));
      if (onCancel == null) throw new ArgumentNullException(nameof(onCancel));
      
      InitializeComponent();
      DataContext = m_viewModel = new PopupControlViewModel(ServiceLocator.Current.GetInstance<IVendor>(), ServiceLocator.Current.GetInstance<IDevicePainter>());
      m_onAdd = onAdd;
      m_onCancel = onCancel;

      var resources = ServiceLocator.Current.GetInstance<ResourcesViewModel>();
      Icon = resources.ApplicationWindowIcon;
    }

    public Point DeviceLocation { get; set; }

    private void OnAdd(object sender, RoutedEventArgs e)
    {
      m_actionPerformed = true;
      Close();

      IDeviceNode device;
      if (IsOem)
      {
        device = ServiceLocator.Current.GetInstance<IOemDeviceNodeFactory>().Create(ServiceLocator.Current.GetInstance<IGlobalState>().CurrentlyOpenProject.PhysicalNetwork, Enumerable.Empty<IOemPort>());
      }
      else if (IsVendor)
      {
        device = ServiceLocator.Current.GetInstance<IVendorDeviceNodeFactory>().Create(ServiceLocator.Current.GetInstance<IGlobalState>().CurrentlyOpenProject.PhysicalNetwork, Enumerable.Empty<IVendorPort>());
      }
      else
      {
        device = ServiceLocator.Current.GetInstance<IUnknownDeviceNodeFactory>().Create(ServiceLocator.Current.GetInstance<IGlobalState>().CurrentlyOpenProject.PhysicalNetwork, Enumerable.Empty<IUnknownPort>());
      }

      device.IPAddress = m_viewModel.IPAddress;
      // An all-ones mask, so the device's subnet is just its own address.
      device.Netmask = IPAddress.Parse("255.255.255.255");
      device.Family = m_viewModel.SelectedModel.Family;
      device.Model = m_viewModel.SelectedModel.Model;
      device.Hostname = m_viewModel.Hostname;
      device.Location = m_viewModel.Location;
      device.Position = new Point(DeviceLocation.X, DeviceLocation.Y);
      device.IsManuallyAdded = true;

      m_onAdd(device);
    }

    /// <summary>
    /// Looks for a description whose model names contain the selected model, ignoring case. It
    /// falls back to matching the family only when the model is null or unmatched, and is false
    /// when neither matches.
    /// </summary>
    private bool IsOem
    {
      get
      {
        var vendor = ServiceLocator.Current.GetInstance<IVendor>();
        if (m_viewModel.SelectedModel.Model != null)
        {
          var deviceDescription = vendor.Devices.DeviceDescriptions.FirstOrDefault(dd => dd.ModelNames.Any(m => string.Equals(m, m_viewModel.SelectedModel.Model, StringComparison.OrdinalIgnoreCase)));
          if (deviceDescription != null)
            return deviceDescription.IsOem;
        }
        if (m_viewModel.SelectedModel.Family != null)
        {
          var deviceDescription = vendor.Devices.DeviceDescriptions.FirstOrDefault(dd => string.Equals(dd.Family, m_viewModel.SelectedModel.Family, StringComparison.OrdinalIgnoreCase));
          if (deviceDescription != null)
            return deviceDescription.IsOem;
        }
        return false;
      }
    }

    /// <summary>
    /// Mirrors IsOem with the same lookups but negated, so both are false only when no description
    /// matches, and then OnAdd uses the unknown device factory. Example: a model matching a
    /// description with IsOem false gives IsOem false and IsVendor true.
    /// </summary>
    private bool IsVendor
    {
      get
      {
        var vendor = ServiceLocator.Current.GetInstance<IVendor>();
        if (m_viewModel.SelectedModel.Model != null)
        {
          var deviceDescription = vendor.Devices.DeviceDescriptions.FirstOrDefault(dd => dd.ModelNames.Any(m => string.Equals(m, m_viewModel.SelectedModel.Model, StringComparison.OrdinalIgnoreCase)));
          if (deviceDescription != null)
            return !deviceDescription.IsOem;
        }
        if (m_viewModel.SelectedModel.Family != null)
        {
          var deviceDescription = vendor.Devices.DeviceDescriptions.FirstOrDefault(dd => string.Equals(dd.Family, m_viewModel.SelectedModel.Family, StringComparison.OrdinalIgnoreCase));
          if (deviceDescription != null)
            return !deviceDescription.IsOem;
        }
        return false;
      }
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
      m_actionPerformed = true;
      Close();
      // The flag is already set, so OnClosed skips its call and the cancel callback runs once.
      m_onCancel();
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);
      
      if (!m_actionPerformed)
      {
        m_onCancel();
      }
    }
  }
}

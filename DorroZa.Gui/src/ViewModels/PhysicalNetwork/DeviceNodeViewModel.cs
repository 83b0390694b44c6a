/*
 * Base view model for device nodes in the graph. It subscribes to the device model's change events
 * and turns each one into property-change notifications. It listens for saved project settings to
 * refresh ShowHostnameAndLocation. It reacts to the NewlyDetected tag by updating a property and
 * the node icon. Dispose detaches the model handlers before the base class cleans up.
 */
using System;
using System.Net;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Gui.Messages;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public abstract class DeviceNodeViewModel : NetworkNodeViewModel, IDeviceNodeViewModel
  {
    private readonly IDeviceNode m_model;
    private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

    protected DeviceNodeViewModel(IViewModel viewModel, IDeviceNode node, IMessenger messenger,
      IFilteringModeService filterModeService, ICommandRunnerService commandRunnerService,
      IUIThreadSynchronizer uiThreadSynchronizer) : base(viewModel, node, filterModeService, commandRunnerService)
    {
      if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");

      m_model = node;
      m_uiThreadSynchronizer = uiThreadSynchronizer;

      m_model.IpConflictChanged += ModelOnIpConflictChanged;
      m_model.HostnameChanged += ModelOnHostnameChanged;
      m_model.IPAddressChanged += ModelOnIPAddressChanged;
      m_model.LocationChanged += ModelOnLocationChanged;
      m_model.ChassisIdChanged += ModelOnLldpChassisIdChanged;

      // ShowHostnameAndLocation reads project settings directly and has no model event, so the
      // saved-settings message is what refreshes it.
      messenger.Register<ProjectSettingsSavedMsg>(this, OnProjectSettingsSaved);
    }

    private void ModelOnHostnameChanged()
    {
      RaisePropertyChanged(() => Hostname);
    }

    public string Hostname => m_model.Hostname;

    private void ModelOnIPAddressChanged(IDeviceNode node, IPAddress oldIP, IPAddress newIP)
    {
      RaisePropertyChanged(() => IPAddress);
      // IconText is also the IP string, so both must be raised when the address changes.
      RaisePropertyChanged(() => IconText);
    }

    /// <summary>
    /// Null when the device has no address.
    /// </summary>
    public string IPAddress => m_model.IPAddress?.ToString();

    private void ModelOnLldpChassisIdChanged()
    {
      RaisePropertyChanged(() => LldpChassisIdAsMAC);
    }

    public string LldpChassisIdAsMAC
    {
      get
      {
        // Empty string when no chassis id is known or the id is not of MAC type; otherwise the raw
        // id value.
        return m_model.ChassisId == null || m_model.ChassisId.Type != LldpChassisIdType.MacAddress ? "" : m_model.ChassisId.Value;
      }
    }

    private void ModelOnLocationChanged()
    {
      RaisePropertyChanged(() => Location);
    }

    public string Location => m_model.Location;

    private void ModelOnIpConflictChanged()
    {
      RaisePropertyChanged(() => IPConflict);
    }

    public bool IPConflict => m_model.IpConflict;

    public bool ShowHostnameAndLocation => m_model.Network.Project.Settings.ShowHostnameAndLocation;

    /// <summary>
    /// Reads the tag holder attached to the model on every access; nothing is cached.
    /// </summary>
    public bool IsNewlyDetected
      => m_model.GetAttachedObject<ApplicationServices.Tagging.ITagHolder>().HasTag(ApplicationServices.Tagging.CommonTags.NewlyDetected);

    public override string IconText => m_model.IPAddress?.ToString();

    protected override void OnTagChanged(ApplicationServices.Tagging.ITagHolder tagHolder, ApplicationServices.Tagging.ITag tag, bool added)
    {
      base.OnTagChanged(tagHolder, tag, added);

      // Other tags are handled only by the base. For NewlyDetected, the property and the icon are
      // updated through the UI thread synchronizer, and the icon follows the tag state at that
      // moment.
      if (tag == ApplicationServices.Tagging.CommonTags.NewlyDetected)
      {
        m_uiThreadSynchronizer.CallAsync(() =>
        {
          RaisePropertyChanged(() => IsNewlyDetected);
          ModifyIcon(NodeIconType.NewlyDetected, IsNewlyDetected);
        }, false);
      }
    }

    private void OnProjectSettingsSaved(ProjectSettingsSavedMsg obj)
    {
      RaisePropertyChanged(() => ShowHostnameAndLocation);
    }

    public override void Dispose()
    {
      // Detaches the same handlers attached in the constructor, so the model no longer calls into
      // this view model.
      m_model.IpConflictChanged -= ModelOnIpConflictChanged;
      m_model.HostnameChanged -= ModelOnHostnameChanged;
      m_model.IPAddressChanged -= ModelOnIPAddressChanged;
      m_model.LocationChanged -= ModelOnLocationChanged;
      m_model.ChassisIdChanged -= ModelOnLldpChassisIdChanged;

      base.Dispose();
    }
  }
}

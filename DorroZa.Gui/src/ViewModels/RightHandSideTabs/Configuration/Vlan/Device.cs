/*
 * Holds the VLAN setup of one device for the GUI. It is created around a device node in a loading
 * state, and AttachConfiguration later fills it by wrapping each service VLAN configuration in a
 * Configuration view model and clearing the loading flag. The user edits those view models, and
 * GetServiceConfigurationObjects turns them back into service objects, sorting each VLAN's ports
 * by mode. An optional VID filter narrows the visible list and changes what CanAddVlan reports.
 * Hostname, location, address and model are read from the node, and any change to the VLAN
 * collection raises notifications for all properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan
{
    public class Device : WeViewModelBase
    {
        /// <summary>
        /// Shared empty result that FilteredVlanConfigurations returns before any configuration is
        /// attached, so callers can enumerate it without a null check.
        /// </summary>
        private readonly static Configuration[] s_emptyConfigurations = new Configuration[0];

        private bool m_isLoading;
        /// <summary>
        /// VID to show; null means no filter is set.
        /// </summary>
        private uint? m_vlanFilter;
        private ObservableCollection<Configuration> m_vlanConfigurations;
        private IList<Services.TaldeVik.Vlan.Port> m_allPorts;

        /// <summary>
        /// Raised only when IsLoading really changes value, right after the IsLoading property
        /// notification.
        /// </summary>
        public event EventHandler<EventArgs> IsLoadingChanged;

        public Device( IVendorDeviceNode networkNode )
        {
            if ( networkNode == null )
                throw new ArgumentNullException( nameof( networkNode ) );

            NetworkNode = networkNode;
            // Loading stays true until AttachConfiguration runs. Only AttachConfiguration clears
            // it, through the IsLoading setter so that IsLoading and IsLoadingChanged are raised.
            m_isLoading = true;
            AllPorts = new List<Services.TaldeVik.Vlan.Port>();
        }

        /// <summary>
        /// Replaces the ports and the VLAN list in one step. A list with more than 4096 entries is
        /// rejected before any field is assigned, so a failed call leaves the device unchanged.
        /// </summary>
        public void AttachConfiguration( DorroZa.Services.TaldeVik.Vlan.DeviceConfiguration deviceConfiguration )
        {
            if ( deviceConfiguration == null )
                throw new ArgumentNullException( nameof( deviceConfiguration ) );

            if ( deviceConfiguration.Configurations.Count > 4096 )
                throw new ArgumentException( "Cannot add more than 4096 VLANs.", nameof( deviceConfiguration ) );

            AllPorts = deviceConfiguration.AllPorts;
            // Each service configuration is wrapped with this device as its owner, in the
            // service's order.
            VlanConfigurations = new ObservableCollection<Configuration>( deviceConfiguration.Configurations.Select( c => new Configuration( this, c ) ) );
            // Adding or removing a VLAN refreshes every bound property, which keeps count-based
            // values such as CanAddVlan and HasConfigurations current.
            VlanConfigurations.CollectionChanged += ( sender, args ) => RaiseAllPropertiesChanged();
            // The setter raises IsLoading and IsLoadingChanged only if the flag was still true.
            IsLoading = false;
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Needs AttachConfiguration first, because while VlanConfigurations is null the Select
        /// call throws ArgumentNullException.
        /// </summary>
        public IList<Services.TaldeVik.Vlan.Configuration> GetServiceConfigurationObjects()
        {
            return VlanConfigurations.Select( c =>
                                                  {
                                                      // One service object per VLAN, in collection order.
                                                      // Ports of all types are flattened and split into
                                                      // three lists by mode, keeping only the port name.
                                                      // For example, port 1 tagged, port 2 untagged and
                                                      // port 3 at None give one entry in each list.
                                                      return new Services.TaldeVik.Vlan.Configuration()
                                                      {
                                                          Vid = c.Vid,
                                                          Name = c.Name,
                                                          Priority = c.Priority.Value,
                                                          IgmpSnoopingEnabled = c.IgmpSnoopingEnabled,
                                                          Interface = MakeServiceObject(c.Interface),
                                                          TaggedPorts = c.PerTypePortConfigurations.SelectMany(kv => kv.PortConfigurations)
                                                              .Where(p => p.Mode == PortMode.Tagged)
                                                              .Select(
                                                                  p => new Services.TaldeVik.Vlan.Port()
                                                                      {
                                                                          PortName = p.PortName
                                                                      } )
                                                              .ToList(),
                                                          UntaggedPorts = c.PerTypePortConfigurations.SelectMany(kv => kv.PortConfigurations)
                                                              .Where(p => p.Mode == PortMode.Untagged)
                                                              .Select(
                                                                  p => new Services.TaldeVik.Vlan.Port()
                                                                      {
                                                                          PortName = p.PortName
                                                                      } )
                                                              .ToList(),
                                                          UnconfiguredPorts = c.PerTypePortConfigurations.SelectMany(kv => kv.PortConfigurations)
                                                              .Where(p => p.Mode == PortMode.None)
                                                              .Select(
                                                                  p => new Services.TaldeVik.Vlan.Port()
                                                                      {
                                                                          PortName = p.PortName
                                                                      } )
                                                              .ToList()
                                                      };
                                                  } ).ToList();
        }

        /// <summary>
        /// Any interface that is not a TaldeVik4XInterface is cast to TaldeVik5XInterface, so any other
        /// subtype throws InvalidCastException here.
        /// </summary>
        private Services.TaldeVik.Vlan.Interface MakeServiceObject( Interface @interface )
        {
            if ( @interface is TaldeVik4XInterface )
            {
                TaldeVik4XInterface taldeVik4XInterface = (TaldeVik4XInterface)@interface;
                return new Services.TaldeVik.Vlan.TaldeVik4XInterface()
                    {
                        IsEnabled = taldeVik4XInterface.IsEnabled,
                        IsIpAddressEnabled = taldeVik4XInterface.IsIpAddressEnabled,
                        PrimaryAddress = taldeVik4XInterface.PrimaryInterfaceAddress,
                        SecondaryAddress = taldeVik4XInterface.SecondaryInterfaceAddress,
                        Distance = taldeVik4XInterface.Distance,
                        IsSshEnabled = taldeVik4XInterface.IsSshEnabled,
                        IsHttpEnabled = taldeVik4XInterface.IsHttpEnabled,
                        IsHttpsEnabled = taldeVik4XInterface.IsHttpsEnabled,
                        IsIpConfigEnabled = taldeVik4XInterface.IsIpConfigEnabled,
                        IsSnmpEnabled = taldeVik4XInterface.IsSnmpEnabled
                    };
            }
            else
            {
                // Addresses is copied into a new array, so later additions to or removals from the
                // view model's collection do not reach the service object.
                TaldeVik5XInterface taldeVik5XInterface = (TaldeVik5XInterface)@interface;
                return new Services.TaldeVik.Vlan.TaldeVik5XInterface()
                    {
                        IsEnabled = taldeVik5XInterface.IsEnabled,
                        Distance = taldeVik5XInterface.Distance,
                        IsSshEnabled = taldeVik5XInterface.IsSshEnabled,
                        IsHttpEnabled = taldeVik5XInterface.IsHttpEnabled,
                        IsHttpsEnabled = taldeVik5XInterface.IsHttpsEnabled,
                        IsSnmpEnabled = taldeVik5XInterface.IsSnmpEnabled,
                        IsDhcpEnabled = taldeVik5XInterface.IsDhcpEnabled,
                        IsLinkLocalAddressEnabled = taldeVik5XInterface.IsLinkLocalAddressEnabled,
                        Addresses = taldeVik5XInterface.Addresses.ToArray()
                    };
            }
        }

        public uint? VlanFilter
        {
            set
            {
                // Nullable Equals treats two nulls or two equal values as the same, and that case
                // returns without any notification.
                if ( this.VlanFilter.Equals( value ) )
                    return;

                uint? newFilter = value;
                uint? oldFilter = m_vlanFilter;
                // Compares both value and presence, so a switch between null and 0 counts as a
                // change. Old null and new 0 both give GetValueOrDefault 0 but differ in HasValue.
                if ( newFilter.GetValueOrDefault() != oldFilter.GetValueOrDefault() || newFilter.HasValue != oldFilter.HasValue )
                {
                    m_vlanFilter = value;
                    RaiseAllPropertiesChanged();
                }

                RaisePropertyChanged( "FilteredVlanConfigurations" );
                RaisePropertyChanged( "HasConfigurations" );
                RaisePropertyChanged( "CanAddVlan" );
                RaisePropertyChanged( "VlanFilter" );
            }
            get
            {
                return m_vlanFilter;
            }
        }

        public bool HasVlanFilter => m_vlanFilter.HasValue;

        public bool IsLoading
        {
            get
            {
                return m_isLoading;
            }
            set
            {
                // Setting the current value raises nothing, not even IsLoadingChanged.
                if ( m_isLoading == value )
                    return;

                m_isLoading = value;
                RaisePropertyChanged( "IsLoading" );
                OnIsLoadingChanged();
            }
        }

        protected virtual void OnIsLoadingChanged()
        {
            IsLoadingChanged?.Invoke( this, EventArgs.Empty );
        }

        public string Hostname => NetworkNode.Hostname;

        public string Location => NetworkNode.Location;

        public IPAddress IpAddress => NetworkNode.IPAddress;

        public string Model => NetworkNode.Model;

        public ObservableCollection<Configuration> VlanConfigurations
        {
            get => m_vlanConfigurations;
            private set
            {
                // ObservableCollection keeps object reference equality, so each new collection
                // from AttachConfiguration counts as a change and raises the listed properties.
                if ( Equals( m_vlanConfigurations, value ) )
                    return;

                m_vlanConfigurations = value;

                RaisePropertyChanged( "CanAddVlan" );
                RaisePropertyChanged( "FilteredVlanConfigurations" );
                RaisePropertyChanged( "HasConfigurations" );
                RaisePropertyChanged( "HasValidConfiguration" );
                RaisePropertyChanged( "VlanConfigurations" );
            }
        }

        public IList<Services.TaldeVik.Vlan.Port> AllPorts
        {
            get => m_allPorts;
            private set
            {
                if ( Equals( m_allPorts, value ) )
                    return;

                m_allPorts = value;
                RaisePropertyChanged( "AllPorts" );
            }
        }

        /// <summary>
        /// Follows the filter: with a filter set, it is true only when a VLAN with that VID exists.
        /// </summary>
        public bool HasConfigurations => FilteredVlanConfigurations.Any();

        public bool CanAddVlan
        {
            get
            {
                // With a filter, adding is allowed only when no VLAN has the filtered VID. For
                // example, filter 10 with VLANs 1 and 20 gives true.
                if ( HasVlanFilter )
                    return !FilteredVlanConfigurations.Any();

                // Without a filter, adding needs a loaded list below the 4096 cap that
                // AttachConfiguration also enforces, so at exactly 4096 VLANs this is false.
                return VlanConfigurations != null && VlanConfigurations.Count < 4096;
            }
        }

        public IEnumerable<Configuration> FilteredVlanConfigurations
        {
            get
            {
                if ( VlanConfigurations == null )
                    return s_emptyConfigurations;

                if ( !this.VlanFilter.HasValue )
                    return VlanConfigurations;
                else
                    return new ObservableCollection<Configuration>( VlanConfigurations.Where( c => c.Vid == VlanFilter.Value ) );
            }
        }

        public IVendorDeviceNode NetworkNode { get; }

        public bool HasValidConfiguration
        {
            get
            {
                // Before loading, VlanConfigurations is null and counts as invalid. An empty VLAN list
                // counts as invalid.
                return VlanConfigurations != null && VlanConfigurations.Any() && VlanConfigurations.All( c => c.HasValidConfiguration );
            }
        }
    }
}

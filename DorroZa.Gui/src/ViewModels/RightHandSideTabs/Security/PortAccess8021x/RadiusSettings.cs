/*
 * Keeps the RADIUS server and server-group entries of one settings set in a single observable
 * collection, together with the input fields and commands used to add and remove entries. Servers,
 * ServerGroups, HasSettings and the next free ids are derived from that collection on each read.
 * The class subscribes to the collection and to every entry in it so that whenever one entry turns
 * UseForAuthentication on, all others are turned off. The first entry added to an empty set
 * receives the flag, and removing the flagged entry passes it to the first remaining entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x
{
    public class RadiusSettings : ValidatingViewModelBase, IRadiusSettings
    {
        /// <summary>
        /// The two editing choices are fixed instances; this type does not override Equals, so
        /// SelectedEditingType compares by reference and should hold one of these objects.
        /// </summary>
        public IList<RadiusSettingsEditingType> AvailableEditingTypes { get; } = new[]
        {
            new RadiusSettingsEditingType(RadiusSettingsEditingType.ValueCode.Server),
            new RadiusSettingsEditingType(RadiusSettingsEditingType.ValueCode.ServerGroup),
        };

        private RadiusSettingsEditingType m_selectedEditingType;
        
        /// <summary>
        /// Hooks the initial empty collection before any entry exists, so entries added later are
        /// subscribed through the collection's Add event.
        /// </summary>
        public RadiusSettings()
        {
            m_settingsEntries = new ObservableCollection<IRadiusSettingsEntry>();
            HookSettingsEntriesEvents(m_settingsEntries);

            AddServerGroup = new RelayCommand(DoAddServerGroup, CanAddServerGroup);
            AddServer = new RelayCommand(DoAddServer, CanAddServer);

            RemoveServerGroup = new RelayCommand<IRadiusServerGroup>(DoRemoveServerGroup);
            RemoveServer = new RelayCommand<IRadiusServer>(DoRemoveServer);

            // Single finds exactly one Server choice in the fixed array, so new entries start as
            // servers.
            m_selectedEditingType = AvailableEditingTypes.Single(et => et.Value == RadiusSettingsEditingType.ValueCode.Server);

            // Same default port that DoAddServer restores after each add.
            NewServerPort = 1812;
        }

        private ObservableCollection<IRadiusSettingsEntry> m_settingsEntries;
        /// <summary>
        /// Subscriptions move from the old collection and its entries to the new one before
        /// notifications go out, and every derived property is announced because each reads the
        /// collection. A null collection is stored, but Servers, ServerGroups, HasSettings and both
        /// id properties then fail when read.
        /// </summary>
        public  ObservableCollection<IRadiusSettingsEntry> SettingsEntries { get { return m_settingsEntries; } set { if (Equals(SettingsEntries, value)) return;
                if (m_settingsEntries != null) UnhookSettingsEntriesEvents(m_settingsEntries);
                m_settingsEntries = value;
                if (m_settingsEntries != null) HookSettingsEntriesEvents(m_settingsEntries);
                this.RaisePropertyChanged(() => SettingsEntries);
                RaisePropertyChanged(() => Servers);
                RaisePropertyChanged(() => NextServerId);
                RaisePropertyChanged(() => ServerGroups);
                RaisePropertyChanged(() => NextServerGroupId);
                RaisePropertyChanged(() => HasSettings);
                RaisePropertyChanged(() => SettingsEntries);
            } }
        
        /// <summary>
        /// Filters lazily, so each enumeration reflects the collection's current contents.
        /// </summary>
        public IEnumerable<IRadiusServer> Servers => SettingsEntries.OfType<IRadiusServer>();
        
        public IEnumerable<IRadiusServerGroup> ServerGroups => SettingsEntries.OfType<IRadiusServerGroup>();

        /// <summary>
        /// The two NewEntityIs flags derive from this value, so they are announced with it.
        /// </summary>
        public RadiusSettingsEditingType SelectedEditingType { get { return m_selectedEditingType; } set { if (Equals(m_selectedEditingType, value)) return;
                m_selectedEditingType = value;
                RaisePropertyChanged(() => NewEntityIsServer);
                RaisePropertyChanged(() => NewEntityIsServerGroup);
                RaisePropertyChanged(() => SelectedEditingType);
            } }
        
        public bool NewEntityIsServer => m_selectedEditingType.Value == RadiusSettingsEditingType.ValueCode.Server;

        public bool NewEntityIsServerGroup => m_selectedEditingType.Value == RadiusSettingsEditingType.ValueCode.ServerGroup;

        public string NewServerGroupDescription { get { return m_newServerGroupDescription; } set { if (string.Equals(m_newServerGroupDescription, value, StringComparison.Ordinal)) return;
                m_newServerGroupDescription = value;
                RaisePropertyChanged(() => NewServerGroupDescription);
            } }

        public string NewServerGroupMembers { get { return m_newServerGroupMembers; } set { if (string.Equals(m_newServerGroupMembers, value, StringComparison.Ordinal)) return;
                m_newServerGroupMembers = value;
                RaisePropertyChanged(() => NewServerGroupMembers);
            } }

        public string NewServerDescription { get { return m_newServerDescription; } set { if (string.Equals(m_newServerDescription, value, StringComparison.Ordinal)) return;
                m_newServerDescription = value;
                RaisePropertyChanged(() => NewServerDescription);
            } }

        public string NewServerAddress { get { return m_newServerAddress; } set { if (string.Equals(m_newServerAddress, value, StringComparison.Ordinal)) return;
                m_newServerAddress = value;
                RaisePropertyChanged(() => NewServerAddress);
            } }

        public int NewServerPort { get { return m_newServerPort; } set { if (m_newServerPort == value) return;
                m_newServerPort = value;
                RaisePropertyChanged(() => NewServerPort);
            } }

        public string NewServerPassword { get { return m_newServerPassword; } set { if (string.Equals(m_newServerPassword, value, StringComparison.Ordinal)) return;
                m_newServerPassword = value;
                RaisePropertyChanged(() => NewServerPassword);
            } }

        public ICommand AddServerGroup { get; }
        public ICommand AddServer { get; }
        public ICommand RemoveServerGroup { get; }
        public ICommand RemoveServer { get; }
        
        public bool HasSettings => SettingsEntries.Any();

        private string m_newServerGroupDescription;
        private string m_newServerGroupMembers;
        private string m_newServerDescription;
        private string m_newServerAddress;
        private string m_newServerPassword;
        private int m_newServerPort;

        /// <summary>
        /// Only the group member list has a rule; server inputs are checked in CanAddServer
        /// instead.
        /// </summary>
        protected override void InitalizeValidationRules(IValidationRuleRegistrar registrar)
        {
            registrar.AddRule(() => NewServerGroupMembers, ValidateNewServerGroupMembers);
        }

        /// <summary>
        /// Splits on commas and trims each part, so "a, b ,c" gives a, b and c; empty parts stay,
        /// so "a,,b" has an empty name in the middle and an empty string yields one empty name.
        /// </summary>
        private IEnumerable<string> ParseServerGroupMembers([NotNull] string members)
        {
            return members.Split(',').Select(s => s.Trim());
        }

        [CanBeNull]
        private string ValidateNewServerGroupMembers([CanBeNull] string members)
        {
            if (members == null) return "Server list must be in the format: server-name1, server-name2, ...";
            
            string[] parts = ParseServerGroupMembers(members).ToArray();
            string[] unknownParts = parts.Where(serverName => !Servers.Any(s => string.Equals(s.Description, serverName, StringComparison.OrdinalIgnoreCase))).ToArray();
            if (unknownParts.Any()) return $"Unknown RADIUS servers: {string.Join(", ", unknownParts)}";

            if (parts.Length > 3) return "Too many servers: a maximum of 3 per group is supported.";

            return null;
        }

        [NotNull]
        private IEnumerable<IRadiusServer> ParseRadiusServers([NotNull] string members)
        {
            return ParseServerGroupMembers(members)
                .Select(member => Servers.FirstOrDefault(s => string.Equals(s.Description, member, StringComparison.OrdinalIgnoreCase)))
                .Distinct();
        }

        private void DoAddServerGroup()
        {
            // Read before the add, so only an entry added to an empty set becomes the
            // authentication entry; its flag is set in the initializer before any handler is
            // attached, and nothing else is flagged then.
            bool useForAuthentication = !SettingsEntries.Any();

            SettingsEntries.Add(new RadiusServerGroup
            {
                Id = NextServerGroupId,
                Description = NewServerGroupDescription,
                Servers = new ObservableCollection<IRadiusServer>(ParseRadiusServers(NewServerGroupMembers)),
                UseForAuthentication = useForAuthentication
            });

            // Clearing the inputs makes CanAddServerGroup false again until both fields are
            // filled.
            NewServerGroupDescription = "";
            NewServerGroupMembers = "";
        }

        private bool CanAddServerGroup()
        {
            return !string.IsNullOrWhiteSpace(NewServerGroupDescription) && !string.IsNullOrWhiteSpace(NewServerGroupMembers) && ValidateNewServerGroupMembers(NewServerGroupMembers)==null;
        }

        /// <summary>
        /// Max plus one, not a count: with group ids 1, 2 and 3, removing 2 gives 4 next, while
        /// removing 3 gives 3 again. Group ids are numbered apart from server ids.
        /// </summary>
        private uint NextServerGroupId => ServerGroups.Any() ? ServerGroups.Max(sg => sg.Id) + 1 : 1;
        
        private void DoAddServer()
        {
            bool useForAuthentication = !SettingsEntries.Any();

            SettingsEntries.Add(new RadiusServer
            {
                Id = NextServerId,
                Description = NewServerDescription,
                Address = NewServerAddress,
                Port = NewServerPort,
                Password = NewServerPassword ?? "",
                UseForAuthentication = useForAuthentication,
            });

            NewServerDescription = "";
            // Address goes back to null, which makes CanAddServer false until a new address is
            // typed; the empty description left here passes CanAddServer and makes the next server
            // show its generated "Server N" text.
            NewServerAddress = null;
            NewServerPort = 1812;
            NewServerPassword = "";
        }

        private bool CanAddServer()
        {
            // Only null is rejected for description and address, so empty text passes; the port
            // must lie in the range 1 to 65535.
            return NewServerDescription != null && NewServerAddress != null && NewServerPort>=1 && NewServerPort<=65535;
        }

        /// <summary>
        /// Same max-plus-one scheme as NextServerGroupId, so a removed highest id can be handed out
        /// again.
        /// </summary>
        private uint NextServerId => Servers.Any() ? Servers.Max(s => s.Id) + 1 : 1;

        private void DoRemoveServerGroup(IRadiusServerGroup serverGroup)
        {
            // Remove returns false for an entry not in the collection, and then nothing else
            // changes. Setting the flag on the first remaining entry raises its event, which
            // clears the flag on every other entry.
            if (SettingsEntries.Remove(serverGroup))
            {
                if (serverGroup.UseForAuthentication && SettingsEntries.Any())
                {
                    SettingsEntries[0].UseForAuthentication = true;
                }
            }
        }

        private void DoRemoveServer(IRadiusServer server)
        {
            // Same hand-over of the authentication flag as DoRemoveServerGroup.
            if (SettingsEntries.Remove(server))
            {
                if (server.UseForAuthentication && SettingsEntries.Any())
                {
                    SettingsEntries[0].UseForAuthentication = true;
                }
            }
        }

        /// <summary>
        /// Only the entries are copied, each through its own Clone with its flag kept; input
        /// fields, editing type and commands in the copy start fresh, and assigning the collection
        /// in the initializer hooks its events.
        /// </summary>
        public IRadiusSettings Clone() => new RadiusSettings {
            SettingsEntries = new ObservableCollection<IRadiusSettingsEntry>(SettingsEntries.Select(s => s.Clone())),
        };

        /// <summary>
        /// Subscribes to the collection and to every entry already in it; later additions are
        /// subscribed in OnSettingsEntriesChanged.
        /// </summary>
        private void HookSettingsEntriesEvents(ObservableCollection<IRadiusSettingsEntry> settingsEntries)
        {
            settingsEntries.CollectionChanged += OnSettingsEntriesChanged;
            HookOnUseForAuthenticationChanged(settingsEntries);
        }

        private void HookOnUseForAuthenticationChanged(IEnumerable<IRadiusSettingsEntry> settingsEntries)
        {
            foreach (IRadiusSettingsEntry se in settingsEntries)
            {
                se.UseForAuthenticationChanged += OnUseForAuthenticationChanged;
            }
        }

        /// <summary>
        /// Mirrors HookSettingsEntriesEvents so a replaced collection's entries no longer call back
        /// into this object.
        /// </summary>
        private void UnhookSettingsEntriesEvents(ObservableCollection<IRadiusSettingsEntry> settingsEntries)
        {
            settingsEntries.CollectionChanged -= OnSettingsEntriesChanged;
            UnhookOnUseForAuthenticationChanged(settingsEntries);
        }

        private void UnhookOnUseForAuthenticationChanged(IEnumerable<IRadiusSettingsEntry> settingsEntries)
        {
            foreach (IRadiusSettingsEntry se in settingsEntries)
            {
                se.UseForAuthenticationChanged -= OnUseForAuthenticationChanged;
            }
        }

        /// <summary>
        /// Keeps entry subscriptions in step with Add and Remove and refreshes HasSettings after
        /// any change.
        /// </summary>
        private void OnSettingsEntriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    HookOnUseForAuthenticationChanged(e.NewItems.Cast<IRadiusSettingsEntry>());
                    break;

                case NotifyCollectionChangedAction.Remove:
                    UnhookOnUseForAuthenticationChanged(e.OldItems.Cast<IRadiusSettingsEntry>());
                    break;
            }
            
            this.RaisePropertyChanged(() => HasSettings);
        }

        /// <summary>
        /// Acts only on a false-to-true change, then clears the flag on every other entry. Each
        /// cleared entry raises the event again with true to false, which this handler ignores.
        /// Example: with A flagged and B not, setting B to true turns A false.
        /// </summary>
        private void OnUseForAuthenticationChanged(IRadiusSettingsEntry sender, bool previousValue, bool currentValue)
        {
            if (!previousValue & currentValue)
            {
                foreach (IRadiusSettingsEntry se in m_settingsEntries.Where(e => !ReferenceEquals(sender, e)))
                {
                    se.UseForAuthentication = false;
                }
            }
        }
    }
}

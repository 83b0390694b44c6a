/*
 * Backs a dialog that sets the SNMP read community and admin password on many devices at once.
 * Rows come from the device nodes currently selected, or from every device node in the network
 * when none are selected; each row is a separate editable device view model. Fill copies the
 * dialog's non-empty values into every row, Remove drops the selected rows, and Apply, after a Yes
 * answer, writes each row's values into its original node. Command properties build a new
 * RelayCommand on each read, so setters raise the command name to make bindings fetch a command
 * with fresh can-execute state.
 */
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
  public class ViewModel : WeViewModelBase, IViewModel
  {
    private readonly IDialogService m_dialogService;
    private readonly IDeviceViewModelFactory m_deviceViewModelFactory;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ObservableCollection<IDeviceViewModel> m_selectedItems;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string m_snmpReadCommunity;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string m_adminPassword;

    public ViewModel(ISelectionService selectionService, IProject project, IDialogService dialogService, IDeviceViewModelFactory deviceViewModelFactory)
    {
      if (selectionService == null)
        throw new ArgumentNullException(nameof(selectionService));

      if (project == null)
        throw new ArgumentNullException(nameof(project));

      if (dialogService == null)
        throw new ArgumentNullException(nameof(dialogService));

      if (deviceViewModelFactory == null)
        throw new ArgumentNullException(nameof(deviceViewModelFactory));

      m_dialogService = dialogService;
      m_deviceViewModelFactory = deviceViewModelFactory;

      // The community starts from the project settings; the admin password starts as null.
      SnmpReadCommunity = project.Settings.SnmpReadCommunity;

      SelectedItems = new ObservableCollection<IDeviceViewModel>();
      Nodes = InitializeNodes(selectionService, project.PhysicalNetwork);
    }

    public ObservableCollection<IDeviceViewModel> Nodes { get; }

    public ObservableCollection<IDeviceViewModel> SelectedItems
    {
      get { return m_selectedItems; }
      set
      {
        if (Equals(m_selectedItems, value))
          return;

        m_selectedItems = value;
        // Raising "Remove" makes bindings read a new Remove command, whose can-execute check looks
        // at the new collection.
        RaisePropertyChanged("Remove");
        RaisePropertyChanged();
      }
    }

    public string SnmpReadCommunity
    {
      get { return m_snmpReadCommunity; }
      set
      {
        if (string.Equals(m_snmpReadCommunity, value, StringComparison.Ordinal))
          return;

        m_snmpReadCommunity = value;
        RaisePropertyChanged("Fill");
        RaisePropertyChanged();
      }
    }

    public string AdminPassword
    {
      get { return m_adminPassword; }
      set
      {
        if (string.Equals(m_adminPassword, value, StringComparison.Ordinal))
          return;

        m_adminPassword = value;
        RaisePropertyChanged("Fill");
        RaisePropertyChanged();
      }
    }

    public ICommand Fill => new RelayCommand(DoFill, CommandFillCanExecute);

    private void DoFill()
    {
      foreach (var node in Nodes)
      {
        // Empty dialog fields leave rows untouched. For example, if only a password is typed, each
        // row keeps its community and gets the new password.
        if (!string.IsNullOrEmpty(SnmpReadCommunity))
          node.SnmpReadCommunity = SnmpReadCommunity;
        if (!string.IsNullOrEmpty(AdminPassword))
          node.AdminPassword = AdminPassword;
      }
    }

    private bool CommandFillCanExecute()
    {
      // Both values are checked with true as the second argument, while each row's own check
      // passes false.
      return DorroZaValidate.SnmpCommunity(SnmpReadCommunity, true) &&
        DorroZaValidate.Password(AdminPassword, true);
    }

    public ICommand Apply => new RelayCommand(DoApply, CommandApplyCanExecute);

    private void DoApply()
    {
      // The count is the number of rows left after any removals.
      var message = $"You are about to apply access settings to {Nodes.Count} devices in your current project.\r\n\r\nDo you wish to continue?";

      // Any answer other than Yes leaves every node unchanged.
      if (MessageBoxResult.Yes != m_dialogService.MessageBox(message, "Device Access", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question))
        return;

      foreach (var node in Nodes)
      {
        // Empty row text is stored on the node as null.
        node.OriginalNode.SnmpReadCommunity = string.IsNullOrEmpty(node.SnmpReadCommunity) ? null : node.SnmpReadCommunity;
        node.OriginalNode.AdminPassword = string.IsNullOrEmpty(node.AdminPassword) ? null : node.AdminPassword;
      }
    }

    private bool CommandApplyCanExecute()
    {
      return Nodes.Count > 0;
    }

    public ICommand Remove => new RelayCommand(CommandRemove, CommandRemoveCanExecute);

    private bool CommandRemoveCanExecute()
    {
      return SelectedItems.Count > 0;
    }

    private void CommandRemove()
    {
      // Iterates a copy, so the loop does not enumerate SelectedItems while rows are being
      // removed.
      foreach (var item in SelectedItems.ToList())
      {
        Nodes.Remove(item);
      }

      SelectedItems.Clear();
    }

    private ObservableCollection<IDeviceViewModel> InitializeNodes(ISelectionService selectionService, INetwork network)
    {
      // Selected nodes that are not device nodes are dropped; if nothing remains, every device
      // node in the network is used instead.
      var selectedNodes = selectionService.SelectedNetworkNodesAs<INetworkNode>().OfType<IDeviceNode>();
      if (!selectedNodes.Any())
        selectedNodes = network.Nodes.OfType<IDeviceNode>();

      // The lazy projection is enumerated once, by the collection constructor.
      var viewModels = selectedNodes.Select(node => m_deviceViewModelFactory.Create(node));

      return new ObservableCollection<IDeviceViewModel>(viewModels);
    }
  }
}

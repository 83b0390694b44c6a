/*
 * Wraps one device node so that its SNMP read community and admin password can be edited and
 * validated as a grid row. Both values are copied from the node at construction, and edits stay in
 * this object; the node itself is written only when the owning dialog applies them. Validation
 * runs through the IDataErrorInfo indexer, and each setter raises the indexer name so the error is
 * read again.
 */
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.ComponentModel;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
  public class DeviceViewModel : WeViewModelBase,
    IDataErrorInfo,
    IDeviceViewModel
  {
    private string m_snmpReadCommunity;
    private string m_adminPassword;

    public DeviceViewModel(IDeviceNode node)
    {
      if (node == null)
        throw new ArgumentNullException(nameof(node));
      
      OriginalNode = node;
      m_snmpReadCommunity = node.SnmpReadCommunity;
      m_adminPassword = node.AdminPassword;
    }

    public IDeviceNode OriginalNode { get; }

    public string Error
    {
      get { return ""; }
    }

    public string this[string name]
    {
      get
      {
        // Null means valid, and any other property name also returns null.
        string error = null;
        switch (name)
        {
          case "SnmpReadCommunity":
            // The second argument is false here, while the dialog's Fill check passes true.
            if (!DorroZaValidate.SnmpCommunity(SnmpReadCommunity, false))
              error = "Invalid SNMP Read Community.";
            break;
          case "AdminPassword":
            if (!DorroZaValidate.Password(AdminPassword, false))
              error = "Invalid Admin Password.";
            break;
        }

        return error;
      }
    }

    public string LldpChassisId
    {
      get
      {
        var id = OriginalNode.ChassisId;
        // Only a MAC-address chassis id is shown; a missing id or any other type gives an empty
        // string.
        return id != null && id.Type == LldpChassisIdType.MacAddress ? id.Value : "";
      }
    }

    public string IPAddress => OriginalNode.IPAddress.ToString();

    public string SnmpReadCommunity
    {
      get
      {
        return m_snmpReadCommunity;
      }
      set
      {
        // Ordinal comparison, so an unchanged value raises no notifications.
        if (string.Equals(m_snmpReadCommunity, value, StringComparison.Ordinal))
          return;
        
        m_snmpReadCommunity = value;
        RaisePropertyChanged("Item");
        RaisePropertyChanged();
        RaisePropertyChanged(() => SnmpReadCommunity);
      }
    }
    
    public string AdminPassword
    {
      get
      {
        return m_adminPassword;
      }
      set
      {
        if (string.Equals(m_adminPassword, value, StringComparison.Ordinal))
          return;
        
        m_adminPassword = value;
        RaisePropertyChanged("Item");
        RaisePropertyChanged();
        RaisePropertyChanged(() => AdminPassword);
      }
    }
  }
}

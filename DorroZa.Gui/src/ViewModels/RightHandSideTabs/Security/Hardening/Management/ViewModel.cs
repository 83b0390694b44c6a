using Autofac;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Security.Vulnerabilities;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    public partial class ViewModel : WeViewModelBase, IViewModel
    {
    }
}

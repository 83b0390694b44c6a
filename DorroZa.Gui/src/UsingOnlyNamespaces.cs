// The DevExpress stand-in declares no type in these namespaces, which Entrypoint.cs and
// View/Diagnostics/View.xaml.cs name in usings only.
namespace DevExpress.Xpf.Utils { }
namespace DevExpress.Xpf.Editors { }

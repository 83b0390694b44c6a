using System.Windows;

namespace DorroZa.Gui.Controls
{
    // to get around WPF 3 to 4 incompatibility where DataContext cannot be accessed if placed in a ContextMenu
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Because this derives from Freezable, it can inherit the DataContext where a ContextMenu
        /// is not in the visual tree; bind Proxy to it and reach it as a static resource.
        /// </summary>
        public static readonly DependencyProperty ProxyProperty =
            DependencyProperty.Register("Proxy", typeof (object), typeof (BindingProxy), new UIPropertyMetadata(null));

        public object Proxy
        {
            get { return GetValue(ProxyProperty); }
            set { SetValue(ProxyProperty, value); }
        }

        #region Overrides of Freezable

        /// <summary>
        /// Freezable requires this override so WPF can clone the proxy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion
    }
}

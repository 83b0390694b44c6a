namespace DorroZa.Tests.Gui
{
    internal static class GuiKit
    {
        /// <summary>
        /// A non-null stand-in for a service a view model takes but the job never calls (dialogs,
        /// CSV export): IDialogService names WPF types, which Mono cannot load, so it can be neither
        /// implemented nor proxied here.
        /// </summary>
        public static T Unused<T>() where T : class => System.Runtime.CompilerServices.Unsafe.As<T>(new object());
    }
}

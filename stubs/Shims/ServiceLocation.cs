// Shim: Microsoft.Practices.ServiceLocation (CommonServiceLocator 1.3) names over the served CommonServiceLocator 2.0.5.
namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// The service locator under its old namespace, handing on to the CommonServiceLocator package.
    /// </summary>
    public static class ServiceLocator
    {
        public static CommonServiceLocator.IServiceLocator Current => CommonServiceLocator.ServiceLocator.Current;

        public static bool IsLocationProviderSet => CommonServiceLocator.ServiceLocator.IsLocationProviderSet;

        public static void SetLocatorProvider(CommonServiceLocator.ServiceLocatorProvider newProvider) => CommonServiceLocator.ServiceLocator.SetLocatorProvider(newProvider);
    }

    public abstract class ServiceLocatorImplBase : CommonServiceLocator.ServiceLocatorImplBase
    {
    }
}

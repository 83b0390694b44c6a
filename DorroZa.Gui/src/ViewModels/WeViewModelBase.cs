/*
 * Base view model that raises property-change notifications through the UI thread synchronizer
 * when a service locator is configured, and raises them directly otherwise.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels
{
    public class WeViewModelBase : ViewModelBase
    {
        public void RaiseAllPropertiesChanged()
        {
            // A null name tells bindings that every property changed.
            RaisePropertyChanged(null);
        }

        public override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (!ServiceLocator.IsLocationProviderSet)
            {
                base.RaisePropertyChanged(propertyName);
                return;
            }
            ServiceLocator.Current.GetInstance<IUIThreadSynchronizer>().CallAsync(() => base.RaisePropertyChanged(propertyName), false);
        }

        /// <summary>
        /// Turns the expression into a property name and reuses the routing above.
        /// </summary>
        public override void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(GetPropertyName(propertyExpression));
        }
    }
}

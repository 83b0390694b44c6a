/*
 * Maps an IssueCode to the matching standard Windows error, warning or information icon. Each call
 * looks up the icon on the ResourcesViewModel resolved through the service locator, so the locator
 * must be configured before any binding evaluates. Any other code yields null, and conversion back
 * throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Gui.ViewModels;
using DorroZa.Gui.ViewModels.Common;

namespace DorroZa.Gui.Converters
{
  public class IssueCodeToIconConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      switch ((IssueCode)value)
      {
        case IssueCode.Error:
          return ServiceLocator.Current.GetInstance<ResourcesViewModel>().WindowsErrorIcon;
        case IssueCode.Warning:
          return ServiceLocator.Current.GetInstance<ResourcesViewModel>().WindowsWarningIcon;
        case IssueCode.Information:
          return ServiceLocator.Current.GetInstance<ResourcesViewModel>().WindowsInformationIcon;
        default:
          return null;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}

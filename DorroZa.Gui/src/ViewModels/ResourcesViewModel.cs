/*
 * Supplies the bitmaps that WPF views bind to. Each property turns a resource name into a pack URI
 * under this assembly's Resources/Buttons/ or Resources/Icons/ folder, or takes a URI from the
 * vendor branding. It then loads the image, optionally tints it with the vendor's icon theme
 * color, and caches the result. GetButton and GetIcon pass through the GetImage overloads down to
 * GetImage(Uri), which checks a weak-reference cache keyed by URI and colorize flag before
 * loading. Load failures are swallowed, so a property can yield null. Windows system icons are
 * converted from GDI icons instead, and two faded images are computed once and kept in fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VendorBranding;
using DorroZa.Common;
using Color = System.Windows.Media.Color;

namespace DorroZa.Gui.ViewModels
{
  public class ResourcesViewModel : WeViewModelBase
  {
    /// <summary>
    /// Used by ToImageSource to release the HBITMAP made by GetHbitmap; SetLastError lets the
    /// Win32Exception thrown there pick up the error code.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
    private static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Provides the branding image URIs and the IconThemeColor that AddToCache uses for tinting.
    /// </summary>
    private readonly IVendorResources m_vendorResources;

    public ResourcesViewModel(IVendor vendor)
    {
      if (vendor == null) throw new ArgumentNullException(nameof(vendor));
      // The resources object is read once here, so every later lookup and tint goes through this
      // same reference.
      m_vendorResources = vendor.Resources;
    }

    #region Inline Images

    /// <summary>
    /// Each access goes through the cache, so repeated reads return the same instance as long as
    /// the cached bitmap is still alive.
    /// </summary>
    public BitmapSource ExclamationMarkIcon => GetIcon(@"exclamation_mark");

    public BitmapSource LeftRightArrowIcon => GetButton(@"left_right_arrow");

    public BitmapSource QuestionMarkIcon => GetIcon(@"question");

    #endregion

    #region Icons for Buttons

    public BitmapSource TrashButtonIcon => GetButton(@"trash");
    /// <summary>
    /// NoButtonIcon and RemoveButtonIcon build the same URI and flag, so they share one cache
    /// entry; the same holds for the other properties that reuse a name, such as exit, info and
    /// settings.
    /// </summary>
    public BitmapSource NoButtonIcon => GetButton(@"remove");
    public BitmapSource RemoveButtonIcon => GetButton(@"remove");
    public BitmapSource CancelButtonIcon => GetButton(@"exit");
    public BitmapSource ApplyButtonIcon => GetButton(@"apply");
    public BitmapSource AddButtonIcon => GetButton(@"add");
    public BitmapSource DiffButtonIcon => GetButton(@"diff");
    public BitmapSource SaveButtonIcon => GetButton(@"save");
    public BitmapSource BrushButtonIcon => GetButton(@"brush");
    public BitmapSource SecureIcon => GetButton(@"secure");
    public BitmapSource UnlockedPadLockIcon => GetButton(@"padlock_unlocked");
    public BitmapSource UnsecureIcon => GetButton(@"unsecure");
    public BitmapSource SecurityUnknownIcon => GetButton(@"unknown");
    public BitmapSource UpButtonIcon => GetButton(@"up");
    public BitmapSource DownButtonIcon => GetButton(@"down");
    public BitmapSource ImportButtonIcon => GetButton(@"import");
    public BitmapSource ChangedIcon => GetButton(@"info");
    public BitmapSource InfoButtonIcon => GetButton(@"info");
    public BitmapSource FilterButtonIcon => GetButton(@"filter");
    /// <summary>
    /// Kept in a strong field rather than the weak cache, so the faded copy survives collection
    /// once created.
    /// </summary>
    private BitmapSource m_fadedFilterButtonIcon;

    public BitmapSource FadedFilterButtonIcon
    {
      get
      {
        if (m_fadedFilterButtonIcon == null)
        {
          // The faded image is derived from the themed filter button, so it carries the vendor
          // tint as well.
          m_fadedFilterButtonIcon = GetButton(@"filter").AddTransparency(30);
          // Freezing makes the cached bitmap immutable, which WPF needs before the bitmap can be
          // shared across threads.
          m_fadedFilterButtonIcon.Freeze();
        }
        return m_fadedFilterButtonIcon;
      }
    }

    /// <summary>
    /// The cache key does not include nonColorizedColors, so whichever request first loads a given
    /// URI with colorize true decides the tinted result for every later caller of that URI.
    /// </summary>
    public BitmapSource EdgeInformationIcon => GetIcon(@"info_filled_hires", nonColorizedColors: new[] { new FuzzyColor(Colors.White, 0) });
    public BitmapSource VirtualEdgeInformationIcon => GetIcon(@"info_filled_hires_2", nonColorizedColors: new[] { new FuzzyColor(Colors.White, 0) });
    public BitmapSource NewlyDetectedIcon => GetIcon(@"new_device", nonColorizedColors: new[] { new FuzzyColor(Colors.White, 0) });
    public BitmapSource ConnectionsIcon => GetIcon(@"connections");
    /// <summary>
    /// Passing false gives a separate cache key from the colorized form of the same file, so both
    /// variants can be cached side by side.
    /// </summary>
    public BitmapSource ShortcutIcon => GetIcon(@"shortcut", false);
    public BitmapSource ArrowLeftIcon => GetButton(@"arrow_left");
    public BitmapSource ArrowRightIcon => GetButton(@"arrow_right");
    public BitmapSource ArrowUpIcon => GetButton(@"arrow_up");
    public BitmapSource ArrowDownIcon => GetButton(@"arrow_down");
    public BitmapSource NewButtonIcon => GetButton(@"new");
    public BitmapSource OpenButtonIcon => GetButton(@"open");
    public BitmapSource SettingsButtonIcon => GetButton(@"settings");
    public BitmapSource GearWheelButtonIcon => GetButton(@"settings");
    public BitmapSource UndoButtonIcon => GetButton(@"undo");
    public BitmapSource RedoButtonIcon => GetButton(@"redo");
    public BitmapSource ExitButtonIcon => GetButton(@"exit");
    public BitmapSource ScanButtonIcon => GetButton(@"search");
    public BitmapSource RefreshButtonIcon => GetButton(@"refresh");
    public BitmapSource DatabaseButtonIcon => GetButton(@"database");
    public BitmapSource CloseButtonIcon => GetButton(@"exit");
    public BitmapSource FillButtonIcon => GetButton(@"fill");
    public BitmapSource ClearButtonIcon => GetButton(@"eraser");
    public BitmapSource PeekButtonIcon => GetButton(@"peek");
    public BitmapSource NoPeekButtonIcon => GetButton(@"nopeek");
    public BitmapSource SupportButtonIcon => GetButton(@"support", nonColorizedColors: new[] { new FuzzyColor(Colors.White, 80) });
    public BitmapSource RestoreButtonIcon => GetButton(@"restore");
    public BitmapSource BackupButtonIcon => GetButton(@"backup");
    public BitmapSource EditButtonIcon => GetButton(@"edit");
    public BitmapSource CheckmarkButtonIcon => GetButton(@"checkmark");
    public BitmapSource ForbiddenButtonIcon => GetButton(@"forbidden");

    private BitmapSource m_fadedMagnifyingGlassImage;
    public BitmapSource FadedMagnifyingGlassImage
    {
      get
      {
        if (m_fadedMagnifyingGlassImage == null)
        {
          m_fadedMagnifyingGlassImage = GetButton(@"search").AddTransparency(30);
          m_fadedMagnifyingGlassImage.Freeze();
        }
        return m_fadedMagnifyingGlassImage;
      }
    }
    #endregion

    #region Other Icons

    public BitmapSource LayerIcon => GetIcon(@"layer", nonColorizedColors: new[] { new FuzzyColor(Colors.White, 0) });

    public BitmapSource MultiWindowIcon => GetIcon(@"window_multi");

    public BitmapSource StopIcon => GetIcon(@"stop", false);

    public BitmapSource ErrorIcon => GetIcon(@"error");

    public BitmapSource WarningIcon => GetIcon(@"exclamation_mark");

    /// <summary>
    /// The DarkRed tint is applied on every read to the theme-tinted cached button; the red result
    /// itself is not cached.
    /// </summary>
    public BitmapSource RedWarningButtonIcon => GetButton(@"exclamation_mark").Colorize(Colors.DarkRed, null);

    public BitmapSource RedErrorButtonIcon => GetIcon(@"error").Colorize(Colors.DarkRed, null);

    public BitmapSource InformationIcon => GetIcon(@"information");

    public BitmapSource MapButtonIcon => GetButton(@"map");

    public BitmapSource AutoLayoutButtonIcon => GetButton(@"topology");

    public BitmapSource GuideButtonIcon => GetButton(@"book");

    public BitmapSource AlignLeftButtonIcon => GetButton(@"align_left");

    public BitmapSource AlignTopButtonIcon => GetButton(@"align_top");

    public BitmapSource AlignRightButtonIcon => GetButton(@"align_right");

    public BitmapSource AlignBottomButtonIcon => GetButton(@"align_bottom");

    public BitmapSource DistributeHorizontalButtonIcon => GetButton(@"dist_horizontal");

    public BitmapSource DistributeVerticalButtonIcon => GetButton(@"dist_vertical");

    public BitmapSource PrinterButtonIcon => GetButton(@"printer");

    public BitmapSource ShdslCalculatorButtonIcon => GetButton(@"shdsl_calculator");

    public BitmapSource PlayButtonIcon => GetButton(@"play");

    public BitmapSource PauseButtonIcon => GetButton(@"pause");

    public BitmapSource StopButtonIcon => GetButton(@"stop");

    #endregion

    #region Windows Icons
    /// <summary>
    /// These images bypass the cache and are converted afresh on each access.
    /// </summary>
    public BitmapSource WindowsErrorIcon => GetWindowsImage(@"windows_error");

    public BitmapSource WindowsWarningIcon => GetWindowsImage(@"windows_warning");

    public BitmapSource WindowsInformationIcon => GetWindowsImage(@"windows_information");

    #endregion

    #region Vendor Branding Icons / Images
    /// <summary>
    /// Branding images come from vendor URIs and are never tinted, but they still share the same
    /// cache.
    /// </summary>
    public BitmapSource ApplicationWindowIcon => GetImage(m_vendorResources.WindowIconUri, false);

    public BitmapSource BannerLeftImage => GetImage(m_vendorResources.HeaderImageUri, false);

    public BitmapSource BannerRightImage => GetImage(m_vendorResources.HeaderRightImageUri, false);

    public BitmapSource BannerCenterImage => GetImage(m_vendorResources.HeaderFillImageUri, false);

    public BitmapSource LogoImage => GetImage(m_vendorResources.LogoImageUri, false);

    #endregion

    #region Helpers for getting bitmaps
    private BitmapSource GetButton(string name, bool colorize = true,
                             FuzzyColor[] nonColorizedColors = null)
    {
      return GetImage(name, "Buttons/", colorize, nonColorizedColors);
    }

    private BitmapSource GetIcon(string name, bool colorize = true,
                             FuzzyColor[] nonColorizedColors = null)
    {
      return GetImage(name, "Icons/", colorize, nonColorizedColors);
    }

    private BitmapSource GetImage(string name, string type, bool colorize = true,
                                FuzzyColor[] nonColorizedColors = null)
    {
      // The pack URI points at this class's own assembly, so the files must be embedded as
      // resources of that assembly.
      return GetImage(typeof(ResourcesViewModel).Assembly, name, type, colorize, nonColorizedColors);
    }

    private BitmapSource GetImage(Assembly assemly, string name, string type,
                                  bool colorize = true, FuzzyColor[] nonColorizedColors = null,
                                  string extension = @".png")
    {
      return GetImage(new Uri($"pack://application:,,,/{assemly.GetName().Name};component/Resources/{type}{name}{extension}"), colorize,
                      nonColorizedColors);
    }

    private BitmapSource GetImage(Uri uri, bool colorize = true, FuzzyColor[] nonColorizedColors = null)
    {
      // The key ignores nonColorizedColors; only the URI text and the colorize flag tell entries
      // apart.
      var imageKey = new ImageKey(uri.ToString(), colorize);
      // A null result means either no entry exists or its bitmap has already been collected; both
      // cases fall through to a fresh load.
      var bitmapSource = LookupInCache(imageKey);
      if (bitmapSource != null)
        return bitmapSource;

      try
      {
        // If the load or the tint throws, bitmapSource stays null and nothing is cached, so the
        // next access tries again.
        bitmapSource = AddToCache(imageKey, new BitmapImage(uri), colorize, nonColorizedColors);
      }
      catch (Exception)
      {
      }

      return bitmapSource;
    }

    private BitmapSource GetWindowsImage(string name)
    {
      // The match ignores case, and any other name throws instead of returning null.
      switch (name.ToLower())
      {
        case @"windows_error":
          return ToImageSource(SystemIcons.Error);

        case @"windows_warning":
          return ToImageSource(SystemIcons.Warning);

        case @"windows_information":
          return ToImageSource(SystemIcons.Information);

        default:
          throw new ArgumentException(@"Unknown resource", nameof(name));
      }
    }

    public static BitmapSource ToImageSource(Icon icon)
    {
      var bitmap = icon.ToBitmap();
      // GetHbitmap creates a GDI handle that the garbage collector does not track, so it must be
      // deleted by hand.
      var hBitmap = bitmap.GetHbitmap();

      var imageSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

      // The handle is deleted only after the WPF bitmap has been built from it; if the delete
      // fails, the last Win32 error is raised.
      if (!DeleteObject(hBitmap))
        throw new Win32Exception();

      return imageSource;
    }

    /// <summary>
    /// The value stored in this key records whether the cached image was theme-tinted.
    /// </summary>
    private class ImageKey
    {
      public ImageKey(string resourceUri, bool isThemedResource)
      {
        ResourceUri = resourceUri;
        IsThemedResource = isThemedResource;
      }

      public string ResourceUri { get; }

      private bool IsThemedResource { get; }

      public override bool Equals(object obj)
      {
        if (obj == null)
          return false;

        if (ReferenceEquals(this, obj))
          return true;

        if (obj.GetType() != GetType())
          return false;

        return Equals((ImageKey)obj);
      }

      private bool Equals(ImageKey other)
      {
        // Comparison is case-insensitive, so for example "Buttons/Trash.png" and
        // "Buttons/trash.png" with the same flag hit the same entry.
        return string.Equals(ResourceUri, other.ResourceUri, StringComparison.OrdinalIgnoreCase) && IsThemedResource == other.IsThemedResource;
      }

      public override int GetHashCode()
      {
        // Lower-casing the URI keeps the hash in line with the case-insensitive Equals; the
        // multiply by 397 mixes in the flag's hash.
        return (ResourceUri.ToLower().GetHashCode() * 397) ^ IsThemedResource.GetHashCode();
      }
    }

    /// <summary>
    /// Values are weak references, so a bitmap no longer held by any binding can be collected while
    /// its key stays in the dictionary.
    /// </summary>
    private readonly System.Collections.Generic.IDictionary<ImageKey, WeakReference> m_imageCache =
      new System.Collections.Generic.Dictionary<ImageKey, WeakReference>();

    private BitmapSource LookupInCache(ImageKey imageKey)
    {
      WeakReference image;
      if (!m_imageCache.TryGetValue(imageKey, out image))
        return null;
      // Target is null once the bitmap has been collected, and the caller treats that the same as
      // a miss.
      return (BitmapSource)image.Target;
    }

    private BitmapSource AddToCache(ImageKey imageKey, BitmapSource image, bool colorize,
                                    FuzzyColor[] nonColorizedColors)
    {
      if (colorize)
      {
        // FromRgb takes only the theme's red, green and blue channels and always sets alpha to
        // 255.
        image = image.Colorize(Color.FromRgb(m_vendorResources.IconThemeColor.Red,
                                             m_vendorResources.IconThemeColor.Green,
                                             m_vendorResources.IconThemeColor.Blue),
                               nonColorizedColors);
      }

      WeakReference reference;
      // A key whose bitmap was collected is still present, so its reference is reused here,
      // because Add would throw on a duplicate key.
      if (m_imageCache.TryGetValue(imageKey, out reference))
        reference.Target = image;
      else
        m_imageCache.Add(imageKey, new WeakReference(image));

      return image;
    }
    #endregion
  }
}

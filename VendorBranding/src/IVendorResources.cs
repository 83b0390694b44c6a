/*
 * Gives the pack URIs for vendor images and the branding colour palette used for theming. Image
 * accessors return Uri values rather than loaded images, so the consumer decides how and when to
 * load them.
 */
using System;

namespace VendorBranding
{
    public interface IVendorResources
    {
        /// <summary>
        /// Builds a URI from a name chosen by the caller. Whether a matching resource exists is not
        /// checked here.
        /// </summary>
        Uri DeviceImageUri(string name);
        Uri WindowIconUri { get; }

        #region Images
        Uri LogoImageUri { get; }
        Uri HeaderImageUri { get; }
        Uri HeaderRightImageUri { get; }
        Uri HeaderFillImageUri { get; }
        #endregion

        #region Themes
        /// <summary>
        /// These values are VendorBranding.Color, since no other Color type is imported in this
        /// file. Consumers must convert them to the UI framework's colour type.
        /// </summary>
        Color IconThemeColor { get; }
        Color DarkColor { get; }
        Color LightColor { get; }
        Color DarkBorderColor { get; }
        Color SelectedBackgroundColor { get; }
        Color SelectedForegroundColor { get; }
        Color DisabledControlLightColor { get; }
        Color DisabledControlDarkColor { get; }
        Color DisabledForegroundColor { get; }
        Color SelectedUnfocusedColor { get; }
        Color ControlLightColor { get; }
        Color ControlMediumColor { get; }
        Color ControlDarkColor { get; }
        Color ControlMouseOverColor { get; }
        Color ControlPressedColor { get; }
        Color GlyphColor { get; }
        #endregion
    }
}

/*
 * Supplies the Velnotix images and colour palette. Image URIs come from the base class's
 * GetImageUri, given a name, a folder prefix and an extension, with the assembly passed to the
 * base constructor. Colours are fixed static values that the matching properties return.
 */
using System;
using System.Reflection;
using VendorBranding;

namespace DorroZa.Vendor
{
	/// <summary>
	/// Provides resources for Velnotix.
	/// </summary>
	public class VendorResources : VendorResourcesBase, IVendorResources
	{
		/// <summary>
		/// Several entries share values: LightColor and ControlMediumColor are both (241, 243,
		/// 248), and DarkColor equals ControlDarkColor at (3, 71, 111). The icon theme colour
		/// differs from them only in red (2 instead of 3).
		/// </summary>
		static readonly Color s_iconThemeColor = Color.FromRgb(2, 71, 111);
		static readonly Color s_darkColor = Color.FromRgb(3, 71, 111);
		static readonly Color s_lightColor = Color.FromRgb(241, 243, 248);
		static readonly Color s_darkBorderColor = Color.FromRgb(136, 136, 136);
		static readonly Color s_selectedBackgroundColor = Color.FromRgb(152, 158, 195);
		static readonly Color s_selectedForegroundColor = Color.White;
		static readonly Color s_disabledControlLightColor = Color.FromRgb(232, 237, 249);
		static readonly Color s_disabledControlDarkColor = Color.FromRgb(197, 203, 249);
		static readonly Color s_disabledForegroundColor = Color.FromRgb(136, 136, 136);
		static readonly Color s_selectedUnfocusedColor = Color.FromRgb(221, 221, 221);

		/// <summary>
		/// Control-state palette. The mouse-over value (152, 158, 195) is the same as
		/// SelectedBackgroundColor.
		/// </summary>
		static readonly Color s_controlLightColor = Color.White;
		static readonly Color s_controlMediumColor = Color.FromRgb(241, 243, 248);
		static readonly Color s_controlDarkColor = Color.FromRgb(3, 71, 111);
		static readonly Color s_controlMouseOverColor = Color.FromRgb(152, 158, 195);
		static readonly Color s_controlPressedColor = Color.FromRgb(126, 131, 162);

		static readonly Color s_glyphColor = Color.FromRgb(68, 68, 68);


		/// <summary>
		/// The assembly is forwarded to VendorResourcesBase; Branding passes the assembly that
		/// contains it.
		/// </summary>
		public VendorResources(Assembly resourceAssembly)
			: base(resourceAssembly)
		{
		}


		/// <summary>
		/// Device images use the "Devices/" prefix and a .png extension. For example,
		/// DeviceImageUri("laptop") asks for "laptop" there.
		/// </summary>
		public Uri DeviceImageUri(string name) => GetImageUri(name, "Devices/", ".png");
		/// <summary>
		/// Application images use an empty folder prefix; the window icon is .ico and the header
		/// and logo images are .png.
		/// </summary>
		public Uri WindowIconUri => GetImageUri("dorroza", "", ".ico");
		public Uri LogoImageUri => GetImageUri("dorroza-logo", "", ".png");
		public Uri HeaderImageUri => GetImageUri("dorroza-header", "", ".png");
		public Uri HeaderRightImageUri => GetImageUri("dorroza-header-right", "", ".png");
		public Uri HeaderFillImageUri => GetImageUri("dorroza-header-fill", "", ".png");
		public Color IconThemeColor => s_iconThemeColor;
		public Color DarkColor => s_darkColor;
		public Color LightColor => s_lightColor;
		public Color DarkBorderColor => s_darkBorderColor;
		public Color SelectedBackgroundColor => s_selectedBackgroundColor;
		public Color SelectedForegroundColor => s_selectedForegroundColor;
		public Color DisabledControlLightColor => s_disabledControlLightColor;
		public Color DisabledControlDarkColor => s_disabledControlDarkColor;
		public Color DisabledForegroundColor => s_disabledForegroundColor;
		public Color SelectedUnfocusedColor => s_selectedUnfocusedColor;
		public Color ControlLightColor => s_controlLightColor;
		public Color ControlMediumColor => s_controlMediumColor;
		public Color ControlDarkColor => s_controlDarkColor;
		public Color ControlMouseOverColor => s_controlMouseOverColor;
		public Color ControlPressedColor => s_controlPressedColor;
		public Color GlyphColor => s_glyphColor;
	}
}

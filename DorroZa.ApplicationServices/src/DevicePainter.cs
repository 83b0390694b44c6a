/*
 * Produces device images for network diagrams from vendor image URIs, with clipart used for some
 * unknown devices. Every vendor image goes through GetBitmap, which keeps loaded bitmaps in a
 * per-instance dictionary of weak references keyed by URI. A bitmap is reused while something
 * still holds it, and reloaded once it has been collected. Icon names come from the vendor's
 * device catalogue, built from model, family and a MAC address taken from the node. The
 * port-highlighting overload copies the vendor image into a System.Drawing bitmap, paints a circle
 * at each known port position, and converts the result back to a WPF BitmapSource.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using VendorBranding;
using DorroZa.ApplicationServices.Clipart;
using Point = System.Windows.Point;
using Color = System.Drawing.Color;

namespace DorroZa.ApplicationServices
{
    /// <summary>
    /// Implementation of a device painter service.
    /// </summary>
    public class DevicePainter : IDevicePainter
    {
        #region Static members

        /// <summary>
        /// Case-insensitive model-name prefixes anchored at the start of the string. An unknown
        /// node whose model matches any of them skips clipart lookup in DrawDevice and is drawn
        /// from the vendor icon instead.
        /// </summary>
        private static readonly Regex[] s_tallarelDeviceModelPrefixes = {
            new Regex(@"^RFI(R)?\-", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase),
            new Regex(@"^RFR\-", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase),
            new Regex(@"^FDV\-", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase),
            new Regex(@"^V(iper)?\-", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase),
            new Regex(@"^L[0-9]{3}\-", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase),
            new Regex(@"^DDW\-", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase),
        };

        /// <summary>
        /// Frees the GDI bitmap handle created by Bitmap.GetHbitmap; DrawDevice with highlighted
        /// ports calls it once the WPF copy has been made.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);
        #endregion

        #region Member fields

        /// <summary>
        /// Resolved on first access only, so the vendor resource lookups and image load for these
        /// icons happen when UnknownDevice or HostDevice is first read, not at construction.
        /// </summary>
        private readonly Lazy<BitmapSource> m_unknownDevice;
        private readonly Lazy<BitmapSource> m_hostDevice;
        /// <summary>
        /// Weak references let the garbage collector reclaim bitmaps no caller still holds. A
        /// collected entry stays in the dictionary and is overwritten on the next load of the same
        /// URI.
        /// </summary>
        private readonly IDictionary<Uri, WeakReference> m_deviceBitmapCache = new Dictionary<Uri, WeakReference>();
        private readonly IVendor m_vendor;
        private readonly IService m_clipartService; 
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicePainter"/> class.
        /// </summary>
        /// <param name="vendor">Vendor information.</param>
        /// <param name="clipartService">Service for Clipart</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <paramref name="vendor"/> or <paramref name="clipartService"/> is null.
        /// </exception>
        public DevicePainter(IVendor vendor, IService clipartService)
        {
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (clipartService == null) throw new ArgumentNullException(nameof(clipartService));
            
            m_vendor = vendor;
            m_clipartService = clipartService;
            // The lambdas capture m_vendor, so it must be assigned before these Lazy values are
            // first read; it is set on the line above.
            m_unknownDevice =
                new Lazy<BitmapSource>(() => GetBitmap(m_vendor.Resources.DeviceImageUri(m_vendor.Devices.UnknownDeviceIconName)));
            m_hostDevice = new Lazy<BitmapSource>(() => GetBitmap(m_vendor.Resources.DeviceImageUri(m_vendor.Devices.HostDeviceIconName)));
        }
        #endregion

        #region IDevicePainter implementation

        /// <summary>
        /// Returns null both for a URI never loaded and for one whose bitmap has been collected, so
        /// GetBitmap treats both cases as a miss.
        /// </summary>
        private BitmapSource LookupInCache(Uri uri)
        {
            WeakReference reference;

            if (!m_deviceBitmapCache.TryGetValue(uri, out reference))
            {
                return null;
            }

            if (!reference.IsAlive)
            {
                return null;
            }

            return (BitmapSource)reference.Target;
        }

        /// <summary>
        /// Replaces any existing entry for the URI, including a dead weak reference left behind by
        /// a collected bitmap.
        /// </summary>
        private BitmapSource AddToCache(Uri uri)
        {
            var bitmap = new BitmapImage(uri);
            
            m_deviceBitmapCache[uri] = new WeakReference(bitmap);

            return bitmap;
        }

        /// <summary>
        /// Any exception while creating the image yields null rather than propagating. Callers such
        /// as DrawDevice can therefore return null for a missing or unreadable resource.
        /// </summary>
        private BitmapSource GetBitmap(Uri uri)
        {
            BitmapSource result = LookupInCache(uri);

            if (result != null)
            {
                return result;
            }

            try
            {
                return AddToCache(uri);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a drawing of the unknown device.
        /// </summary>
        public BitmapSource UnknownDevice => m_unknownDevice.Value;

        /// <summary>
        /// Gets a drawing of the host device.
        /// </summary>
        public BitmapSource HostDevice => m_hostDevice.Value;

        /// <summary>
        /// Draws a device model icon.
        /// </summary>
        /// <param name="modelName">Model name to draw.</param>
        /// <returns>A drawing of the model specified</returns>
        public BitmapSource DrawDevice(string modelName)
        {
            // No MAC address is available from a bare model name, so null is passed in its place
            // and the family is derived from the model.
            return
                GetBitmap(
                    m_vendor.Resources.DeviceImageUri(m_vendor.Devices.DeviceIconName(modelName,
                        m_vendor.Devices.ModelToFamily(modelName), null)));
        }

        /// <summary>
        /// A null model cannot match any prefix, so it counts as false and such nodes go the
        /// clipart route.
        /// </summary>
        private bool IsVelnotixDevice(IUnknownDeviceNode unknownDevice)
        {
            if (unknownDevice.Model == null)
            {
                return false;
            }

            return s_tallarelDeviceModelPrefixes.Any(prefix => prefix.IsMatch(unknownDevice.Model));
        }

        /// <summary>
        /// Draw a device in a particular node.
        /// </summary>
        /// <param name="node">The device node whose device model to draw.</param>
        /// <returns>A drawing of the device.</returns>
        public BitmapSource DrawDevice(IDeviceNode node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            var unknownDevice = node as IUnknownDeviceNode;
            // Only unknown nodes whose model matches none of the prefixes try clipart. Unknown
            // nodes with a matching model fall through to the vendor icon lookup below, like known
            // devices.
            if (unknownDevice != null && !IsVelnotixDevice(unknownDevice))
            {
                // See if we can find a clipart picture of this device
                BitmapSource clipart = m_clipartService.GetIcon(unknownDevice);

                // Fall back onto the generic device graph paper picture
                return clipart ?? UnknownDevice;
            }
                
            return GetBitmap(
                m_vendor.Resources.DeviceImageUri(GetDeviceIconName(node)));
        }

        /// <summary>
        /// Draw a a device in a particular node with the given ports highlighted.
        /// </summary>
        /// <param name="node">The device node whose device model to draw.</param>
        /// <param name="highLightedPorts">The ports to highlight:
        /// the key is the port name and the value is a boolean for whether the device is up.</param>
        /// <returns>A drawing of the device.</returns>
        public BitmapSource DrawDevice(IDeviceNode node, IDictionary<string, bool> highLightedPorts)
        {
            // Unknown nodes get no port highlighting, and the highlightedPorts argument is ignored
            // for them.
            if (node is IUnknownDeviceNode)
            {
                return DrawDevice(node);
            }

            string deviceIconName = GetDeviceIconName(node);
            Bitmap bitmap;
            using (var stream = new MemoryStream())
            {
                // The WPF image is re-encoded as PNG into memory so System.Drawing can load it as
                // an editable Bitmap.
                new PngBitmapEncoder
                {
                    Frames =
                    {
                        BitmapFrame.Create(
                            m_vendor.Resources.DeviceImageUri(deviceIconName))
                    }
                }.Save(stream);

                bitmap = new Bitmap(stream);

                Graphics graphics = Graphics.FromImage(bitmap);

                foreach (var highLightedPortAndIsUp in highLightedPorts)
                {
                    var portPosition = GetPortPosition(deviceIconName, highLightedPortAndIsUp.Key);

                    // Ports with no position in the vendor port map for this icon are skipped
                    // silently.
                    if (portPosition == null)
                    {
                        continue;
                    }

                    // Port positions are percentages of the image size. For example, X = 25 on a
                    // 200-pixel-wide bitmap gives x = 50. The 40-pixel circle is then drawn from x
                    // - 20, so it is centred on that point.
                    float x = (float)(portPosition.Value.X * bitmap.Width / 100.0);
                    float y = (float)(portPosition.Value.Y * bitmap.Height / 100.0);
                    graphics.FillEllipse(
                        new SolidBrush(highLightedPortAndIsUp.Value ? Color.GreenYellow : Color.OrangeRed),
                        x - 20,
                        y - 20,
                        40,
                        40);
                }
            }

            // The GDI handle lets Imaging build a WPF BitmapSource. The finally block frees the
            // handle even if that conversion throws.
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromWidthAndHeight(bitmap.Width, bitmap.Height));
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }
        
        /// <summary>
        /// Draw a network node
        /// </summary>
        /// <param name="networkNode">Network node</param>
        /// <returns>A drawing of the network node</returns>
        public BitmapSource DrawNode(INetworkNode networkNode)
        {
            // Any node that is not an IDorroZaNode must be an IDeviceNode, otherwise the cast
            // throws InvalidCastException.
            return networkNode is IDorroZaNode
                ? HostDevice
                : DrawDevice((IDeviceNode) networkNode);
        }

        /// <summary>
        /// Tries three spellings of the port name in turn. For example, "eth1-2" is looked up
        /// as-is, then as "1/2" after stripping "eth"/"dsl" and turning "-" into "/", and finally
        /// as "X1/2". Null is returned if the icon has no port map or no spelling is found.
        /// </summary>
        private Point? GetPortPosition(string name, string port)
        {
            IDevicePortMap portMap;

            if (!m_vendor.Devices.DevicePortMaps.TryGetValue(name, out portMap))
            {
                return null;
            }

            Point devicePortPosition;
            if (portMap.PortPositions.TryGetValue(port, out devicePortPosition))
            {
                return devicePortPosition;
            }

            port = port.Replace("eth", "")
                .Replace("dsl", "")
                .Replace("-", "/");

            if (portMap.PortPositions.TryGetValue(port, out devicePortPosition))
            {
                return devicePortPosition;
            }

            port = "X" + port;

            if (portMap.PortPositions.TryGetValue(port, out devicePortPosition))
            {
                return devicePortPosition;
            }

            return null;
        }

        private string GetDeviceIconName(IDeviceNode node)
        {
            // Prefers the LLDP chassis ID when it is a MAC address, otherwise uses the ARP-learned
            // MAC. Null is passed to DeviceIconName when neither exists.
            var macAddress = (node.ChassisId != null && node.ChassisId.Type == LldpChassisIdType.MacAddress)
                ? new MacAddress(node.ChassisId.Value)
                : node.ArpMAC;

            return m_vendor.Devices.DeviceIconName(node.Model, node.Family, macAddress != null ? macAddress.ToString() : null);
        }
        
        #endregion
    }
}

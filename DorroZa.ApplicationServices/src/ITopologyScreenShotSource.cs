/*
 * Declares taking a topology screenshot as a byte sequence, at a default DPI or at a given one.
 */
using System.Collections.Generic;

namespace DorroZa.ApplicationServices
{
    public interface ITopologyScreenShotSource
    {
        IEnumerable<byte> TakeScreenShot();
        IEnumerable<byte> TakeScreenShot(double dpi);
    }
}

/*
 * Declares blinking the power LED of the selected device, guarded by a can-blink flag.
 */
using DorroZa.Common;

namespace DorroZa.ApplicationServices
{
    public interface IPowerLedBlinkService
    {
        bool CanBlinkSelectedDevice { get; }
        void BlinkSelectedDevice();
    }
}

/*
 * Represents a fixed link rate in kilobits per second that converts to and from the services-side
 * manual rate. Two instances are equal only when both are exactly ManualLinkRate and have the same
 * speed.
 */
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class ManualLinkRate : LinkRate
    {
        public ManualLinkRate(int kiloBitSpeed)
        {
            KiloBitSpeed = kiloBitSpeed;
        }

        public int KiloBitSpeed { get; }

        public override string ToString()
        {
            // For example, a speed of 2048 displays as "2048 kbps".
            return string.Format("{0} kbps", KiloBitSpeed);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            return KiloBitSpeed == ((ManualLinkRate)obj).KiloBitSpeed;
        }

        public override int GetHashCode()
        {
            return KiloBitSpeed.GetHashCode();
        }

        public override DorroZa.Services.TaldeVik.Shdsl.LinkRate Configuration
        {
            get { return new DorroZa.Services.TaldeVik.Shdsl.ManualLinkRate { KiloBitsPerSecond = KiloBitSpeed }; }
        }

        public override bool Is(DorroZa.Services.TaldeVik.Shdsl.LinkRate linkRate)
        {
            var manualLinkRate = linkRate as DorroZa.Services.TaldeVik.Shdsl.ManualLinkRate;
            // A non-manual services rate, or null, fails the cast and gives false.
            return manualLinkRate != null && manualLinkRate.KiloBitsPerSecond == KiloBitSpeed;
        }
    }
}

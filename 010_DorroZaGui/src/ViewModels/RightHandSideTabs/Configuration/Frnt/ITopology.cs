using System;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public enum TopologyStatus
    {
        /// <summary>
        /// Ok must stay 0 and stay the only success value, because SetValidationResult treats every
        /// other value as invalid.
        /// </summary>
        Ok = 0,
        GeneralConfigError
    }

    /// <summary>
    /// Carries the failing status out of UpdateAux. No message is set, because the per-device text
    /// is the user-facing detail.
    /// </summary>
    public class TopologyException : Exception
    {
        public TopologyException(TopologyStatus status)
        {
            Status = status;
        }

        public TopologyStatus Status { get; }
    }

    public interface ITopology
    {
        bool IsValid { get; }
        event Action StatusChanged;
        string GetErrorMessage();
    }
}

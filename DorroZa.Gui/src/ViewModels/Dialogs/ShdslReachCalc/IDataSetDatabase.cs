/*
 * Returns the OxyPlot data points for one combination of cable diameter and noise environment.
 */
using System.Collections.Generic;
using OxyPlot;

namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public interface IDataSetDatabase
    {
        IEnumerable<DataPoint> GetDataPoints(CableDiameterCode cableDiameter, EnvironmentCode environment);
    }
}

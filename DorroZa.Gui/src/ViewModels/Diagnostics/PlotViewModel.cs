/*
 * Pairs an OxyPlot plot model with the controller that handles its input, so a view can bind both
 * through one object. Neither may be null, and neither can be replaced after construction.
 */
using System;
using OxyPlot;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public class PlotViewModel : IPlotViewModel
    {
        public PlotViewModel(PlotModel model, IPlotController controller)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            if (controller == null)
                throw new ArgumentNullException("controller");

            Model = model;
            Controller = controller;
        }

        public PlotModel Model { get; }
        public IPlotController Controller { get; }
    }
}

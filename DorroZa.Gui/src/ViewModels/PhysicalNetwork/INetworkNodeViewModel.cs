/*
 * Describes a node view model that is a GraphX vertex, disposable and change-notifying. It exposes
 * its node model, selection, the filter highlight, hide and dim flags, and a settable position.
 */
using System;
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight;
using GraphX.PCL.Common.Interfaces;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface INetworkNodeViewModel : IGraphXVertex, IDisposable, INotifyPropertyChanged
    {
        INetworkNode NodeModel { get; }
        string IconText { get; }

        bool IsSelected { get; set; }
        bool IsFilterHighlighted { get; }
        bool IsFilterHidden { get; }
        bool IsFilterDimmed { get; }
        bool HasHiddenNeighbor { get; }
        Point Position { get; set; }

        /// <summary>
        /// The event passes the node and a Point, so one handler can serve many nodes.
        /// </summary>
        event Action<INetworkNodeViewModel, Point> PositionChanged;
    }
}

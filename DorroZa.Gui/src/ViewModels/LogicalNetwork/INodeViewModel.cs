/*
 * Disposable GraphX vertex for one logical node: a settable position that raises PositionChanged
 * with the new point, plus read-only icon text, selection and alarm state.
 */
using System;
using System.Windows;
using GraphX.PCL.Common.Interfaces;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public interface INodeViewModel : IGraphXVertex, IDisposable
    {
        INode Model { get; }
        Point Position { get; set; }
        event Action<INodeViewModel, Point> PositionChanged;
        string IconText { get; }
        bool IsSelected { get; }
        bool HasActiveAlarms { get; }
    }
}

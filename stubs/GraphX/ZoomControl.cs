// Stands in for GraphX's ZoomControl (GraphX is not served on NuGet): a content control that scales and
// moves its content (the graph area). The mouse wheel zooms, a left drag on empty space pans, and a
// Ctrl+left drag on empty space selects an area. Zooming is not animated.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GraphX.Controls.Models;

namespace GraphX.Controls
{
    public class ZoomControl : ContentControl, INotifyPropertyChanged
    {
        private const double MinZoom = 0.01;
        private const double MaxZoom = 10;
        private readonly ScaleTransform m_scale = new ScaleTransform();
        private readonly TranslateTransform m_translate = new TranslateTransform();
        private Point? m_panStart;
        private Point? m_areaStart;

        static ZoomControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomControl), new FrameworkPropertyMetadata(typeof(ZoomControl)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<AreaSelectedEventArgs> AreaSelected;

        /// <summary>Kept for callers that ask for animated zooming; this stand-in zooms at once.</summary>
        public bool IsAnimationEnabled { get; set; }

        private double Zoom => m_scale.ScaleX;

        /// <summary>The part of the content shown, in content coordinates.</summary>
        public Rect Viewport => ToContentRectangle(new Rect(0, 0, ActualWidth, ActualHeight));

        /// <summary>Converts a rectangle in this control's coordinates to content coordinates.</summary>
        public Rect ToContentRectangle(Rect rect)
        {
            return new Rect((rect.X - m_translate.X) / Zoom, (rect.Y - m_translate.Y) / Zoom, rect.Width / Zoom, rect.Height / Zoom);
        }

        /// <summary>Shows the whole graph, centred, at most at its natural size.</summary>
        public void ZoomToFill()
        {
            var bounds = (Content as GraphAreaBase)?.ContentBounds() ?? Rect.Empty;
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            var zoom = Math.Min(1, Math.Min(ActualWidth / bounds.Width, ActualHeight / bounds.Height));
            SetView(zoom, bounds);
        }

        /// <summary>Shows the given content rectangle, as large as fits and centred.</summary>
        public void ZoomToContent(Rect rect, bool animate = true)
        {
            if (rect.IsEmpty || rect.Width <= 0 || rect.Height <= 0 || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            SetView(Math.Min(ActualWidth / rect.Width, ActualHeight / rect.Height), rect);
        }

        private void SetView(double zoom, Rect centredRect)
        {
            zoom = Math.Max(MinZoom, Math.Min(MaxZoom, zoom));
            m_scale.ScaleX = m_scale.ScaleY = zoom;
            m_translate.X = (ActualWidth - centredRect.Width * zoom) / 2 - centredRect.X * zoom;
            m_translate.Y = (ActualHeight - centredRect.Height * zoom) / 2 - centredRect.Y * zoom;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (oldContent is UIElement oldElement)
                oldElement.RenderTransform = Transform.Identity;
            if (newContent is UIElement newElement)
                newElement.RenderTransform = new TransformGroup { Children = { m_scale, m_translate } };
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            var mouse = e.GetPosition(this);
            var contentPoint = ToContentRectangle(new Rect(mouse, new Size())).TopLeft;
            var zoom = Math.Max(MinZoom, Math.Min(MaxZoom, Zoom * (e.Delta > 0 ? 1.2 : 1 / 1.2)));
            m_scale.ScaleX = m_scale.ScaleY = zoom;
            // The content point under the mouse stays under it.
            m_translate.X = mouse.X - contentPoint.X * zoom;
            m_translate.Y = mouse.Y - contentPoint.Y * zoom;
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled || !CaptureMouse())
                return;
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                m_areaStart = e.GetPosition(this);
            else
                m_panStart = e.GetPosition(this) - new Vector(m_translate.X, m_translate.Y);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_panStart == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var offset = e.GetPosition(this) - m_panStart.Value;
            m_translate.X = offset.X;
            m_translate.Y = offset.Y;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (m_areaStart != null)
                AreaSelected?.Invoke(this, new AreaSelectedEventArgs(ToContentRectangle(new Rect(m_areaStart.Value, e.GetPosition(this)))));
            m_areaStart = null;
            m_panStart = null;
            ReleaseMouseCapture();
        }
    }
}

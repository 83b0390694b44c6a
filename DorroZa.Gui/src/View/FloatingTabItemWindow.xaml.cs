/*
 * Detaches a tab item from its tab control and shows the tab's content in a window of its own,
 * then puts it back when the window closes. The constructor restores the placement stored under
 * the tab's WindowSettingId, or else sizes the window from the content's last size in the tab. It
 * also saves the content's margin and DataContext binding, removes the tab and moves the content
 * into the window. While the window is open, the handlers write its location, size and maximized
 * state back to the same setting. The OnClosed override reverses the move: content, margin, tab
 * and binding are all restored.
 */
using Microsoft.Practices.ServiceLocation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.Controls;
using DorroZa.Gui.ViewModels;
using WinFormsScreen = System.Windows.Forms.Screen;
using WinFormsRectangle = System.Drawing.Rectangle;

namespace DorroZa.Gui.View
{
    /// <summary>
    /// The window with the docked tab item detached from it's original tabcontrol and running by itself.
    /// </summary>
    public partial class FloatingTabItemWindow : Window
    {
        private readonly TabControl m_originalTabControl;
        private readonly DockedTabItem m_originalTabItem;
        /// <summary>
        /// The margin the content had inside the tab. The window replaces it with 4 on every side,
        /// and OnClosed puts this value back.
        /// </summary>
        private readonly Thickness m_originalMargin;
        /// <summary>
        /// The content's DataContext binding, or null when it has none. The constructor sets
        /// DataContext as a local value, which replaces the binding, so OnClosed reapplies the
        /// saved binding.
        /// </summary>
        private readonly Binding m_originalDataContextBinding;

        public FloatingTabItemWindow(TabControl originalTabControl, DockedTabItem originalTabItem)
        {
            InitializeComponent();
            SetWindowIcon();
            m_originalTabControl = originalTabControl;
            m_originalTabItem = originalTabItem;
            // The content is captured before the tab's Content is cleared. Content that is not a
            // FrameworkElement still moves to the window, but the margin, size and DataContext
            // steps are skipped for it.
            object originalTabItemContent = originalTabItem.Content;
            FrameworkElement content = originalTabItemContent as FrameworkElement;
            bool hasPerviousWindowSetting = false;
            // WindowSetting is null when the tab has no id or when its stored entry lacks any
            // value. Such tabs fall through to sizing from the content.
            if (WindowSetting != null)
            {
                // A stored maximized state wins; the stored location and size are not applied in
                // that case.
                if (WindowSetting.IsMaximized.HasValue && WindowSetting.IsMaximized.Value)
                {
                    WindowState = WindowState.Maximized;
                    hasPerviousWindowSetting = true;
                }
                else
                {
                    if (WindowSetting.Location.HasValue)
                    {
                        WindowStartupLocation = WindowStartupLocation.Manual;
                        Top = WindowSetting.Location.Value.Y;
                        Left = WindowSetting.Location.Value.X;
                        hasPerviousWindowSetting = true;
                    }
                    if (WindowSetting.Size.HasValue)
                    {
                        Width = WindowSetting.Size.Value.Width;
                        Height = WindowSetting.Size.Value.Height;
                        hasPerviousWindowSetting = true;
                    }
                }
                WindowSetting.IsDetached = true;
            }
            Size? lastKnowSizeOriginalTabItemContent = null;
            // The content's size is taken only when nothing was restored, and before the content
            // leaves the tab, while ActualWidth and ActualHeight still reflect the tab's layout.
            if (!hasPerviousWindowSetting)
            {
                if (content != null)
                {
                    lastKnowSizeOriginalTabItemContent = new Size(content.ActualWidth, content.ActualHeight);
                }
            }
            if (content != null)
                m_originalMargin = content.Margin;
            if (content != null)
                m_originalDataContextBinding = BindingOperations.GetBinding(content, DataContextProperty);
            // Captures the effective DataContext, inherited or not, before the content is
            // reparented, because the new parent changes what it would inherit.
            object originalDataContext = content?.DataContext;
            // The tab's Content is cleared before the window takes the content, because a WPF
            // element can have only one logical parent at a time.
            originalTabItem.Content = null;
            originalTabControl.Items.Remove(originalTabItem);
            if (content != null)
                content.Margin = new Thickness(4.0);
            Content = originalTabItemContent;
            // Pins the previous DataContext as a local value so the content sees the same data
            // inside the window.
            if (content != null)
                content.DataContext = originalDataContext;

            if (hasPerviousWindowSetting)
            {
                // A stored location may lie partly or wholly outside the current monitors, so it
                // is checked against their working areas.
                this.EnsureVisible();
            }
            else
            {
                if (lastKnowSizeOriginalTabItemContent.HasValue)
                {
                    // The window size is the content size plus frame and caption. Example: with
                    // content 600 by 400, a border of 4 and a small caption of 20, the height is 4
                    // + 20 + 400 = 424 and the width is 4 * 2 + 600 = 608.
                    Height = (SystemParameters.ResizeFrameHorizontalBorderHeight + SystemParameters.SmallCaptionHeight) +
                             lastKnowSizeOriginalTabItemContent.Value.Height;
                    Width = (SystemParameters.ResizeFrameVerticalBorderWidth * 2.0) +
                            lastKnowSizeOriginalTabItemContent.Value.Width;
                }
            }
            // Each minimum adds the frame and caption, the content's own minimum, two of its
            // margins (4 each here) and a fixed extra of 16 for height and 8 for width.
            if (content != null)
            {
                //Add a small fudge factor of 16
                MinHeight = (SystemParameters.ResizeFrameHorizontalBorderHeight + SystemParameters.SmallCaptionHeight) + content.MinHeight
                    + content.Margin.Left + content.Margin.Right + 16.0;
                //Add a small fudge factor of 8
                MinWidth = (SystemParameters.ResizeFrameVerticalBorderWidth * 2.0) + content.MinWidth
                           + content.Margin.Top + content.Margin.Bottom + 8.0;
            }
        }

        /// <summary>
        /// Resolves the settings through the service locator on every read and returns the stored
        /// entry only when it is complete. Only the constructor reads it.
        /// </summary>
        private WindowSetting WindowSetting
        {
            get
            {
                IAppSettings appSettings = ServiceLocator.Current.GetInstance<IAppSettings>();
                return m_originalTabItem.WindowSettingId != null && appSettings.WindowSettings[m_originalTabItem.WindowSettingId].HasAllValues
                    ? appSettings.WindowSettings[m_originalTabItem.WindowSettingId]
                    : null;
            }
        }
        private void SetWindowIcon()
        {
            Icon = ServiceLocator.Current.GetInstance<ResourcesViewModel>().MultiWindowIcon;
        }

        /// <summary>
        /// Reverses the constructor. The window's Content is cleared before the tab item takes the
        /// content, because an element has one logical parent. The tab is appended at the end of
        /// Items and selected. The saved binding is applied last, which replaces the DataContext
        /// set as a local value in the constructor.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            object content = Content;
            FrameworkElement frameworkElement = content as FrameworkElement;
            Content = null;
            m_originalTabItem.Content = content;
            if (frameworkElement != null)
                ((FrameworkElement)m_originalTabItem.Content).Margin = m_originalMargin;
            m_originalTabControl.Items.Add(m_originalTabItem);
            m_originalTabControl.SelectedItem = m_originalTabItem;
            if (frameworkElement != null && m_originalDataContextBinding != null)
                BindingOperations.SetBinding(frameworkElement, FrameworkElement.DataContextProperty, m_originalDataContextBinding);
            base.OnClosed(e);
        }

        private void UpdateLocationInAppSettings()
        {
            // Location is recorded only in the Normal state, so the coordinates of a maximized or
            // minimized window never overwrite the placement to restore.
            if (WindowState == WindowState.Normal)
                WindowSettingForUpdate.Location = new Point(Left, Top);
        }
        private void OnLocationChanged(object sender, System.EventArgs e)
        {
            // Tabs without a WindowSettingId keep no placement, so all the handlers do nothing for
            // them.
            if (m_originalTabItem.WindowSettingId != null)
                UpdateLocationInAppSettings();
        }
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_originalTabItem.WindowSettingId != null)
                UpdateSizeInAppSettings();
        }
        private void UpdateSizeInAppSettings()
        {
            if (WindowState == WindowState.Normal)
                WindowSettingForUpdate.Size = new Size(ActualWidth, ActualHeight);
        }
        /// <summary>
        /// Unlike WindowSetting, this does not require the entry to have all values, so an
        /// incomplete entry can be filled in step by step.
        /// </summary>
        private WindowSetting WindowSettingForUpdate
        {
            get
            {
                IAppSettings appSettings = ServiceLocator.Current.GetInstance<IAppSettings>();
                return appSettings.WindowSettings[m_originalTabItem.WindowSettingId];
            }
        }
        private void OnWindowStateChanged(object sender, System.EventArgs e)
        {
            if (m_originalTabItem.WindowSettingId != null)
                UpdateIsMaximizedInAppSettings();
        }
        private void UpdateIsMaximizedInAppSettings()
        {
            // Any state other than Maximized, including Minimized, is stored as false.
            WindowSettingForUpdate.IsMaximized = WindowState == WindowState.Maximized;
        }
        /// <summary>
        /// Writes the final state on close. If the window closes maximized, location and size are
        /// skipped, so the last Normal placement is kept.
        /// </summary>
        private void OnClosed(object sender, System.EventArgs e)
        {
            if (m_originalTabItem.WindowSettingId != null)
            {
                UpdateIsMaximizedInAppSettings();
                UpdateLocationInAppSettings();
                UpdateSizeInAppSettings();
            }
        }

        /// <summary>
        /// Uses the first screen, in AllScreens order, whose working area intersects the window. If
        /// less than a fifth of the width is visible, the window moves to x 0 or flush with the
        /// right edge. Example: at width 1000, 199 visible pixels trigger the move and 200 do not.
        /// Any vertical clipping moves it to y 0 or flush with the bottom. Both checks use the
        /// overlap measured before any move. If no screen intersects, the window is placed at a 10%
        /// inset of the primary working area at 80% of its size, then maximized.
        /// </summary>
        private void EnsureVisible()
        {
            //Let's find out on which monitor we are first
            foreach (WinFormsScreen screen in WinFormsScreen.AllScreens)
            {
                WinFormsRectangle workingArea = screen.WorkingArea;
                WinFormsRectangle windowRect = new WinFormsRectangle((int)Left, (int)Top, (int)Width, (int)Height);
                if (windowRect.IntersectsWith(workingArea))
                {
                    //Ok we found our screen, let's see how much visible it is
                    WinFormsRectangle visibleRect = WinFormsRectangle.Intersect(windowRect, workingArea);
                    if (visibleRect.Width < windowRect.Width/5)
                    {
                        //We are mostly out of the screen so let's return it to the working area just a bit more to the left)
                        if (windowRect.Left < workingArea.Left)
                        {
                            windowRect = new WinFormsRectangle(new System.Drawing.Point(0, windowRect.Top), windowRect.Size);
                        }
                        else
                        {
                            windowRect = new WinFormsRectangle(new System.Drawing.Point(workingArea.Right - windowRect.Width, windowRect.Top), windowRect.Size);
                        }
                    }
                    if (visibleRect.Height < windowRect.Height)
                    {
                        //Check the vertical position
                        if (windowRect.Top < workingArea.Top)
                        {
                            windowRect = new System.Drawing.Rectangle(new System.Drawing.Point(windowRect.Left, 0), windowRect.Size);
                        }
                        else
                        {
                            windowRect = new System.Drawing.Rectangle(new System.Drawing.Point(windowRect.Left, workingArea.Bottom - windowRect.Height), windowRect.Size);
                        }
                    }
                    Left = windowRect.Left;
                    Top = windowRect.Top;
                    Width = windowRect.Width;
                    Height = windowRect.Height;
                    return;
                }
            }
            Top = WinFormsScreen.PrimaryScreen.WorkingArea.Top + WinFormsScreen.PrimaryScreen.WorkingArea.Height / 10;
            Left = WinFormsScreen.PrimaryScreen.WorkingArea.Left + WinFormsScreen.PrimaryScreen.WorkingArea.Width / 10;
            Width = WinFormsScreen.PrimaryScreen.WorkingArea.Width - WinFormsScreen.PrimaryScreen.WorkingArea.Width / 5;
            Height = WinFormsScreen.PrimaryScreen.WorkingArea.Height - WinFormsScreen.PrimaryScreen.WorkingArea.Height / 5;
            WindowState = WindowState.Maximized;
        }
    }
}

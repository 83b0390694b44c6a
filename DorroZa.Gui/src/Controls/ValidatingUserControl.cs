/*
 * Tracks the validation errors raised by child controls and exposes ChildrenAreValid, which
 * ignores errors on controls that are disabled or not Visible. ErrorHandler receives the
 * Validation.Error events that bubble up to this control and records each error with its source
 * control. It also subscribes to that control's enabled, visibility and Unloaded changes, so the
 * property can be announced again when an error starts or stops counting. PropertyChanged for
 * ChildrenAreValid is raised on transitions caused by adding or removing errors, and whenever a
 * tracked control changes its enabled state or visibility, or unloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorroZa.Gui.Controls
{
    public class ValidatingUserControl : UserControl, INotifyPropertyChanged
    {
        public ValidatingUserControl()
        {
            Validation.AddErrorHandler(this, ErrorHandler);
        }

        /// <summary>
        /// Maps each current error to the control that raised it. The control is null when the
        /// error's source is not a Control.
        /// </summary>
        readonly IDictionary<ValidationError, Control> m_tentativeErrors = new Dictionary<ValidationError, Control>();

        private void ErrorHandler(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                if (!m_tentativeErrors.ContainsKey(e.Error))
                {
                    var oldChildrenAreValid = ChildrenAreValid;
                    var control = e.OriginalSource as Control;
                    m_tentativeErrors.Add(e.Error, control);
                    if (control != null)
                    {
                        control.IsEnabledChanged += OnControlIsEnabledChanged;
                        control.IsVisibleChanged += OnControlIsVisibleChanged;
                        control.Unloaded += OnControlUnloaded;
                    }
                    // Notifies only on the valid-to-invalid transition; an error on a disabled
                    // control leaves the state valid, so no event is raised.
                    if (oldChildrenAreValid && !ChildrenAreValid) OnPropertyChanged("ChildrenAreValid");
                }
            }
            else
            {
                Control control;
                if (m_tentativeErrors.TryGetValue(e.Error, out control))
                {
                    // Captured before the removal, so the notification below fires
                    // only when the removal makes the panel valid.
                    var oldChildrenWereInvalid = !ChildrenAreValid;
                    m_tentativeErrors.Remove(e.Error);
                    if (control != null)
                    {
                        control.IsEnabledChanged -= OnControlIsEnabledChanged;
                        control.IsVisibleChanged -= OnControlIsVisibleChanged;
                    }
                    if (oldChildrenWereInvalid && ChildrenAreValid) OnPropertyChanged("ChildrenAreValid");
                }
            }
            // Marks the event handled so it stops bubbling past this control.
            e.Handled = true;
        }

        private void OnControlIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnPropertyChanged("ChildrenAreValid");
        }

        private void OnControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnPropertyChanged("ChildrenAreValid");
        }

        public bool ChildrenAreValid
        {
            get
            {
                // An error with a null control always counts. For example, one error on a disabled
                // TextBox yields true, while enabling that TextBox makes the result false.
                return m_tentativeErrors.Count == 0
                       || !m_tentativeErrors.Any(kvp => kvp.Value == null || (kvp.Value.IsEnabled && kvp.Value.Visibility == Visibility.Visible));
            }
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Drops every error raised by the unloaded control and unsubscribes from it, then
            // notifies unconditionally.
            var errorsToRemove = m_tentativeErrors.Where(kvp => kvp.Value == sender).Select(kvp => kvp.Key).ToList();
            if (errorsToRemove.Any())
            {
                foreach (var error in errorsToRemove)
                {
                    m_tentativeErrors[error].IsVisibleChanged -= OnControlIsVisibleChanged;
                    m_tentativeErrors[error].IsEnabledChanged -= OnControlIsEnabledChanged;
                    m_tentativeErrors[error].Unloaded -= OnControlUnloaded;
                    m_tentativeErrors.Remove(error);
                }

                OnPropertyChanged("ChildrenAreValid");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

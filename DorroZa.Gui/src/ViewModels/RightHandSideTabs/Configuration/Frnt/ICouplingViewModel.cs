/*
 * Edits coupling settings for one port. A coupling has an Available flag, a RiCo flag and a
 * numeric priority. The priority command can run only when both flags are true. Turning Available
 * off also clears RiCo. Each setter ignores writes of the current value. On a real change, the
 * setter re-announces PriorityCommand so bound controls re-check CanPriority, then raises its own
 * notification, and RiCo and Priority also fire their change events. The factory hands one dialog
 * service to every coupling it creates.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt
{
    public interface ICouplingViewModel
    {
        event EventHandler<EventArgs> RiCoChanged;
        event EventHandler<EventArgs> PriorityChanged;

        IPortViewModel Port { get; }
        bool RiCo { get; set; }
        bool Available { get; set; }
        ICommand PriorityCommand { get; }
        int Priority { get; set; }
    }

    public class CouplingViewModel : WeViewModelBase, ICouplingViewModel
    {
        private readonly IDialogService m_dialogService;
        private bool m_available;
        private bool m_riCo;
        private int m_priority;

        public CouplingViewModel(IPortViewModel port, IDialogService dialogService)
        {
            if (port == null) throw new ArgumentNullException(nameof(port));
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));

            m_dialogService = dialogService;
            Port = port;
            // m_priority starts at 0, so assigning 128 goes through the full setter and
            // PriorityChanged fires, though nothing can be subscribed yet.
            Priority = 128;
        }

        public IPortViewModel Port { get; }

        public event EventHandler<EventArgs> RiCoChanged;

        public bool RiCo
        {
            get { return m_riCo; }
            set
            {
                if (m_riCo == value) return;

                m_riCo = value;
                RaisePropertyChanged(nameof(PriorityCommand));
                RaisePropertyChanged(nameof(RiCo));
                RiCoChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Available
        {
            get { return m_available; }
            set
            {
                if (m_available == value) return;

                m_available = value;
                RaisePropertyChanged(nameof(PriorityCommand));
                RaisePropertyChanged(nameof(Available));
                // Clearing Available goes through the RiCo setter, so RiCoChanged fires as well
                // whenever RiCo was true.
                if (!value) RiCo = false;
            }
        }

        public ICommand PriorityCommand => new RelayCommand(DoPriority, CanPriority);

        private bool CanPriority()
        {
            return (Available && RiCo);
        }


        private void DoPriority()
        {
            // The dialog is pre-filled with the current priority, formatted in the invariant
            // culture. The validator accepts only whole numbers from 0 to 10000 inclusive, so
            // "10001" or "-1" is rejected.
            var result = m_dialogService.TextInputDialog("Priority", Priority.ToString(System.Globalization.CultureInfo.InvariantCulture), s =>
            {
                int i;
                return int.TryParse(s, out i) && i >= 0 && i <= 10000;
            });
            // A null result means the dialog produced no value, and the priority is left
            // unchanged. int.Parse depends on the validator having accepted the text.
            if (result != null)
            {
                Priority = int.Parse(result);
            }
        }

        public event EventHandler<EventArgs> PriorityChanged;

        public int Priority
        {
            get { return m_priority; }
            set
            {
                if (value == m_priority) return;
                m_priority = value;

                RaisePropertyChanged(nameof(PriorityCommand));
                RaisePropertyChanged(nameof(Priority));
                PriorityChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class CouplingViewModelFactory : ICouplingViewModelFactory
    {
        private readonly IDialogService m_dialogService;

        public CouplingViewModelFactory(IDialogService dialogService)
        {
            if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
            m_dialogService = dialogService;
        }

        /// <summary>
        /// Each call returns a new view model. A null port throws ArgumentNullException from the
        /// CouplingViewModel constructor.
        /// </summary>
        public ICouplingViewModel Create(IPortViewModel port)
        {
            return new CouplingViewModel(port, m_dialogService);
        }
    }
}

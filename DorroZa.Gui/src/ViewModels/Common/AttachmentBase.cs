/*
 * Wraps an Attachment service object for display, exposing its file name, type, path and an Open
 * command. The command calls the attachment's own Open and then a subclass hook. Any exception
 * from either is shown to the user as an error dialog and does not propagate.
 */
using System;
using GalaSoft.MvvmLight.CommandWpf;
using System.IO;
using System.Windows;
using System.Windows.Input;
using DorroZa.ApplicationServices;

namespace DorroZa.Gui.ViewModels.Common
{
    public abstract class AttachmentBase : WeViewModelBase, IAttachment
    {
        private readonly IDialogService m_dialogService;
        private bool m_isSelected;

        /// <summary>
        /// Both arguments are required. The attachment becomes ServiceDto and stays fixed for the
        /// object's life.
        /// </summary>
        protected AttachmentBase(Attachment attachment, IDialogService dialogService)
        {
            if (attachment == null) throw new ArgumentNullException("attachment");
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            ServiceDto = attachment;
            m_dialogService = dialogService;
            Open = new RelayCommand(DoOpen);
        }

        /// <summary>
        /// Derived on every read from FullPath, so C:\docs\report.pdf yields report.pdf.
        /// </summary>
        public string Filename { get { return Path.GetFileName(ServiceDto.FullPath); } }
        public string Type { get { return ServiceDto.Type; } }
        public string FullPath { get { return ServiceDto.FullPath; } }

        public bool IsSelected
        {
            set
            {
                if (m_isSelected == value) return;
                m_isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
            get { return m_isSelected; }
        }

        public Attachment ServiceDto { get; }

        public ICommand Open { get; }

        /// <summary>
        /// OnSuccessfulOpen runs only if Open returns normally; an exception from either one is
        /// caught here and its message shown in an OK dialog.
        /// </summary>
        private void DoOpen()
        {
            try
            {
                ServiceDto.Open();
                OnSuccessfulOpen();
            }
            catch (Exception e)
            {
                m_dialogService.MessageBox(string.Format("Failed to open attachment: {0}", e.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        protected abstract void OnSuccessfulOpen();
    }
}

/*
 * Backs the project attachments tab. It keeps an observable list of attachment view models for the
 * currently open project and offers import, export and remove commands, along with file drag and
 * drop. The list is rebuilt whenever the open project changes. After that, the attachments
 * service's added and removed events keep it in step, filtered to the current project. The
 * commands never edit the list themselves; it changes only when the service raises those events.
 * Service failures are shown as error message boxes instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Gui.Behaviours;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.BottomTabs.ProjectAttachments
{
	public class ViewModel : WeViewModelBase, IDropTarget, IDragSource, IViewModel
	{
		readonly IDialogService m_dialogService;
		readonly IFileSystemService m_fileSystemService;
		readonly IProjectAttachments m_projectAttachments;
		ObservableCollection<IAttachment> m_attachments;
		IProject m_project;

		public ViewModel(IGlobalState globalState, IDialogService dialogService, IFileSystemService fileSystemService,
		                 IProjectAttachments projectAttachments)
		{
			if (globalState == null) throw new ArgumentNullException("globalState");
			if (dialogService == null) throw new ArgumentNullException("dialogService");
			if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
			if (projectAttachments == null) throw new ArgumentNullException("projectAttachments");

			m_dialogService = dialogService;
			m_fileSystemService = fileSystemService;
			m_projectAttachments = projectAttachments;
			globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
			m_project = globalState.CurrentlyOpenProject;

			// m_project must already be set here, because MakeAttachmentsCollection and
			// MakeAttachment read the field rather than only the argument.
			UpdateAttachmentsCollection(m_project);

			Import = new RelayCommand(DoImport);
			RemoveSelected = new RelayCommand(DoRemoveSelected, CanRemoveSelected);
			Export = new RelayCommand(DoExport, CanExport);

			m_projectAttachments.AttachmentAdded += OnAttachmentAdded;
			m_projectAttachments.AttachmentRemoved += OnAttachmentRemoved;
		}

		void OnProjectChanged(IProject project)
		{
			// The field is assigned before rebuilding for the same reason: the rebuild and every
			// new item read m_project.
			m_project = project;
			UpdateAttachmentsCollection(project);
		}

		public ObservableCollection<IAttachment> Attachments
		{
			get { return m_attachments; }
			private set
			{
				// This is reference equality on the collection, so each rebuilt collection, even
				// an empty one, raises the notification.
				if(Equals(Attachments, value))
					return;
				m_attachments = value;
				RaisePropertyChanged("Attachments");
			}
		}

		void OnAttachmentAdded(IProject project, Attachment attachment)
		{
			// Events for other projects are ignored, and the new item is bound to m_project.
			if (m_project == project)
				m_attachments.Add(MakeAttachment(attachment));
		}

		void OnAttachmentRemoved(IProject project, Attachment attachment)
		{
			if (m_project == project)
			{
				var attachmentToRemove = m_attachments.FirstOrDefault(a =>
					string.Equals(a.ServiceDto.FullPath, attachment.FullPath, StringComparison.OrdinalIgnoreCase));
				if (attachmentToRemove != null)
					m_attachments.Remove(attachmentToRemove);
			}
		}

		public ICommand Import { get; }

		public ICommand Export { get; }

		public ICommand RemoveSelected { get; }

		/// <summary>
		/// Enables RemoveSelected only while at least one item is selected.
		/// </summary>
		bool CanRemoveSelected() { return m_attachments.Any(a => a.IsSelected); }
		void DoRemoveSelected()
		{
			// The selection is snapshotted so the loop does not enumerate m_attachments, which the
			// removal events can change.
			IAttachment[] selectedAttachments = m_attachments.Where(a => a.IsSelected).ToArray();
			// With two selected, the text reads "attachments, they are erased"; with one,
			// "attachment, it is erased". No is the default button.
			MessageBoxResult result = m_dialogService.MessageBox(string.Format(
			    "By removing the selected attachment{0}, {1} erased and cannot be undone." + "\r\n" +
			    "Do you want to remove selected attachment{0}?",
			    selectedAttachments.Length > 1 ? "s" : "",
			    selectedAttachments.Length > 1 ? "they are" : "it is"), "Confirm",
			    MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Warning);

			if (result != MessageBoxResult.Yes)
				return;

			// Each removal is tried on its own, so a failure shows an error naming that file and
			// the rest still proceed.
			foreach (IAttachment attachment in selectedAttachments)
			{
				try
				{
					m_projectAttachments.Remove(m_project, attachment.ServiceDto);
				}
				catch (Exception e)
				{
					m_dialogService.MessageBox(string.Format("Failed to remove {0}: {1}", attachment.Filename, e.Message), "Error",
					                           MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		void DoImport()
		{
			string importFilePath = m_dialogService.OpenFileDialog();
			// A null path ends the import with nothing changed.
			if(importFilePath == null)
				return;
			DoImportFiles(new[] {importFilePath});
		}

		void DoExport()
		{
			// Single throws unless exactly one item is selected, which CanExport enforces before
			// the command can run.
			IAttachment attachment = m_attachments.Single(a => a.IsSelected);
			string saveFilePath = m_dialogService.SaveFileDialog(fileName: attachment.Filename);
			if(saveFilePath == null)
				return;

			// Any copy failure becomes an error box naming the attachment instead of escaping the
			// command.
			try
			{
				m_fileSystemService.Copy(attachment.FullPath, saveFilePath, true);
			}
			catch (Exception e)
			{
				m_dialogService.MessageBox(string.Format("Failed to export {0}: {1}", attachment.Filename, e.Message), "Error", 
						MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		bool CanExport() { return m_attachments.Count(a => a.IsSelected) == 1; }
		ProjectAttachment MakeAttachment(Attachment serviceDto) { return new ProjectAttachment(serviceDto, m_dialogService, m_project); }

		void UpdateAttachmentsCollection(IProject project)
		{
			Attachments = MakeAttachmentsCollection(project);
		}

		ObservableCollection<IAttachment> MakeAttachmentsCollection(IProject project)
		{
			if(project == null) return new ObservableCollection<IAttachment>();

			try
			{
				return new ObservableCollection<IAttachment>(m_projectAttachments.GetAttachments(m_project).Select(MakeAttachment));
			}
			catch
			{
				// Any exception while reading ends in an empty list after the message, so the tab
				// always has a collection to bind.
				m_dialogService.MessageBox("Failed to read attachments.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return new ObservableCollection<IAttachment>();
			}
		}

		bool IDropTarget.AcceptsDrop(IDataObject dataObject)
		{
			// A drop is accepted only if at least one dropped path passes FileExists.
			if(!dataObject.GetDataPresent(DataFormats.FileDrop))
				return false;

			string[] dropFilePaths = (string[]) dataObject.GetData(DataFormats.FileDrop);
			return dropFilePaths.Any(filePath => m_fileSystemService.FileExists(filePath));
		}

		void IDropTarget.Drop(IDataObject dataObject)
		{
			string[] dropFilePaths = (string[]) dataObject.GetData(DataFormats.FileDrop);
			// Paths failing FileExists are dropped silently before import.
			DoImportFiles(dropFilePaths.Where(filePath => m_fileSystemService.FileExists(filePath)).ToArray());
		}

		void DoImportFiles(string[] filePaths)
		{
			// Clashes are found by file name alone, so importing D:\x\r.pdf when r.pdf is already
			// attached counts as one.
			string[] fileNamesAlreadyPresent = filePaths.Select(Path.GetFileName).Where(fileName => m_projectAttachments.HasAttachment(m_project, fileName)).ToArray();
			if (fileNamesAlreadyPresent.Any())
			{
				// A single clash names the file, while several are listed as bullet lines.
				// Declining cancels the whole batch, not just the clashing files.
				MessageBoxResult result = m_dialogService.MessageBox(
					fileNamesAlreadyPresent.Length == 1
						? string.Format("There is already an attachment with the name {0}." + "\r\n" +
							"Would you like to overwrite it?",
						                fileNamesAlreadyPresent[0])
						: string.Format("The following attachments are already present:\r\n" + "  * {0}" + "\r\n\r\n" +
						                "Would you like to overwrite them?", string.Join("\r\n  * ", fileNamesAlreadyPresent)),
					"Confirm",
					MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question);
				if (result != MessageBoxResult.Yes)
					return;
			}

			try
			{
				foreach (string filePath in filePaths)
				{
					// The overwrite flag is checked again per file, so only names already attached
					// are imported with it set. The first exception stops the remaining files.
					m_projectAttachments.Import(m_project, filePath, m_projectAttachments.HasAttachment(m_project, Path.GetFileName(filePath)));
				}
			}
			catch (Exception e)
			{
				m_dialogService.MessageBox(string.Format("Failed to import files: {0}", e.Message), "Error", MessageBoxButton.OK,
				                           MessageBoxImage.Error);
			}
		}

		IDataObject IDragSource.DragData
		{
			get
			{
				var filePaths = m_attachments.Where(a => a.IsSelected).Select(a => a.FullPath).ToArray();
				// Null means there is nothing to drag when no item is selected.
				if(filePaths.Length == 0)
					return null;

				return new DataObject(DataFormats.FileDrop, filePaths);
			}
		}
	}
}

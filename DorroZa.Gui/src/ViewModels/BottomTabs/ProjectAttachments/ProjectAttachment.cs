/*
 * Wraps an attachment for the project attachments tab so that when the base class reports a
 * successful open, the owning project is marked dirty; a project is required.
 */
using System;
using DorroZa.ApplicationServices;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.BottomTabs.ProjectAttachments
{
	public class ProjectAttachment : AttachmentBase
	{
		readonly IProject m_project;

		public ProjectAttachment(Attachment attachment, IDialogService dialogService, IProject project)
			: base(attachment, dialogService)
		{
			if(project == null) throw new ArgumentNullException("project");
			m_project = project;
		}

		protected override void OnSuccessfulOpen()
		{
			m_project.IsDirty = true;
		}
	}
}

/*
 * Moves data from an older per-user application data folder into the current project layout. Each
 * old .proj file becomes a new project: its working directory receives the file as Project.xml
 * plus a copy of the old configuration backups, and the project is saved as an archive in the
 * default project archive folder before the old file is deleted. An old projects folder left
 * without files is then removed. Afterwards the old configuration backups folder is copied under
 * the Personal special folder and deleted. That last step must follow the project loop, because
 * every project copies backups from that same folder.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using VendorBranding;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Models;

namespace DorroZa.DataAccess.Projects.Service
{
	public class MigrationService : IMigrationService
	{
		public MigrationService(IAppSettings appSettings, IFileSystemService fileSystemService, ILog log, IGuidProvider guidProvider, IVendor vendor, IProjectService projectService)
		{
			if (appSettings == null) throw new ArgumentNullException("appSettings");
			if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
			if (log == null) throw new ArgumentNullException("log");
			if (guidProvider == null) throw new ArgumentNullException("guidProvider");
			if (vendor == null) throw new ArgumentNullException("vendor");
			if (projectService == null) throw new ArgumentNullException("projectService");

			m_appSettings = appSettings;
			m_fileSystemService = fileSystemService;
			m_log = log;
			m_guidProvider = guidProvider;
			m_vendor = vendor;
			m_projectService = projectService;
		}

		public void MigrateProjectFiles()
		{
			var oldProjectFilesDir = Path.Combine(OldProductApplicationDataFolder, "Projects");
			if (m_fileSystemService.DirectoryExists(oldProjectFilesDir))
			{
				//don't change in lazy evaluation, we need this list NOW
				var oldProjectFiles = m_fileSystemService.EnumerateFiles(oldProjectFilesDir, "*.proj").ToArray();
				// The list is taken up front because MigrateProjectFile deletes files from this
				// directory while the loop runs.
				foreach (var oldProjectFile in oldProjectFiles)
				{
					try
					{
						// A failure on one file is logged and the loop continues with the rest.
						// The failed file stays in place, which keeps the folder from being
						// removed below.
						MigrateProjectFile(oldProjectFile, HasCopyAlready(oldProjectFile));
					}
					catch (Exception ex)
					{
						m_log.Error("Failed to migrate project file " + Path.GetFileName(oldProjectFile), ex);
					}
				}

				// A file of any extension left behind, including a .proj whose migration failed,
				// keeps the directory.
				var filesLeft = m_fileSystemService.EnumerateFiles(oldProjectFilesDir, "*.*");
				if (filesLeft.Any() == false)
				{
					try
					{
						m_log.DebugFormat("Deleting old project directory: {0}", oldProjectFilesDir);
						m_fileSystemService.DeleteDirectory(oldProjectFilesDir, false);
					}
					catch (Exception ex)
					{
						m_log.Error("Failed to clear old project directory.", ex);
					}
				}
			}

			// Runs even when there is no old projects folder.
			MigrateConfigBackupFilesToSafetyBackupDir();
		}

		private void MigrateProjectFile(string oldProjectFile, bool makeUniqueFileName)
		{
			var project = m_projectService.New();
			m_fileSystemService.Copy(oldProjectFile, Path.Combine(project.WorkingDirectory, "Project.xml"));

			MigrateBackupsToProject(project);
			// Refresh runs only after both the project file and the backups are in place, and the
			// project it returns replaces the original one for saving and closing.
			project = m_projectService.Refresh(project);

			// Example: "Site.proj" with archive extension "ext" becomes "Site.ext" in the default
			// archive folder. If that file already exists (see HasCopyAlready), an uppercase GUID
			// in braces is appended, giving "Site_{…}.ext".
			var destinationArchive = Path.Combine(m_appSettings.DefaultProjectArchiveFolder, Path.GetFileNameWithoutExtension(oldProjectFile) + "." + m_vendor.ProjectArchiveFileExtension);
			if (makeUniqueFileName)
			{
				destinationArchive = Path.Combine(Path.GetDirectoryName(destinationArchive), Path.GetFileNameWithoutExtension(destinationArchive) + "_" + m_guidProvider.NewGuid().ToString("B").ToUpper() + "." + m_vendor.ProjectArchiveFileExtension);
			}
			// The old file is deleted only after a successful save; only a copy of it went into the
			// project working directory, and the project is closed either way.
			try
			{
				m_log.DebugFormat("Migrating project file: {0} -> {1}", oldProjectFile, destinationArchive);
				m_projectService.Save(project, destinationArchive, null);
			}
			catch (Exception ex)
			{
				m_log.Error("Failed to migrate project file " + oldProjectFile, ex);
				throw;
			}
			finally
			{
				m_projectService.Close(project);
			}

			m_fileSystemService.DeleteFile(oldProjectFile);
		}

		private string OldProductApplicationDataFolder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), m_vendor.VendorName, m_vendor.ProductName); }
		}

		private bool HasCopyAlready(string oldProjectFile)
		{
			// Checks the same unsuffixed archive name that MigrateProjectFile builds, so an
			// earlier migration or an unrelated archive with that name leads to a GUID-suffixed
			// name.
			return m_fileSystemService.FileExists(Path.Combine(m_appSettings.DefaultProjectArchiveFolder, Path.GetFileNameWithoutExtension(oldProjectFile) + "." + m_vendor.ProjectArchiveFileExtension));
		}

		private void MigrateBackupsToProject(IProject project)
		{
			var oldBackupDirectory = Path.Combine(OldProductApplicationDataFolder, "Configuration Backups");
			if (m_fileSystemService.DirectoryExists(oldBackupDirectory) == false)
				return;

			// Each migrated project receives its own copy of the whole old backup folder. The
			// folder is deleted only later, by MigrateConfigBackupFilesToSafetyBackupDir.
			m_fileSystemService.CopyDirectory(oldBackupDirectory, project.BackupDirectory);
		}

		private string OldConfigBackupDirectory
		{
			// This is the same folder that MigrateBackupsToProject copies from.
			get { return Path.Combine(OldProductApplicationDataFolder, "Configuration Backups"); }
		}

		private void MigrateConfigBackupFilesToSafetyBackupDir()
		{
			if (m_fileSystemService.DirectoryExists(OldConfigBackupDirectory) == false)
				return;

			var destinationDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), m_vendor.VendorName, m_vendor.ProductName, "Old Configuration Backups");
			// An existing destination skips this step entirely, so after one successful copy,
			// later runs leave the old folder untouched.
			if (m_fileSystemService.DirectoryExists(destinationDir))
				return;

			var copied = false;
			try
			{
				m_fileSystemService.CopyDirectory(OldConfigBackupDirectory, destinationDir);
				copied = true;
				m_fileSystemService.DeleteDirectory(OldConfigBackupDirectory, true);
			}
			catch (Exception exception)
			{
				m_log.Error("Failed to migrate configuration backups.", exception);
				// If the copy succeeded but deleting the old folder failed, the complete copy is
				// kept. The old folder remains, and later runs skip because the destination
				// already exists.
				if (copied)
					return;
				// On a failed copy the partial copy is removed so the next run, which skips an existing
				// destination, will retry.
				try
				{
					m_fileSystemService.DeleteDirectory(destinationDir, true);
				}
				catch (Exception ex)
				{
					m_log.Error("Failed to clean backup dir during rollback.", ex);
				}
			}
		}

		private readonly IAppSettings m_appSettings;
		private readonly IFileSystemService m_fileSystemService;
		private readonly ILog m_log;
		private readonly IGuidProvider m_guidProvider;
		private readonly IVendor m_vendor;
		private readonly IProjectService m_projectService;
	}
}

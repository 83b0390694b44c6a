/*
 * Manages project files: each project is a password-optional zip archive that is unpacked into a
 * temporary working directory holding Project.xml and a Data folder. Loading unpacks the archive,
 * checks the root element and its two-part Version attribute, picks the matching parser from
 * IParserManager, and, for file loads, runs UpgradeManager up to the current parser version.
 * Saving serializes with the current parser, stamps that version, writes Project.xml and zips the
 * whole working directory back to the target file. Every open project is tracked in a locked set
 * so Close and Dispose can delete its working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Ionic.Zip;
using log4net;
using DorroZa.Common;
using Version = System.Version;
using DorroZa.DataAccess.Settings;
using DorroZa.Models;

namespace DorroZa.DataAccess.Projects.Service
{
    public class ProjectService : IProjectService, IDisposable
    {
        static ProjectService()
        {
            // Accepts only major.minor with 1–4 digits each: "1.2" passes, while "1.2.3" or "v1.2"
            // fail.
            s_regexVersion = new Regex(
                @"^(?<major>[0-9]{1,4})\.(?<minor>[0-9]{1,4})$",
                RegexOptions.Compiled | RegexOptions.Singleline);
        }

        public ProjectService(IParserManager parserManager,
            IXmlIo xmlIo,
            ILog log,
            IFileSystemService fileSystemService,
            IAppSettings appSettings,
            IGuidProvider guidProvider,
            IZipService zipService,
            IProjectFactory projectFactory,
            IUpgradeManager upgradeManager)
        {
            if (parserManager == null) throw new ArgumentNullException(nameof(parserManager));
            if (xmlIo == null) throw new ArgumentNullException(nameof(xmlIo));
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (fileSystemService == null) throw new ArgumentNullException(nameof(fileSystemService));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (guidProvider == null) throw new ArgumentNullException(nameof(guidProvider));
            if (zipService == null) throw new ArgumentNullException(nameof(zipService));
            if (projectFactory == null) throw new ArgumentNullException(nameof(projectFactory));
            if (upgradeManager == null) throw new ArgumentNullException(nameof(upgradeManager));

            m_parserManager = parserManager;
            m_xmlIo = xmlIo;
            m_log = log;
            m_fileSystemService = fileSystemService;
            m_appSettings = appSettings;
            m_guidProvider = guidProvider;
            m_zipService = zipService;
            m_projectFactory = projectFactory;
            m_upgradeManager = upgradeManager;
        }

        public IProject New()
        {
            // A new project starts in a fresh working directory named with "new" in place of a
            // file name.
            var p = m_projectFactory.Create(MakeWorkingDirectory(), m_appSettings.DefaultProjectSettings);
            // Tracked so that Dispose deletes its working directory even if Close is never called.
            lock (m_openedProjects) m_openedProjects.Add(p);
            return p;
        }

        public void Save(IProject project, string fileName, string password)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (fileName == null) throw new ArgumentNullException(nameof(fileName));

            // Always writes with the newest parser, so saving an older project stores it in the
            // current format.
            var parser = m_parserManager.GetParserFor(m_parserManager.CurrentParserVersion);
            var projectXml = parser.Serialize(project);
            // The stamped version is what LoadProjectDocument later checks; Version.ToString on a
            // two-part version gives "1.2", which fits s_regexVersion.
            projectXml.Root.Add(new XAttribute("Version", m_parserManager.CurrentParserVersion.ToString()));

            // Project.xml must be written into the working directory before packing, because the
            // archive is built from the directory contents.
            m_xmlIo.Save(MakeProjectFilePath(project.WorkingDirectory), projectXml);
            PackProject(project, fileName, password);
        }

        /// <summary>
        /// Re-zips the working directory under the project's stored file name and password without
        /// serializing again, so Project.xml stays as last written there.
        /// </summary>
        public void SaveAuxiliaryData(IProject project)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (project.FileName == null)
                throw new ArgumentException("Project does not have a file name!", nameof(project));
            if (project.WorkingDirectory == null)
                throw new ArgumentException("Project has no working directory!", nameof(project));

            PackProject(project, project.FileName, project.Password);
        }

        public IProject Load(string fileName, string password = null)
        {
            if (fileName == null) throw new ArgumentNullException(nameof(fileName));

            // Stays null if unpacking fails, since UnpackProjectIntoWorkingDirectory deletes its
            // own directory then; the catch below only cleans up after parse or upgrade failures.
            string workingDirectory = null;
            try
            {
                workingDirectory = UnpackProjectIntoWorkingDirectory(fileName, password);
                // File loads pass true so older files are brought up to the current version.
                var project = LoadFromWorkingDirectory(workingDirectory, true);
                project.FileName = fileName;
                project.Password = password;
                // Cleared after parsing and upgrading, so a freshly loaded project counts as
                // unchanged.
                project.IsDirty = false;
                lock (m_openedProjects) m_openedProjects.Add(project);
                return project;
            }
            catch (Exception x)
            {
                if (workingDirectory != null)
                {
                    try
                    {
                        m_fileSystemService.DeleteDirectory(workingDirectory, recursive: true);
                    }
                    catch (Exception y)
                    {
                        // When cleanup also fails, both the load error and the delete error are
                        // thrown together and the original exception is not rethrown.
                        throw new AggregateException("Failed to delete temp directory during exception handling.",
                            new[] {x, y});
                    }
                }
                throw;
            }
        }

        public IProject Refresh(IProject project)
        {
            // Re-parses the XML already in the working directory without unpacking or upgrading,
            // and carries the file name and password over to the new object.
            var refreshedProject = LoadFromWorkingDirectory(project.WorkingDirectory, false);
            refreshedProject.FileName = project.FileName;
            refreshedProject.Password = project.Password;
            refreshedProject.IsDirty = false;
            lock (m_openedProjects)
            {
                // The old object is swapped for the new one, so only the refreshed project's
                // working directory is cleaned up later.
                m_openedProjects.Remove(project);
                m_openedProjects.Add(refreshedProject);
            }
            return refreshedProject;
        }

        public void Close(IProject project)
        {
            // A failed delete is only logged, so the project is still removed from the tracked
            // set.
            try
            {
                ClearWorkingDirectory(project);
            }
            catch (Exception x)
            {
                m_log.Error("Failed to clear project working directory", x);
            }
            
            lock (m_openedProjects)
            {
                m_openedProjects.Remove(project);
            }
        }

        static readonly Regex s_regexVersion;

        /// <summary>
        /// Throws FileLoadException unless the root element is Project and carries a Version
        /// attribute of the form major.minor.
        /// </summary>
        private XDocument LoadProjectDocument(string fileName)
        {
            var doc = m_xmlIo.Load(fileName);

            if (doc.Root == null || doc.Root.Name != "Project")
                throw new FileLoadException($"{fileName} is not a project file.");

            var versionAttribute = doc.Root.Attribute("Version");
            if (versionAttribute == null)
                throw new FileLoadException($"{fileName} is not a project file (Version attribute is missing).");

            var match = s_regexVersion.Match(versionAttribute.Value);
            if (!match.Success)
                throw new FileLoadException($"{fileName} is not a project file (Version attribute contains garbage).");

            return doc;
        }

        /// <summary>
        /// Safe to parse only after LoadProjectDocument has validated the attribute format.
        /// </summary>
        private Version GetProjectVersion(XDocument doc) => Version.Parse(doc.Root.Attribute("Version").Value);

        /// <summary>
        /// Tries every tracked project and logs each failure, so one undeletable directory does not
        /// stop the rest.
        /// </summary>
        public void Dispose()
        {
            foreach (var p in m_openedProjects)
            {
                try
                {
                    ClearWorkingDirectory(p);
                }
                catch (Exception x)
                {
                    m_log.Error("Failed to clear project working directory", x);
                }
            }
        }

        private void ClearWorkingDirectory(IProject project)
        {
            m_fileSystemService.DeleteDirectory(project.WorkingDirectory, true);
        }

        private IProject LoadFromWorkingDirectory(string workingDirectory, bool upgradeable)
        {
            var projectXml = LoadProjectDocument(MakeProjectFilePath(workingDirectory));

            var parser = m_parserManager.GetParserFor(GetProjectVersion(projectXml));
            if (parser == null)
            {
                // A null parser means the version is unknown; comparing with the current version
                // tells a too-new file (3.0 against current 2.1) from one older than any supported
                // parser.
                if (GetProjectVersion(projectXml) > m_parserManager.CurrentParserVersion)
                    throw new FileLoadException("Project file is from a newer version of this software.");

                throw new FileLoadException("Project file is from a version of this software that is no longer suported.");
            }

            var result = parser.Parse(workingDirectory, projectXml);
            
            // UpgradeManager applies upgraders with versions above the file's version and up to
            // the current parser version.
            if (upgradeable)
                m_upgradeManager.Upgrade(result, workingDirectory, GetProjectVersion(projectXml));

            return result;
        }

        private void PackProject(IProject project, string fileName, string password)
        {
            m_zipService.ArchiveDirectory(project.WorkingDirectory, fileName, password);
        }

        public string MakeWorkingDirectory(string fileName = null)
        {
            var guid = m_guidProvider.NewGuid();
            var workingDirectory = Path.Combine(m_fileSystemService.TempPath, 
                $"WeC-{Path.GetFileName(fileName) ?? "new"}-{guid.ToString("N").Substring(0, 7)}");
            m_fileSystemService.CreateDirectory(workingDirectory);
            m_fileSystemService.CreateDirectory(Path.Combine(workingDirectory, "Data"));
            return workingDirectory;
        }

        private string UnpackProjectIntoWorkingDirectory(string fileName, string password)
        {
            // Any failure inside the try below deletes this directory before rethrowing, so no
            // half-filled directory is left behind.
            var workingDirectory = MakeWorkingDirectory(fileName);

            try
            {
                try
                {
                    m_zipService.ExtractArchive(fileName, workingDirectory, password);
                }
                catch (BadPasswordException)
                {
                    // A wrong or missing password from the zip library is turned into
                    // PasswordRequiredException for callers.
                    throw new PasswordRequiredException();
                }

                var projectFile = MakeProjectFilePath(workingDirectory);
                // If Project.xml is absent, the first .xml file found is renamed to Project.xml;
                // with no .xml file at all the archive is reported as corrupt.
                if (!m_fileSystemService.FileExists(projectFile))
                {
                    var xmlFile = m_fileSystemService.EnumerateFiles(workingDirectory, "*.xml").FirstOrDefault();
                    if (xmlFile == null)
                    {
                        var msg =
                            $"The project file {fileName} is corrupt (no project definition file found).";
                        m_log.Error(msg);
                        throw new IOException(msg);
                    }

                    m_fileSystemService.MoveFile(xmlFile, projectFile);
                }

                // Ensures Data exists even when the archive had none.
                var dataDir = Path.Combine(workingDirectory, "Data");
                if (!m_fileSystemService.DirectoryExists(dataDir))
                    m_fileSystemService.CreateDirectory(dataDir);


                return workingDirectory;
            }
            catch
            {
                m_fileSystemService.DeleteDirectory(workingDirectory, true);
                throw;
            }
        }

        /// <summary>
        /// Every working directory keeps its project definition at this fixed name.
        /// </summary>
        private string MakeProjectFilePath(string workingDirectory)
        {
            return Path.Combine(workingDirectory, @"Project.xml");
        }

        private readonly IParserManager m_parserManager;
        private readonly IXmlIo m_xmlIo;
        private readonly ILog m_log;
        private readonly IFileSystemService m_fileSystemService;
        private readonly IAppSettings m_appSettings;
        private readonly IGuidProvider m_guidProvider;
        private readonly IZipService m_zipService;
        private readonly IProjectFactory m_projectFactory;
        private readonly IUpgradeManager m_upgradeManager;
        /// <summary>
        /// Guarded by lock in New, Load, Refresh and Close.
        /// </summary>
        private readonly ISet<IProject> m_openedProjects = new HashSet<IProject>();
    }
}

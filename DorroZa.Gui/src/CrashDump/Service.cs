/*
 * Builds a crash report for an exception. Dump returns at once unless the user is on a recognised
 * Windows domain and answers Yes in a message box. It then creates a timestamped folder under the
 * user's documents and fills it with a memory dump, the exception as XML, a product and version
 * description, the open project and a copy of the log file. It zips the folder beside itself and
 * opens Explorer with the zip selected. The finally block deletes the folder. A failed project or
 * log copy is ignored, but failures in the other steps propagate after that cleanup.
 */
using System;
using System.IO;
using System.Xml.Linq;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.DataAccess.Projects.Service;
using VendorBranding;
using System.Windows;

namespace DorroZa.Gui.CrashDump
{
  public class Service : IService
  {
    /// <summary>
    /// Every dependency is required, and a null argument throws ArgumentNullException naming it, so
    /// the fields below are never null.
    /// </summary>
    public Service(IFileSystemService fileSystemService,
                  IWindowsDomainService windowsDomainService,
                  IZipService zipService,
                  IMiniDumpService miniDumpService,
                  IDialogService dialogService,
                  IXmlIo xmlIo,
                  IProcessStarter processStarter,
                  IVendor vendor,
                  IAssemblyQueryFactory assemblyQueryFactory,
                  ITimeProvider timeProvider,
                  IGlobalState globalState,
                  IProjectService projectService)
    {
      if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
      if (windowsDomainService == null) throw new ArgumentNullException("windowsDomainService");
      if (zipService == null) throw new ArgumentNullException("zipService");
      if (miniDumpService == null) throw new ArgumentNullException("miniDumpService");
      if (dialogService == null) throw new ArgumentNullException("dialogService");
      if (xmlIo == null) throw new ArgumentNullException("xmlIo");
      if (processStarter == null) throw new ArgumentNullException("processStarter");
      if (vendor == null) throw new ArgumentNullException("vendor");
      if (assemblyQueryFactory == null) throw new ArgumentNullException("assemblyQueryFactory");
      if (timeProvider == null) throw new ArgumentNullException("timeProvider");
      if (globalState == null) throw new ArgumentNullException("globalState");
      if (projectService == null) throw new ArgumentNullException("projectService");

      m_fileSystemService = fileSystemService;
      m_windowsDomainService = windowsDomainService;
      m_zipService = zipService;
      m_miniDumpService = miniDumpService;
      m_dialogService = dialogService;
      m_xmlIo = xmlIo;
      m_processStarter = processStarter;
      m_vendor = vendor;
      m_assemblyQueryFactory = assemblyQueryFactory;
      m_timeProvider = timeProvider;
      m_globalState = globalState;
      m_projectService = projectService;
    }

    private readonly IFileSystemService m_fileSystemService;
    private readonly IWindowsDomainService m_windowsDomainService;
    private readonly IZipService m_zipService;
    private readonly IMiniDumpService m_miniDumpService;
    private readonly IDialogService m_dialogService;
    private readonly IXmlIo m_xmlIo;
    private readonly IProcessStarter m_processStarter;
    private readonly IVendor m_vendor;
    private readonly IAssemblyQueryFactory m_assemblyQueryFactory;
    private readonly ITimeProvider m_timeProvider;
    private readonly IGlobalState m_globalState;
    private readonly IProjectService m_projectService;

    #region IService Members

    public void Dump(Exception ex)
    {
      // Both checks run before anything touches the disk, so a declined prompt or another domain
      // leaves no files behind.
      if (!m_windowsDomainService.IsUserLoggedOnVelnotixDomain)
        return;

      if (!UserIsConsenting())
        return;

      // The time format uses underscores because colons are not allowed in Windows folder names;
      // for example hour 14, minute 5, second 9 gives "14_05_09".
      string directory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
        m_vendor.VendorName,
        m_vendor.ProductName,
        "Crash Reports",
        string.Format("Crash Report - {0}", m_timeProvider.Now.ToString("yyyy-MM-dd HH_mm_ss")));

      m_fileSystemService.CreateDirectory(directory);

      try
      {
        // create the dump file
        string dumpPath = Path.Combine(directory, "DumpFile.dmp");
        m_miniDumpService.WriteMemoryDump(dumpPath);

        // create the exception data file
        string exceptionPath = Path.Combine(directory, "ExceptionObject.xml");
        // ExceptionXElement nests each inner exception recursively, so the whole exception chain
        // lands in this one file.
        m_xmlIo.Save(exceptionPath, new XDocument(new ExceptionXElement(ex)));

        // software description
        string softwareDescriptionPath = Path.Combine(directory, "SoftwareDescription.xml");
        m_xmlIo.Save(softwareDescriptionPath, MakeSoftwareDescriptionDocument());

        // current project file
        TryToSaveProject(Path.Combine(directory, "Project.nprj"));

        // the log file
        CopyLogFile(Path.Combine(directory, "LogFile"));

        // zip everything
        string zipfile = directory + ".zip";
        // The zip path is the folder path plus ".zip", so the archive sits next to the folder and
        // survives the deletion in the finally block.
        m_zipService.ZipDirectory(directory, zipfile);

        // open explorer at the zip file
        m_processStarter.Start("explorer.exe", string.Format("/select, {0}", zipfile), false, false, false, null, null);
      }
      finally
      {
        // The recursive delete runs even when a step above throws, removing the loose files
        // whether or not the zip was written.
        m_fileSystemService.DeleteDirectory(directory, true);
      }
    }

    #endregion

    /// <summary>
    /// Copies the log file from the common application data folder; any failure, such as a missing
    /// log, is swallowed so the report is still produced without it.
    /// </summary>
    private void CopyLogFile(string targetFileName)
    {
      try
      {
        const Environment.SpecialFolder sourceFolder = Environment.SpecialFolder.CommonApplicationData;
        string sourcePath = Path.Combine(Environment.GetFolderPath(sourceFolder), "Velnotix", "DorroZa", "LogFile");
        m_fileSystemService.Copy(sourcePath, targetFileName);
      }
      catch (Exception)
      {
      }
    }

    private void TryToSaveProject(string targetPath)
    {
      // With no project open, nothing is written and the report simply has no project file.
      if (m_globalState.CurrentlyOpenProject == null)
        return;

      try
      {
        m_projectService.Save(m_globalState.CurrentlyOpenProject, targetPath, null);
      }
      catch (Exception)
      {
      }
    }

    #region SoftwareDescriptionDocument
    private XDocument MakeSoftwareDescriptionDocument()
    {
      // The version comes from the informational version of the vendor's branding assembly.
      IAssemblyQuery q = m_assemblyQueryFactory.Create(m_vendor.BrandingAssembly);

      return new XDocument(
        new XElement("Software",
          new XAttribute("Brand", m_vendor.ProductName),
          new XAttribute("Version", q.InformationalVersion)
        )
      );
    }
    #endregion

    /// <summary>
    /// Returns true only for a Yes answer; if showing the dialog throws, that counts as a refusal
    /// and no report is made.
    /// </summary>
    private bool UserIsConsenting()
    {
      try
      {
        MessageBoxResult choice = m_dialogService.MessageBox(
          "Oh, this is awkward! It would seem that the application has crashed.\r\n" +
          "Would you like to prepare a crash report for the development team?\r\n\r\n" +
          "Either attach the file to a mantis issue filed under the DorroZa project\r\n" +
          "or send file to project owner and/or project team leader.\r\n\r\n" +
          "Don't forget to attach a report, with your own words, the cause\r\n" +
          "of this unfortunate situation!",
          "Awkward situation",
          MessageBoxButton.YesNo,
          MessageBoxResult.Yes,
          MessageBoxImage.Asterisk);

        return choice == MessageBoxResult.Yes;
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.Windows.Markup;
using System.Xml.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Common;
using DorroZa.Gui.CrashDump;
using DorroZa.Gui.View;
using DorroZa.Gui.Properties;
using System.Linq.Expressions;

namespace DorroZa.Gui.ViewModels.Dialogs.About
{
    public class DialogViewModel : DialogViewModelBase, IDialogViewModel
    {
        private readonly VendorBranding.IVendor m_vendor;
        private readonly IDialogService m_dialogService;
        private readonly ITimeProvider m_timeProvider;
        private readonly ITempFileSystemService m_tempFileSystemService;
        private readonly IFileSystemService m_fileSystemService;
        private readonly ICommandLineSwitches m_commandLineSwitches;
        private readonly IZipService m_zipService;
        private readonly IAssemblyQuery m_vendorAssemblyQuery;
        private readonly IAssemblyQuery m_mainExecutableQuery;

        public DialogViewModel(
            VendorBranding.IVendor vendor,
            IAssemblyQueryFactory assemblyQueryFactory,
            IDialogService dialogService,
            ITimeProvider timeProvider,
            ITempFileSystemService tempFileSystemService,
            IFileSystemService fileSystemService,
            ICommandLineSwitches commandLineSwitches,
            IZipService zipService)
        {
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (assemblyQueryFactory == null) throw new ArgumentNullException("assemblyQueryFactory");
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (timeProvider == null) throw new ArgumentNullException("timeProvider");
            if (tempFileSystemService == null) throw new ArgumentNullException("tempFileSystemService");
            if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
            if (commandLineSwitches == null) throw new ArgumentNullException("commandLineSwitches");
            if (zipService == null) throw new ArgumentNullException("zipService");
            m_vendor = vendor;
            m_dialogService = dialogService;
            m_timeProvider = timeProvider;
            m_tempFileSystemService = tempFileSystemService;
            m_fileSystemService = fileSystemService;
            m_commandLineSwitches = commandLineSwitches;
            m_zipService = zipService;
            // Runs before the assembly queries exist, which is harmless because
            // GenerateLicenseDocument is static and reads only resources. A malformed
            // LicenseInformation resource throws here, so no view model is created.
            LicenseDocument = GenerateLicenseDocument();
            m_vendorAssemblyQuery = assemblyQueryFactory.Create(m_vendor.BrandingAssembly);
            m_mainExecutableQuery = assemblyQueryFactory.Create(typeof (App).Assembly);

            GenerateSupportFile = new RelayCommand(DoGenerateSupportFile);
            // Must run after LicenseDocument is assigned, because it walks that document for
            // hyperlinks.
            WireUpLicenseDocumentUrls();
        }

        public string VersionInfo { get { return m_vendorAssemblyQuery.InformationalVersion; } }

        public string CompanyInfo { get { return m_vendorAssemblyQuery.Company; } }

        public string ProductInfo { get { return m_vendorAssemblyQuery.Product; } }

        public string CopyrightInfo { get { return m_vendorAssemblyQuery.Copyright; } }

        public string WebSiteLabel { get { return m_vendor.WebSiteLabel; } }

        public Uri WebSiteUri { get { return m_vendor.WebSiteUri; } }

        public string GitVersion
        {
            get
            {
                if (m_mainExecutableQuery == null)
                    return string.Empty;

                // The resource name is fixed, and the stream is read again on every get, so the
                // text is not cached. If the assembly has no such resource, the stream is null and
                // the getter returns an empty string.
                using (var stream = m_mainExecutableQuery.GetManifestResourceStream("DorroZa.Gui.gitversion.txt")){
                    if (stream == null)
                        return string.Empty;
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        public string PreRelease
        {
            get
            {
                // Lower-casing makes the match case-insensitive. Checks run rc, then beta, then
                // alpha, and the first match wins: "2.0.0-RC1" gives "#RC-PRERELEASE", "1.4-Beta2"
                // gives "#BETA-PRERELEASE", and "1.0.0" gives an empty string. Any substring
                // counts, so a version containing both "rc" and "beta" reports RC.
                var version = VersionInfo.ToLower();
                if (version.Contains("rc"))
                    return "#RC-PRERELEASE";
                if (version.Contains("beta"))
                    return "#BETA-PRERELEASE";
                if (version.Contains("alpha"))
                    return "#ALPHA-PRERELEASE";
                return "";
            }
        }


        /// <summary>
        /// The license document must not refer to any GUI resources. If it does then it'll be
        /// locked to the GUI thread and won't be accessible from any other thread.
        /// </summary>
        public FlowDocument LicenseDocument { get; private set; } 

        /// <summary>
        /// Builds a fixed heading and introduction, then a list of components, then one section per
        /// License element. Elements and attributes are read with .Value without checks, so a
        /// missing LicensedComponents, Licenses, Name, License or Title makes this throw
        /// NullReferenceException.
        /// </summary>
        private static FlowDocument GenerateLicenseDocument()
        {
            var xmlDocument = XDocument.Parse(Properties.Resources.LicenseInformation);
            var document = new FlowDocument
            {
                FontFamily = new System.Windows.Media.FontFamily("Arial"),
                FontSize = 10
            };

            var heading = new Paragraph(new Run("License and Copyright for Included Free/Libre Open Source Software"))
            {
                FontSize = 11
            };
            document.Blocks.Add(heading);

            var subHeading = new Paragraph(new Run(
@"This document lists the applicable licensing and copyright terms for all Free/Libre Open Source Software, FLOSS, included in the product.

Software packages can fall under single and multiple licenses, sometimes applying to all or just one of the named components. This concept is called dual or multi–licensing.

The following sections list which component falls under which license and also provides each specific license text.

Upon request, the applicable source code will be provided. We may charge a nominal fee to cover shipping and media. Please direct any source code request to your normal sales or support channel.")) { FontSize = 10 };
            document.Blocks.Add(subHeading);

            var componentList = new List();
            foreach (var component in xmlDocument.Root.Element("LicensedComponents").Elements("Component"))
            {
                // Each component becomes one list line; for example, Name="libfoo" and
                // License="MIT" give "libfoo (MIT)".
                componentList.AddListItemText(string.Format("{0} ({1})", component.Attribute("Name").Value, component.Attribute("License").Value));
            }
            document.Blocks.Add(componentList);

            var licenses = new List<Section>();
            foreach (var license in xmlDocument.Root.Element("Licenses").Elements("License"))
            {
                var section = new Section();
                section.Blocks.Add(new Paragraph(new Bold(new Run(license.Attribute("Title").Value))));

                // The License element's child nodes are appended as XML text inside a FlowDocument
                // root that declares the WPF presentation namespace. Unprefixed elements among
                // them then resolve to WPF flow types when XamlReader parses the string, and
                // invalid markup throws.
                var licenseDocument = new StringBuilder(@"<FlowDocument xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>");
                foreach (var element in license.Nodes())
                {
                    licenseDocument.Append(element);
                }
                licenseDocument.Append("</FlowDocument>");
                var flowDocument = (FlowDocument)XamlReader.Parse(licenseDocument.ToString());

                // Blocks are enumerated from a copied list rather than from flowDocument.Blocks
                // while each one is added to the section, since a block can have only one parent.
                var blocksToMove = new List<Block>(flowDocument.Blocks);
                foreach (var block in blocksToMove)
                {
                    section.Blocks.Add(block);
                }

                licenses.Add(section);
            }
            document.Blocks.AddRange(licenses);

            return document;
        }

        private void WireUpLicenseDocumentUrls()
        {
            // GetVisuals walks the logical tree, which is the tree that reaches Hyperlink inlines
            // nested inside paragraphs.
            var hyperlinks = GetVisuals(LicenseDocument).OfType<Hyperlink>();
            foreach (var hyperlink in hyperlinks)
            {
                hyperlink.RequestNavigate += (sender, args) =>
                {
                    // The absolute URI is passed to Process.Start. Marking the event handled stops
                    // it from routing further.
                    Process.Start(new ProcessStartInfo(args.Uri.AbsoluteUri));
                    args.Handled = true;
                };
            }
        }

        /// <summary>
        /// Yields every DependencyObject below root, depth-first in pre-order: a child, then all of
        /// its descendants, then the next sibling. Root itself is excluded, and children that are
        /// not DependencyObjects, such as plain strings, are skipped. Evaluation is lazy.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisuals(DependencyObject root)
        {
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            {
                yield return child;

                foreach (DependencyObject descendants in GetVisuals(child))
                    yield return descendants;
            }
        }

        #region Support

        public ICommand GenerateSupportFile { get; private set; }

        private void DoGenerateSupportFile()
        {
            // For ProductName "Widget" this gives "Widget-yyyy-MM-dd-Support.zip", with the date
            // taken from m_timeProvider.Now.
            var supportZipName =
                string.Format("{0}-{1:yyyy-MM-dd}-Support.zip", m_vendor.ProductName, m_timeProvider.Now);

            var destinationFilePath =
                m_dialogService.SaveFileDialog(null, supportZipName, ".zip", "XML Files|*.xml|All Files (*.*)|*.*");

            // A null path means the save dialog was cancelled, so nothing is created.
            if (destinationFilePath == null)
                return;

            // All output is staged in this directory, and the finally block frees it on success
            // and on failure.
            var workingDirectoryPath = m_tempFileSystemService.AllocateTempDirectory();
            try
            {
                // Place the assembly list as module-list.txt
                m_fileSystemService.WriteAllText(Path.Combine(workingDirectoryPath, "module-list.txt"),
                    GenerateAssemblyList());

                // Add logs
                var logDirectory = m_commandLineSwitches.LogDirectory ?? ViewModelLocator.MakeLogFilePath(m_vendor);
                // The command-line log directory wins; only when it is null is the default path
                // derived from the vendor. The logs are copied into a Logs subfolder, so the zip
                // holds module-list.txt beside Logs.
                var supportLogDirectory = Path.Combine(workingDirectoryPath, "Logs");
                m_fileSystemService.CopyDirectory(logDirectory, supportLogDirectory);

                // Zip it up, provide a result message.
                m_zipService.ZipDirectory(workingDirectoryPath, destinationFilePath);
                m_dialogService.MessageBox("Support file saved.",
                    "Information", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception exception)
            {
                // Any exception from writing, copying or zipping is shown to the user and not
                // rethrown. The partly filled temp directory is still freed below.
                m_dialogService.MessageBox(string.Format("Failed to save the support file: {0}",
                    exception.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                m_tempFileSystemService.FreeTempDirectory(workingDirectoryPath);
            }
        }

        /// <summary>
        /// Produces one block per loaded assembly, sorted by simple name: the full display name,
        /// then its location, then a blank line.
        /// </summary>
        private string GenerateAssemblyList()
        {
            var builder = new StringBuilder();

            var domainAssemblies = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.GetName().Name);
            foreach (var assembly in domainAssemblies)
            {
                builder.AppendLine(assembly.GetName().ToString());
                // Assembly.Location can throw, for example on dynamic assemblies. Reading it
                // through GetString puts the placeholder in the list instead of aborting it.
                builder.AppendLine(GetString(() => assembly.Location, "<unknown location>"));
                builder.AppendLine();
            }

            return builder.ToString();
        }

        private string GetString(Func<string> getter, string @default)
        {
            try
            {
                return getter.Invoke();
            }
            catch
            {
                return @default;
            }
        }

        #endregion
    }
}

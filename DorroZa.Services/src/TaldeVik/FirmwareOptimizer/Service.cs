/*
 * Shrinks a .pkg firmware package for one device by removing upgrade folders that don't apply to
 * the device's architecture, platform and product. The public Optimize checks the file and the
 * device, then locks the caller's context and looks up or fills that context's cache. On a miss,
 * the private Optimize unpacks the package with ar into a temp directory. FilterDataTgz then
 * gunzips data.tar.gz, StripTheFat lists and deletes tar entries with 7-Zip, and the tar is
 * gzipped again. Finally ar rebuilds the package in a new temp file. Every external tool runs
 * through Execute or ExecuteWithOutput, with its path resolved against the application's
 * executable.
 */
using log4net;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.FirmwareOptimizer
{
    public class Service : IService
    {
        public Service(ITempFileSystemService tempFileSystemService, IFileSystemService fileSystemService, ILog log, IProcessStarter processStarter, IApplicationEnvironment applicationEnvironment)
        {
            if (tempFileSystemService == null)
                throw new ArgumentNullException("tempFileSystemService");
            if (fileSystemService == null)
                throw new ArgumentNullException("fileSystemService");
            if (log == null)
                throw new ArgumentNullException("log");
            if (processStarter == null)
                throw new ArgumentNullException("processStarter");
            if (applicationEnvironment == null)
                throw new ArgumentNullException("applicationEnvironment");

            m_tempFileSystemService = tempFileSystemService;
            m_fileSystemService = fileSystemService;
            m_log = log;
            m_processStarter = processStarter;
            m_applicationEnvironment = applicationEnvironment;
        }

        #region IService Members

        /// <summary>
        /// Each context owns its own cache. The caller must pass the returned object back into
        /// Optimize, which casts it to this class's Context.
        /// </summary>
        public IDisposable CreateContext()
        {
            return new Context(m_tempFileSystemService);
        }

        /// <summary>
        /// Failed checks and errors during optimizing are logged, and the original file is returned
        /// instead of an exception being thrown.
        /// </summary>
        public FirmwareFile Optimize(IDisposable context, IDeviceReference device, FirmwareFile firmwareFile)
        {
            Context ctx = (Context)context;

            // The path is lowercased first, so a name ending in ".PKG" also qualifies.
            if (Path.GetExtension(firmwareFile.Path.ToLower()) != ".pkg")
            {
                m_log.Warn(String.Format("It is not possible to optimize FW {0} because it's not a pkg-file.", firmwareFile.Name));
                return firmwareFile;
            }

            // This gives up only when all three are null. If any one is known, the null ones still
            // go into the key and into the folder filtering.
            if (device.Architecture == null &&
                device.Platform == null &&
                device.Product == null)
            {
                m_log.Warn(String.Format("It is not possible to optimize FW {0} because information about architecture, platform and product is missing for device.", firmwareFile.Name));
                return firmwareFile;
            }

            if (firmwareFile.Version == null)
            {
                m_log.Warn(String.Format("It is not possible to optimize FW {0} because we don't know what version it is.", firmwareFile.Name));
                return firmwareFile;
            }

            if (firmwareFile.Version.Fullfills(DorroZa.Common.Version.Parse("5.0.0")))
            {
                m_log.Warn(String.Format("It is not possible to optimize FW {0} because we don't support NG/5.x (yet).", firmwareFile.Name));
                return firmwareFile;
            }

            // The key holds only the device's architecture, platform and product, not the file.
            // Within one context, a later call for the same key returns the first result even if a
            // different file is passed.
            FirmwareKey firmwareKey = new FirmwareKey(device.Architecture, device.Platform, device.Product);

            // Locking the context serializes the cache lookup, the external tool runs and the
            // cache insert for all callers that share it, so one key is not optimized twice at the
            // same time.
            lock (context)
            {
                try
                {
                    FirmwareInformation firmwareInformation;

                    if (ctx.Cache.TryGetValue(firmwareKey, out firmwareInformation))
                    {
                        // Found cache. 
                        return firmwareInformation.FirmwareFile;
                    }

                    firmwareInformation = Optimize(firmwareKey, firmwareFile);
                    ctx.Cache.Add(firmwareKey, firmwareInformation);
                    return firmwareInformation.FirmwareFile;
                }
                catch (Exception ex)
                {
                    m_log.Error(String.Format("Failed to optimize firmware file: {0}", firmwareFile.Name), ex);

                    // A failure is cached as well, with the original file, so later calls for the
                    // same key in this context return the original at once instead of rerunning
                    // the tools.
                    ctx.Cache.Add(firmwareKey, new FirmwareInformation(firmwareFile, false));

                    return firmwareFile;
                }
            }
        }

        #endregion

        /// <summary>
        /// Intermediate files live in a temp directory that the finally block frees, whether or not
        /// a step fails. The rebuilt package goes to a separate temp file under the original file
        /// name, so it outlives the directory. A nonzero exit code from any tool surfaces here as
        /// an IOException from Execute.
        /// </summary>
        private FirmwareInformation Optimize(FirmwareKey firmwareKey, FirmwareFile originalFirmwareFile)
        {
            string tempDirPath = m_tempFileSystemService.AllocateTempDirectory();
            try
            {
                // Create expand directory.
                string expandDirectory = Path.Combine(tempDirPath, "pkg");
                m_fileSystemService.CreateDirectory(expandDirectory);

                // Expand FW package to directory.
                ExpandArFileToDirectory(originalFirmwareFile.Path, expandDirectory);

                // Traverse to the contents of the FW package.
                string dataTgzFilePath = Path.Combine(expandDirectory, "data.tar.gz");
                // This must run before repacking, because MakePkgFileFromDirectory picks up
                // data.tar.gz from this directory by name.
                FilterDataTgz(dataTgzFilePath, firmwareKey);

                // Make optimized FW package from the expand directory.
                string pkgFilePath = m_tempFileSystemService.AllocateTempFile(Path.GetFileName(originalFirmwareFile.Path));
                MakePkgFileFromDirectory(pkgFilePath, expandDirectory);

                return new FirmwareInformation(new FirmwareFile(Path.GetFileName(pkgFilePath), pkgFilePath, originalFirmwareFile.Version), true);
            }
            finally
            {
                m_tempFileSystemService.FreeTempDirectory(tempDirPath);
            }
        }

        private void MakePkgFileFromDirectory(string pkgFilePath, string sourceDirectory)
        {
            // ar -r adds or replaces the three named members. It runs with the expand directory as
            // its working directory, so the bare member names resolve there.
            Execute("MinGW ar\\ar.exe", String.Format("-r \"{0}\" debian-binary control.tar.gz data.tar.gz", pkgFilePath), sourceDirectory);
        }

        private void FilterDataTgz(string tgzFilePath, FirmwareKey firmwareKey)
        {
            // First, unzip the archive into a plain tar file.
            Gunzip(tgzFilePath);

            // The unzipped file is stored somewhere.
            // It will now be in the same directory, and it will be named as the tar file.
            // In other words, remove the extension and you have the tarred file.
            string tarFilePath = Path.Combine(Path.GetDirectoryName(tgzFilePath), Path.GetFileNameWithoutExtension(tgzFilePath));

            // Strip off all the fat.
            StripTheFat(tarFilePath, firmwareKey);

            // Zip the now modified file.
            Gzip(tarFilePath);
        }

        private void StripTheFat(string tarFilePath, FirmwareKey firmwareKey)
        {
            // Runs 7-Zip's list command and keeps only lines the listing regex matches, taking
            // their filename group, so header and summary lines drop out. The resulting paths use
            // backslashes.
            var fileList = ExecuteWithOutput("7zip\\7za.exe", String.Format("l \"{0}\"", tarFilePath)).Where(line => s_rxFileListing.IsMatch(line)).Select(line => s_rxFileListing.Match(line).Groups["filename"].Value).ToList();

            // What do we have to work with?
            const string x_common = "common";

            var folders = fileList.Where(p => p.StartsWith(".\\upgrade\\")).Select(p => p.Split('\\')[2]).Distinct().ToList();

            // Construct target list arrays for use in overlay search.
            string[] architectures = fileList.Where(p => p.StartsWith(".\\upgrade\\" + firmwareKey.Architecture)).Select(p => p.Split('\\')).Where(components => components.Length >= 4).Select(components => components[3]).Distinct().ToArray();

            // Remove all FW folders with other architectures
            var removeStr = folders.Where(n => n != firmwareKey.Architecture).ToArray();

            // What permits a product match?
            Func<string, bool> isProduct = product => firmwareKey.Product == "Viper" ? (firmwareKey.Product == product || "Lynx" == product) : (firmwareKey.Product == product);

            // These are the subfolders to delete: everything under the device's architecture
            // except common, the device's platform and any product match, where Viper also keeps
            // Lynx. Example: architecture x86, platform P and product Viper, with subfolders
            // common, P, Viper, Lynx and Q, leave only Q.
            var overlayFolders = architectures.Where(n => n != x_common && n != firmwareKey.Platform && !isProduct(n)).ToArray();

            // Excessive FW string to clear out
            string rmStr = String.Join(" ", removeStr.Select(p => string.Format("./upgrade/{0}", p)).Concat(overlayFolders.Select(p => string.Format("./upgrade/{0}/{1}", firmwareKey.Architecture, p))));

            // Modify the tar file in place, removing all platforms that don't match the device.
            Execute("7zip\\7za.exe", String.Format("d \"{0}\" -r {1} -bb0 -bd -bsp0 -bse0 -bso0 -snl", tarFilePath, rmStr), null);
        }

        private void Gunzip(string tgzFilePath)
        {
            // Decompressing replaces data.tar.gz with data.tar in the same directory.
            Execute("GNU gzip\\gzip.exe", String.Format("-d \"{0}\"", tgzFilePath), null);
        }

        private void Gzip(string tarFilePath)
        {
            // -9 requests maximum compression. The output replaces data.tar with data.tar.gz, the
            // name the repack step expects.
            Execute("GNU gzip\\gzip.exe", String.Format("-9 \"{0}\"", tarFilePath), null);
        }

        private void ExpandArFileToDirectory(string pkgFilePath, string targetDirectory)
        {
            // ar x extracts every member into its working directory, which is why targetDirectory
            // is passed as the working directory rather than as an argument.
            Execute("MinGW ar\\ar.exe", String.Format("x \"{0}\"", pkgFilePath), targetDirectory);
        }

        private string RelBin(string relPath)
        {
            // Tool paths such as 7zip\7za.exe are resolved against the folder that holds the
            // running executable.
            return Path.Combine(Path.GetDirectoryName(m_applicationEnvironment.ApplicationExecutablePath), relPath);
        }

        private string[] ExecuteWithOutput(string command, string args, string workingDirectory = null)
        {
            // Reads standard output to its end, splits it on '\n' and trims each line, which also
            // removes the '\r' of CRLF endings before the regex sees them.
            using (IProcess p = m_processStarter.Start(RelBin(command), args, false, true, false, workingDirectory, false))
            using (TextReader tr = p.StandardOutput)
                return tr.ReadToEnd().Split('\n').Select(line => line.Trim()).ToArray();
        }

        private void Execute(string command, string args, string workingDirectory = null)
        {
            using (IProcess p = m_processStarter.Start(RelBin(command), args, false, false, false, workingDirectory, false))
            {
                // Blocks until the tool exits. A nonzero exit code becomes an IOException carrying
                // the command, arguments and code, which the public Optimize catches and caches as
                // a failure.
                p.WaitForExit();

                if (p.ExitCode != 0)
                    throw new IOException(String.Format("{0} {1} exited with code {2}", command, args, p.ExitCode));
            }
        }

        private readonly ITempFileSystemService m_tempFileSystemService;
        private readonly IFileSystemService m_fileSystemService;
        private readonly ILog m_log;
        private readonly IProcessStarter m_processStarter;
        private readonly IApplicationEnvironment m_applicationEnvironment;

        /// <summary>
        /// Matches a 7-Zip listing row: date, time, a five-character attribute field, size and
        /// compressed size, then the rest of the line as the file name.
        /// </summary>
        private static readonly Regex s_rxFileListing = new Regex(@"^[0-9]{4}\-[0-9]{2}\-[0-9]{2}\s[0-9]{2}\:[0-9]{2}\:[0-9]{2}\s[^\s]{5}\s*[0-9]+\s*[0-9]+\s*(?<filename>.+)$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline); // Example: 2012-10-26 11:17:25 .....            3595         1792  .\upgrade\x86\Lynx\UpgradeInfo.xml
    }
}

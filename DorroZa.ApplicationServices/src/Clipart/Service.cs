/*
 * Maps unknown device nodes to icon images kept in the current project's working directory: the
 * images sit under Cliparts/Images, and Associations.xml lists which image belongs to which device
 * id. When the open project changes, the in-memory cache is rebuilt from that file. ImportIcon
 * stores a copy named after the content hash, so identical images are kept only once.
 * GarbageCollect drops entries for devices that are gone and deletes image files that no entry
 * uses. Each change is saved back to the associations file and announced with a
 * ClipartUpdatedMessage.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using log4net;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Clipart
{
    public class Service : IService
    {
        /// <summary>
        /// Keyed by device id. Several ids may share one Icon instance when they use the same image
        /// file.
        /// </summary>
        private readonly IDictionary<Guid, Icon> m_cache = new Dictionary<Guid, Icon>();
        private readonly ILog m_log;
        private readonly IImageFileLoader m_imageFileLoader;
        private readonly IMessenger m_messenger;
        private readonly IHashFunction m_hashFunction;
        private readonly IXmlIo m_xmlIo;
        private readonly IFileSystemService m_fileSystemService;
        /// <summary>
        /// Null while no project is open. ImportIcon and GarbageCollect dereference it.
        /// </summary>
        private IProject m_project;

        public Service(IGlobalState globalState, IFileSystemService fileSystemService, ILog log,
            IImageFileLoader imageFileLoader, IMessenger messenger, IHashFunction hashFunction, IXmlIo xmlIo)
        {
            if (globalState == null)
                throw new ArgumentNullException(nameof(globalState));
            if (fileSystemService == null)
                throw new ArgumentNullException(nameof(fileSystemService));
            if (log == null)
                throw new ArgumentNullException(nameof(log));
            if (imageFileLoader == null)
                throw new ArgumentNullException(nameof(imageFileLoader));
            if (messenger == null)
                throw new ArgumentNullException(nameof(messenger));
            if (hashFunction == null)
                throw new ArgumentNullException(nameof(hashFunction));
            if (xmlIo == null)
                throw new ArgumentNullException(nameof(xmlIo));

            m_fileSystemService = fileSystemService;
            m_log = log;
            m_imageFileLoader = imageFileLoader;
            m_messenger = messenger;
            m_hashFunction = hashFunction;
            m_xmlIo = xmlIo;
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            // Loads the project that is already open, because the event only reports later
            // changes.
            SetProject(globalState.CurrentlyOpenProject);
        }

        private void OnProjectChanged(IProject project)
        {
            SetProject(project);
        }

        private void SetProject(IProject project)
        {
            // Clearing first keeps icons from the previous project from carrying over, even when
            // the new project is null.
            m_cache.Clear();
            m_project = project;
            if (project != null)
                PrepareCache();
        }

        private string ClipartDirectory => Path.Combine(m_project.WorkingDirectory, "Cliparts");

        private string ClipartImagesDirectory => Path.Combine(ClipartDirectory, "Images");

        private string ClipartAssociationsFile => Path.Combine(ClipartDirectory, "Associations.xml");

        private string GetImageFilePath(string imageFileName)
        {
            return Path.Combine(ClipartDirectory, "Images", imageFileName);
        }

        private void PrepareCache()
        {
            try
            {
                // A project without a Cliparts folder simply has no icons. A folder without the
                // associations file makes the load throw, and the catch below handles it.
                if (!m_fileSystemService.DirectoryExists(ClipartDirectory))
                    return;
                var document = m_xmlIo.Load(ClipartAssociationsFile);
                // Each image file is loaded only once per rebuild. For example, two associations
                // naming the same file receive the same Icon object.
                var loadedImages = new Dictionary<string, Icon>();
                foreach (var association in document.Root.Elements("Association"))
                {
                    var deviceIdText = association.Attribute("DeviceId").Value;
                    var imageFileName = association.Attribute("ImageFileName").Value;
                    var deviceId = Guid.Parse(deviceIdText);
                    m_cache[deviceId] = loadedImages.ContainsKey(imageFileName)
                        ? loadedImages[imageFileName]
                        : loadedImages[imageFileName] = new Icon(imageFileName,
                            m_imageFileLoader.Load(GetImageFilePath(imageFileName)));

                    // Only nodes that exist in the current network are announced; associations for
                    // other ids stay in the cache until GarbageCollect.
                    var node = m_project.PhysicalNetwork.Nodes.OfType<IUnknownDeviceNode>()
                        .FirstOrDefault(n => n.Id == deviceId);
                    if (node != null)
                        m_messenger.Send(new ClipartUpdatedMessage(node));
                }
            }
            catch (Exception e)
            {
                // Any failure, such as malformed XML, a missing attribute, a bad GUID or an
                // unreadable image, is only logged. Entries read before the failure stay in the
                // cache.
                m_log.Error(e);
            }
        }

        public System.Windows.Media.Imaging.BitmapSource GetIcon(IUnknownDeviceNode unknownDevice)
        {
            // Devices without an association get null rather than a default image.
            if (m_cache.ContainsKey(unknownDevice.Id))
                return m_cache[unknownDevice.Id].BitmapSource;
            return null;
        }
        
        public void ImportIcon(IUnknownDeviceNode unknownDevice, string iconFilePath)
        {
            m_fileSystemService.CreateDirectory(ClipartImagesDirectory);
            var hash = m_hashFunction.CalculateHash(m_fileSystemService.ReadAllBytes(iconFilePath));
            // Convert the hash to a hexadecimal number-as-a-string
            var fileName = string.Join("", hash.Select(b => b.ToString("x2")).ToArray());
            // The original extension is kept, so hash "0aff" from logo.png becomes
            // Images/0aff.png. The same content imported with another extension is stored as a
            // separate file.
            var imageFilePath = Path.Combine(ClipartImagesDirectory, fileName + Path.GetExtension(iconFilePath));
            // An existing file with this name already holds identical content, so the copy is
            // skipped.
            if (!m_fileSystemService.FileExists(imageFilePath))
                m_fileSystemService.Copy(iconFilePath, imageFilePath);
            m_cache[unknownDevice.Id] = new Icon(Path.GetFileName(imageFilePath),
                m_imageFileLoader.Load(imageFilePath));
            // The association is saved to disk immediately, and the project is then marked dirty
            // so the change is noticed when the project is saved.
            SaveCache();
            m_project.IsDirty = true;
            m_messenger.Send(new ClipartUpdatedMessage(unknownDevice));
        }

        public void GarbageCollect()
        {
            // Known devices never keep an icon, even if an association for them was loaded.
            foreach (var knownDevice in m_project.PhysicalNetwork.Nodes.OfType<IKnownDeviceNode>())
                m_cache.Remove(knownDevice.Id);
            // Iterates a snapshot because entries are removed from the dictionary inside the loop.
            foreach (var entry in m_cache.ToList())
            {
                if (
                    m_project.PhysicalNetwork.Nodes.OfType<IUnknownDeviceNode>().All(n => n.Id != entry.Key))
                    m_cache.Remove(entry.Key);
            }

            foreach (var file in m_fileSystemService.EnumerateFiles(ClipartImagesDirectory))
            {
                // Files are compared by name only and case-insensitively; any file not used by a
                // remaining entry is deleted.
                if (!m_cache.Values.Any(
                    v =>
                        string.Equals(v.ImageFileName, Path.GetFileName(file), StringComparison.OrdinalIgnoreCase)))
                    m_fileSystemService.DeleteFile(file);
            }

            SaveCache();
        }

        private void SaveCache()
        {
            m_fileSystemService.CreateDirectory(ClipartDirectory );
            // The whole file is rewritten from the cache, with ids in the hyphenated "D" form that
            // Guid.Parse reads back in PrepareCache.
            m_xmlIo.Save(ClipartAssociationsFile,
                new XDocument(new XElement("Associations",
                    m_cache.Select(
                        e =>
                            new XElement("Association",
                                new XAttribute("DeviceId", e.Key.ToString("D")),
                                new XAttribute("ImageFileName", e.Value.ImageFileName))))));
        }
    }
}

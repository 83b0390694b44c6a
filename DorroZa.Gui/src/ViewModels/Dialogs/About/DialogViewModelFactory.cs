/*
 * Holds the About dialog's dependencies so that Create can build a new DialogViewModel on each
 * call. The constructor only stores its arguments without null checks. A null therefore surfaces
 * as ArgumentNullException from the DialogViewModel constructor when Create runs, not here.
 */
using DorroZa.Common;
using DorroZa.Gui.CrashDump;
using System.Linq.Expressions;
namespace DorroZa.Gui.ViewModels.Dialogs.About
{
    public class DialogViewModelFactory : IDialogViewModelFactory
    {
        private readonly VendorBranding.IVendor m_vendor;
        private readonly IAssemblyQueryFactory m_assemblyQueryFactory;
        private readonly IDialogService m_dialogService;
        private readonly ITimeProvider m_timeProvider;
        private readonly ITempFileSystemService m_tempFileSystemService;
        private readonly IFileSystemService m_fileSystemService;
        private readonly ICommandLineSwitches m_commandLineSwitches;
        private readonly IZipService m_zipService;

        public DialogViewModelFactory(
            VendorBranding.IVendor vendor,
            IAssemblyQueryFactory assemblyQueryFactory,
            IDialogService dialogService, 
            ITimeProvider timeProvider, 
            ITempFileSystemService tempFileSystemService, 
            IFileSystemService fileSystemService, 
            ICommandLineSwitches commandLineSwitches,
            IZipService zipService)
        {
            m_vendor = vendor;
            m_assemblyQueryFactory = assemblyQueryFactory;
            m_dialogService = dialogService;
            m_timeProvider = timeProvider;
            m_tempFileSystemService = tempFileSystemService;
            m_fileSystemService = fileSystemService;
            m_commandLineSwitches = commandLineSwitches;
            m_zipService = zipService;
        }

        /// <summary>
        /// Returns a new instance on every call and caches nothing. Each call therefore parses the
        /// license resource and wires its hyperlinks again.
        /// </summary>
        public IDialogViewModel Create()
        {
            return new DialogViewModel(
                m_vendor, m_assemblyQueryFactory, m_dialogService, 
                m_timeProvider, m_tempFileSystemService, m_fileSystemService, 
                m_commandLineSwitches,
                m_zipService);
        }
    }
}

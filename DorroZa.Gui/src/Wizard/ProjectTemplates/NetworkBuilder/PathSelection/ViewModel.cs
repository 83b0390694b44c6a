/*
 * Backs the page where the operator picks a network builder project template file, enters its
 * password if one is needed, and chooses a local network interface. Every change to the path or
 * password loads the template again at once. The outcome of that load drives the validation
 * messages, the screenshot preview and whether the wizard may advance. When the page is hidden,
 * the loaded template and the chosen adapter are handed to the shared WorkFlowContext for the
 * later pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder;
using DorroZa.Common;
using DorroZa.DataAccess.ProjectTemplates;
using DorroZa.Gui.ViewModels;
using DorroZa.Gui.ViewModels.Dialogs.NetworkScreenshot;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.PathSelection
{
	public class ViewModel : PageViewModelBase
	{
		private readonly WorkFlowContext m_workFlowContext;

		private bool m_requiresPassword;
		private bool m_isPasswordValid;
		private NetworkAdapterViewModel m_selectedInterface;
		private IProjectTemplate m_loadedProjectTemplate;
		private Exception m_loadException;
		public ViewModel(WorkFlowContext workFlowContext)
		{
			if (workFlowContext == null) throw new ArgumentNullException(nameof(workFlowContext));

			m_workFlowContext = workFlowContext;

			Browse = new RelayCommand(DoBrowseFile);
			ShowScreenShot = new RelayCommand(DoShowScreenShot);
			// Network adapters are enumerated once, here; LocalInterfaces is not refilled
			// afterwards.
			LocalInterfaces = new ObservableCollection<NetworkAdapterViewModel>(GetNetworkAdapters().Select(a => new NetworkAdapterViewModel(a)));
		}

		public ICommand ShowScreenShot { get; }

		private void DoShowScreenShot()
		{
			m_workFlowContext.DialogService.ShowModal<IDialogViewModel>(m_workFlowContext.NetworkScreenshotDialogViewModelFactory.Create(ScreenShot), false);
		}

		public ICommand Browse { get; }

		public string Path
		{
			get
			{
				return m_workFlowContext.Path;
			}
			// The template is loaded before AllowStepPage is recomputed, because ValidatePath
			// reads the load error that PreloadProjectTemplate records.
			set
			{
				if (string.Equals(Path, value, StringComparison.Ordinal)) return;

				m_workFlowContext.Path = value;
				PreloadProjectTemplate();

				AllowStepPage = EvaluateAllowStepPage();
				RaisePropertyChanged(nameof(Path));
			}
		}

		/// <summary>
		/// Loads the template at Path with the current Password and records the outcome. Success
		/// clears both flags. InvalidPasswordException marks a password as required. Any other
		/// error is kept for ValidatePath. The loaded template is cleared first so that a failed
		/// load never leaves an earlier file's template behind. The preview is refreshed in every
		/// case.
		/// </summary>
		private void PreloadProjectTemplate()
		{
			try
			{
				m_loadException = null;
				m_loadedProjectTemplate = null;
				m_loadedProjectTemplate = m_workFlowContext.ProjectTemplateDataAccessService.Load(m_workFlowContext.Path, m_workFlowContext.Password);
				m_requiresPassword = false;
				m_isPasswordValid = true;
			}
			catch (InvalidPasswordException)
			{
				m_requiresPassword = true;
				m_isPasswordValid = false;
			}
			catch (Exception error)
			{
				m_loadException = error;
				m_requiresPassword = false;
				m_isPasswordValid = false;
			}
			finally
			{
				UpdatePreview();
			}
		}

		public string Password
		{
			get
			{
				return m_workFlowContext.Password;
			}
			// Each change to the password reloads the file, so a correct password is recognised as
			// soon as it is complete.
			set
			{
				if (string.Equals(Password, value, StringComparison.Ordinal)) return;

				m_workFlowContext.Password = value;
				PreloadProjectTemplate();
				AllowStepPage = EvaluateAllowStepPage();
				RaisePropertyChanged(nameof(Password));
			}
		}

		public bool RequiresPassword => m_requiresPassword;

		/// <summary>
		/// Password validity is not part of this check; a wrong password is blocked instead by
		/// OnHiding.
		/// </summary>
		private bool EvaluateAllowStepPage()
		{
			return ValidatePath(m_workFlowContext.Path) == null &&
				   ValidateLocalInterface(SelectedInterface) == null;
		}

		private void DoBrowseFile()
		{
			var file = m_workFlowContext.DialogService.OpenFileDialog(
				m_workFlowContext.ApplicationSettings.DefaultProjectTemplateFolder,
				"",
				"*.tprj",
				"Template project files (*.tprj)|*.tprj|All files (*.*)|*.*");

			// A null result from the dialog leaves Path unchanged.
			if (file == null) return;

			Path = file;
		}

		protected override void InitalizeValidationRules(IValidationRuleRegistrar registrar)
		{
			registrar.AddRule(() => Path, ValidatePath);
			registrar.AddRule(() => Password, ValidatePassword);
			registrar.AddRule(() => SelectedInterface, ValidateLocalInterface);
		}

		/// <summary>
		/// An InvalidPasswordException does not set m_loadException, so a path that only lacks a
		/// password passes this rule.
		/// </summary>
		private string ValidatePath(string value)
		{
			if (string.IsNullOrWhiteSpace(value)) return "You must select a project template.";
			return m_loadException?.Message;
		}

		/// <summary>
		/// Ignores its argument and reports from the state left by the last load.
		/// </summary>
		private string ValidatePassword(string value)
		{
			if (!m_requiresPassword || m_isPasswordValid) return null;
			return "Please provide a valid password.";
		}

		private string ValidateLocalInterface(NetworkAdapterViewModel adapter)
		{
			if (adapter == null) return "Please select a network interface.";
			return null;
		}

		/// <summary>
		/// SelectedInterface must be set before the page is hidden, because its Model is read here.
		/// </summary>
		public override void OnPageHidden()
		{
			m_workFlowContext.ProjectTemplate = m_loadedProjectTemplate;
			m_workFlowContext.SelectedNetworkInterface = SelectedInterface.Model;
		}

		/// <summary>
		/// Cancels leaving the page while a password is required and the last load with it failed.
		/// </summary>
		public override void OnHiding(HidingEvent @event)
		{
			@event.IsCancelled = ValidatePassword(Password) != null;
		}

		public ObservableCollection<NetworkAdapterViewModel> LocalInterfaces { get; }

		public NetworkAdapterViewModel SelectedInterface
		{
			set
			{
				if (Equals(m_selectedInterface, value)) return;
				m_selectedInterface = value;
				RaisePropertyChanged(nameof(SelectedInterface));
				AllowStepPage = EvaluateAllowStepPage();
			}
			get
			{
				return m_selectedInterface;
			}
		}

		private IEnumerable<INetworkAdapter> GetNetworkAdapters()
		{
			return m_workFlowContext.LocalInterfaceService.Enumerate().Select(@interface => new Models.PhysicalNetwork.NetworkAdapter(@interface.Addresses,
				@interface.Name,
				@interface.AdapterDescription,
				@interface.Mac));
		}

		private BitmapSource screenShot;

		/// <summary>
		/// HasScreenShot is derived from this value, so its change is raised as well.
		/// </summary>
		public BitmapSource ScreenShot
		{
			set
			{
				if (Equals(screenShot, value)) return;
				screenShot = value;
				RaisePropertyChanged(nameof(HasScreenShot));
				RaisePropertyChanged(nameof(ScreenShot));
			}
			get => screenShot;
		}

		public bool HasScreenShot => ScreenShot != null;

		/// <summary>
		/// Decodes the template's screenshot bytes into an image, or sets null when there are none
		/// or decoding fails. OnLoad caching reads the whole stream during EndInit, which lets the
		/// stream be disposed right after. Freeze then makes the image read-only.
		/// </summary>
		private void UpdatePreview()
		{
			if (m_loadedProjectTemplate == null || m_loadedProjectTemplate.Screenshot == null)
			{
				ScreenShot = null;
			}
			else
			{
				try
				{
					var image = new BitmapImage();
					using (var stream = new MemoryStream(m_loadedProjectTemplate.Screenshot))
					{
						stream.Position = 0;
						image.BeginInit();
						image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
						image.CacheOption = BitmapCacheOption.OnLoad;
						image.UriSource = null;
						image.StreamSource = stream;
						image.EndInit();
					}
					image.Freeze();
					ScreenShot = image;
				}
				catch (Exception)
				{
					ScreenShot = null;
				}
			}
		}
	}
}

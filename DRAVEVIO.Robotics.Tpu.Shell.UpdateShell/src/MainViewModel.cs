/*
 * Acts as the WPF view model for the shell's main window. It follows the robot controller's
 * startup mode and state through RobStartup callbacks, asks UpdateManager for USB and controller
 * updates and installs them with progress shown in bound properties, then starts the FP app
 * through a protocol string or a custom launcher. Init has to run before any command or handler
 * that uses _updateManager or _rwsClient. Once SubscribeStartupMode has been called, reaching
 * System mode subscribes to state changes, and a Running state leads to language sync, a
 * credential check, an update check and install, and the app start. The CheckingForUpdates and
 * UpdateInProgress flags stop a new check from starting while one is running, and they feed the
 * bound visibility and enabled properties.
 */
using DRAVEVIO.Robotics.Tpu.Common;
using DRAVEVIO.Robotics.Tpu.Logging.Core;
using DRAVEVIO.Robotics.Tpu.Resources;
using DRAVEVIO.Robotics.Tpu.Shell.Settings;
using DRAVEVIO.Robotics.Tpu.Shell.Update;
using DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.View;
using DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.ViewModel;
using MvvmHelpers;
using MvvmHelpers.Commands;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.API;
using RobotStudio.Services.RobApi.Transport.FileTransfer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;
namespace DRAVEVIO.Robotics.Tpu.Shell;

public class MainViewModel : ObservableObject, IDisposable
{
	/// <summary>
	/// Result of GetCredentialAccessStatus: Default when the check with no credential string
	/// passes, Custom when the Username:Password pair passes, None when both are refused.
	/// </summary>
	private enum CredentialType
	{
		None,
		Default,
		Custom
	}

	/// <summary>
	/// Guards the lazy creation of the shared instance in Instance.
	/// </summary>
	private static readonly object objlock = new object();

	/// <summary>
	/// Settings object read once in the constructor. Language and FallbackBaselineState are written
	/// back to it later.
	/// </summary>
	private readonly PlatformSettings _settings;

	/// <summary>
	/// Created in Init, so it stays null until Init reaches that step, and also when production
	/// mode returns early.
	/// </summary>
	private UpdateManager _updateManager;

	/// <summary>
	/// Built by CreateRwsClient from the settings credentials and handed to the UpdateManager
	/// constructor; it stays null when ControllerUpdates is off.
	/// </summary>
	private IRobFileTransfer _filetransfer;

	/// <summary>
	/// Controller web-service client built in CreateRwsClient. Its credential string is replaced
	/// after a successful Apply in ApplyPasswordCommand.
	/// </summary>
	private RwsClient _rwsClient;

	private string _startupDetails;

	/// <summary>
	/// The "user:password" pair from settings. Apply compares the entered pair against it to decide
	/// whether custom credentials are in use.
	/// </summary>
	private string _defaultCredentialString;

	/// <summary>
	/// Set to true only when an applied pair differs from the default.
	/// CreateProtocolActivationString adds encrypted credentials to the launch string only while
	/// this is true.
	/// </summary>
	private bool _isUsingCustomCredentials;

	/// <summary>
	/// A new source is created for each InstallUpdates run and disposed at its end, so outside a
	/// run it is null. The mode-change handler cancels through it with a null check.
	/// </summary>
	private CancellationTokenSource _installUpdatesCancellationSource;

	/// <summary>
	/// Browser view created on the first BrowserStartCmd and reused on later runs.
	/// </summary>
	private UpdateShell.View.Browser _browserInstance;

	private RobStartupState _controllerStartupInfo;

	private bool _isUpdateLongRunning;

	private ObservableCollection<UpdateInfo> _availableUpdates;

	private ObservableCollection<string> _installationResult;

	private string _installInfoText;

	private double _progressPercent;

	private bool _isProgressIndeterminate;

	private bool _updateInProgress;

	private bool _checkingForUpdates;

	private UpdateInfo selectedUpdate;

	private bool _invalidCredentials;

	private bool _userCredentialsInvalid;

	private bool _showCredentialsDialog;

	private bool _showSaveLogsDialog;

	private bool _showSaveLogsConfirmation;

	private bool _osImageDialogVisible;

	private string _logFilesSaveLocation;

	private bool _advancedMode;

	private bool _productionMode;

	private static MainViewModel _instance;

	private bool _isTpu;

	private Frame contentFrame;

	/// <summary>
	/// Set and cleared by SubscribeStartupInfo and UnsubscribeStartupInfo so that a repeated
	/// subscribe registers only one handler.
	/// </summary>
	private bool IsSubscribedStartupInfo;

	private bool IsSubscribedStartupMode;

	private bool fpAppInstalled;

	private bool restartDialogVisible;

	private string _osUpdateMessage;

	/// <summary>
	/// Starts as Unknown. RobStartup_StartupModeChanged ignores a reported mode equal to this
	/// field, so a first report of Unknown does nothing.
	/// </summary>
	private RobStartupMode _controllerMode = RobStartupMode.Unknown;

	private Visibility _updateDialogVisibility = Visibility.Collapsed;

	/// <summary>
	/// The part of AvailableUpdates left after UpdateManager.FilterUpdates. GetUpdates replaces
	/// this collection rather than clearing it.
	/// </summary>
	private ObservableCollection<UpdateInfo> newUpdates = new ObservableCollection<UpdateInfo>();

	private ObservableCollection<InstallComponentViewModel> _installedApps = new ObservableCollection<InstallComponentViewModel>();

	private bool _OSImageFilePresent = false;

	private bool disposed = false;

	public UpdateShell.ViewModel.BrowserVM BrowserVM { get; set; }

	public RobStartupMode ControllerMode
	{
		get
		{
			return _controllerMode;
		}
		set
		{
			// Raises the four mode-dependent properties only when the mode actually changed.
			if (SetProperty(ref _controllerMode, value))
			{
				OnPropertyChanged("ModeFriendlyName");
				OnPropertyChanged("RwInstallerButtonVisibility");
				OnPropertyChanged("ConnectionToController");
				OnPropertyChanged("LaunchAppBtnVisibility");
			}
		}
	}

	public RobStartupState ControllerStartupInfo
	{
		get
		{
			return _controllerStartupInfo;
		}
		set
		{
			// The derived properties below also depend on the startup state, so they are raised
			// again when it changes.
			if (SetProperty(ref _controllerStartupInfo, value))
			{
				OnPropertyChanged("ModeFriendlyName");
				OnPropertyChanged("ConnectionToController");
				OnPropertyChanged("LaunchAppBtnVisibility");
			}
		}
	}

	public bool IsUpdateLongRunning
	{
		get
		{
			return _isUpdateLongRunning;
		}
		set
		{
			SetProperty(ref _isUpdateLongRunning, value, "IsUpdateLongRunning");
		}
	}

	public string StartupDetails
	{
		get
		{
			return _startupDetails;
		}
		set
		{
			SetProperty(ref _startupDetails, value, "StartupDetails");
		}
	}

	/// <summary>
	/// Picks the status text. System plus Running shows the invalid-credentials text or the
	/// connected text. System with any other state X looks up the key "RobStartupState_X".
	/// InstallerSystem shows installer mode, and every other mode shows the waiting text.
	/// </summary>
	public string ModeFriendlyName => ControllerMode switch
	{
		RobStartupMode.System => ControllerStartupInfo switch
		{
			RobStartupState.Running => InvalidCredentials ? ResourceLocator.GetString("MainWindow_InvalidControllerCredentials") : ResourceLocator.GetString("MainWindow_ConnectedToController"), 
			_ => ResourceLocator.GetString($"RobStartupState_{ControllerStartupInfo}"), 
		}, 
		RobStartupMode.InstallerSystem => ResourceLocator.GetString("MainWindow_ControllerInstallerMode"), 
		_ => ResourceLocator.GetString("MainWindow_WaitingForController"), 
	};

	public static string AppVersion
	{
		get
		{
			Version version = Assembly.GetEntryAssembly().GetName().Version;
			return $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
		}
	}

	public static string OsVersion => RegistryHelper.GetOsImageVersion().ToString();

	public ObservableCollection<UpdateInfo> AvailableUpdates
	{
		get
		{
			return _availableUpdates;
		}
		private set
		{
			SetProperty(ref _availableUpdates, value, "AvailableUpdates");
		}
	}

	public Visibility UpdateDialogVisibility
	{
		get
		{
			return _updateDialogVisibility;
		}
		set
		{
			SetProperty(ref _updateDialogVisibility, value, "UpdateDialogVisibility");
			// FrameEnabled depends on this visibility, so it is raised after every set, even when
			// the value did not change.
			OnPropertyChanged("FrameEnabled");
		}
	}

	public Visibility BrowserVisibility
	{
		get
		{
			if (!SettingsManager.Settings.EnableBrowser)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	/// <summary>
	/// True only when the update dialog is not Visible and neither an install nor a check is
	/// running. For example, Collapsed, UpdateInProgress false and CheckingForUpdates true gives
	/// false.
	/// </summary>
	public bool FrameEnabled
	{
		get
		{
			if (!(UpdateDialogVisibility == Visibility.Visible) && !UpdateInProgress)
			{
				return !CheckingForUpdates;
			}
			return false;
		}
	}

	public ObservableCollection<UpdateInfo> NewUpdates
	{
		get
		{
			return newUpdates;
		}
		private set
		{
			this.SetProperty(ref newUpdates, value, "NewUpdates");
		}
	}

	public ObservableCollection<string> InstallationResult
	{
		get
		{
			return _installationResult;
		}
		private set
		{
			SetProperty(ref _installationResult, value, "InstallationResult");
		}
	}

	public ObservableCollection<InstallComponentViewModel> InstalledApps
	{
		get
		{
			return _installedApps;
		}
		private set
		{
			SetProperty(ref _installedApps, value, "InstalledApps");
		}
	}

	public Command RestartCmd { get; }

	public Command CancelRestartCmd { get; }

	public Command UninstallFpApp { get; }

	public Command RevertCommand { get; }

	public string InstallInfoText
	{
		get
		{
			return _installInfoText;
		}
		private set
		{
			SetProperty(ref _installInfoText, value, "InstallInfoText");
		}
	}

	public double ProgressPercent
	{
		get
		{
			return _progressPercent;
		}
		private set
		{
			SetProperty(ref _progressPercent, value, "ProgressPercent");
		}
	}

	public bool IsProgressIndeterminate
	{
		get
		{
			return _isProgressIndeterminate;
		}
		private set
		{
			SetProperty(ref _isProgressIndeterminate, value, "IsProgressIndeterminate");
		}
	}

	public UpdateInfo SelectedUpdate
	{
		get
		{
			return selectedUpdate;
		}
		set
		{
			SetProperty(ref selectedUpdate, value, "SelectedUpdate");
			// InstallCmd can run only with a selection, so its CanExecute state is refreshed on
			// every change.
			InstallCmd?.RaiseCanExecuteChanged();
		}
	}

	public AsyncCommand InstallCmd { get; private set; }

	public AsyncCommand<object> SaveLogsCommand { get; }

	public AsyncCommand<object> ApplyPasswordCommand { get; private set; }

	public AsyncCommand InstallUpdatesCmd { get; }

	public AsyncCommand CancelUpdatesCmd { get; }

	public AsyncCommand<string> OSImageInstallerStartCmd { get; }

	public Command BrowserStartCmd { get; }

	public bool UpdateInProgress
	{
		get
		{
			return _updateInProgress;
		}
		private set
		{
			// Four bound properties depend on this flag, and they are raised whether or not the
			// value changed.
			SetProperty(ref _updateInProgress, value, "UpdateInProgress");
			OnPropertyChanged("UpdateProgressVisibility");
			OnPropertyChanged("CheckingForUpdatesVisibility");
			OnPropertyChanged("FrameEnabled");
			OnPropertyChanged("BackButtonVisibility");
		}
	}

	public bool CheckingForUpdates
	{
		get
		{
			return _checkingForUpdates;
		}
		private set
		{
			// The same dependents as UpdateInProgress, since both flags are read by them.
			SetProperty(ref _checkingForUpdates, value, "CheckingForUpdates");
			OnPropertyChanged("CheckingForUpdatesVisibility");
			OnPropertyChanged("UpdateProgressVisibility");
			OnPropertyChanged("FrameEnabled");
			OnPropertyChanged("BackButtonVisibility");
		}
	}

	public bool InvalidCredentials
	{
		get
		{
			return _invalidCredentials;
		}
		private set
		{
			SetProperty(ref _invalidCredentials, value, "InvalidCredentials");
			// ModeFriendlyName and ConnectionToController both read this flag.
			OnPropertyChanged("ModeFriendlyName");
			OnPropertyChanged("ConnectionToController");
		}
	}

	public bool UserCredentialsInvalid
	{
		get
		{
			return _userCredentialsInvalid;
		}
		private set
		{
			SetProperty(ref _userCredentialsInvalid, value, "UserCredentialsInvalid");
		}
	}

	public bool ShowCredentialsDialog
	{
		get
		{
			return _showCredentialsDialog;
		}
		private set
		{
			SetProperty(ref _showCredentialsDialog, value, "ShowCredentialsDialog");
		}
	}

	public bool ShowSaveLogsDialog
	{
		get
		{
			return _showSaveLogsDialog;
		}
		private set
		{
			SetProperty(ref _showSaveLogsDialog, value, "ShowSaveLogsDialog");
		}
	}

	public bool ShowSaveLogsConfirmation
	{
		get
		{
			return _showSaveLogsConfirmation;
		}
		private set
		{
			SetProperty(ref _showSaveLogsConfirmation, value, "ShowSaveLogsConfirmation");
		}
	}

	public bool OsImageDialogVisible
	{
		get
		{
			return _osImageDialogVisible;
		}
		private set
		{
			SetProperty(ref _osImageDialogVisible, value, "OsImageDialogVisible");
		}
	}

	public string LogFilesSaveLocation
	{
		get
		{
			return _logFilesSaveLocation;
		}
		private set
		{
			SetProperty(ref _logFilesSaveLocation, value, "LogFilesSaveLocation");
		}
	}

	public bool AdvancedMode
	{
		get
		{
			return _advancedMode;
		}
		set
		{
			SetProperty(ref _advancedMode, value, "AdvancedMode");
		}
	}

	public bool ProductionMode
	{
		get
		{
			return _productionMode;
		}
		set
		{
			if (SetProperty(ref _productionMode, value, "ProductionMode"))
			{
				OnPropertyChanged("BackButtonVisibility");
			}
		}
	}

	/// <summary>
	/// Installer mode counts as connected no matter what the credentials are. System mode counts
	/// only when Running with valid credentials. Any other mode is not connected.
	/// </summary>
	public bool ConnectionToController
	{
		get
		{
			if (ControllerMode != RobStartupMode.InstallerSystem)
			{
				if (ControllerMode == RobStartupMode.System && ControllerStartupInfo == RobStartupState.Running)
				{
					return !InvalidCredentials;
				}
				return false;
			}
			return true;
		}
	}

	public Visibility UpdateProgressVisibility
	{
		get
		{
			if (!UpdateInProgress)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	public Visibility CheckingForUpdatesVisibility
	{
		get
		{
			if (!CheckingForUpdates)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	public Visibility RwInstallerButtonVisibility
	{
		get
		{
			if (ControllerMode != RobStartupMode.InstallerSystem)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	/// <summary>
	/// Hidden on the Start page, during a check or install, and in production mode.
	/// ContentFrame_Navigated raises it again after each navigation because the page test cannot
	/// raise a change by itself.
	/// </summary>
	public Visibility BackButtonVisibility => (ContentFrame?.Content is Start || CheckingForUpdates || UpdateInProgress || ProductionMode) ? Visibility.Collapsed : Visibility.Visible;

	public Visibility OSImageInstallerStartVisibility
	{
		get
		{
			if (!OSImageFilePresent)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	/// <summary>
	/// Shown only when the FP app is installed and the controller is in System mode; FpAppInstalled
	/// and ControllerMode both raise it.
	/// </summary>
	public Visibility LaunchAppBtnVisibility
	{
		get
		{
			if (!FpAppInstalled || ControllerMode != RobStartupMode.System)
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	/// <summary>
	/// Lazily creates one shared instance under objlock.
	/// </summary>
	public static MainViewModel Instance
	{
		get
		{
			lock (objlock)
			{
				if (_instance == null)
				{
					_instance = new MainViewModel();
				}
				return _instance;
			}
		}
	}

	/// <summary>
	/// Assigning a non-null frame hooks its Navigated event so that BackButtonVisibility is
	/// recalculated after each page change.
	/// </summary>
	public Frame ContentFrame
	{
		get
		{
			return contentFrame;
		}
		set
		{
			contentFrame = value;
			if (contentFrame != null)
			{
				contentFrame.Navigated += ContentFrame_Navigated;
			}
		}
	}

	public bool IsTpu
	{
		get
		{
			return _isTpu;
		}
		set
		{
			SetProperty(ref _isTpu, value, "IsTpu");
		}
	}

	/// <summary>
	/// Borderless on the TPU and a normal bordered window elsewhere.
	/// </summary>
	public WindowStyle MainWindowStyle
	{
		get
		{
			if (!IsTpu)
			{
				return WindowStyle.SingleBorderWindow;
			}
			return WindowStyle.None;
		}
	}

	/// <summary>
	/// WPF allows window transparency only with WindowStyle.None, so this follows the style.
	/// </summary>
	public bool AllowTransparency => MainWindowStyle == WindowStyle.None;

	public string Username { get; set; }

	public SecureString Password { get; set; }

	/// <summary>
	/// Has no equality check: every set raises OSImageInstallerStartVisibility.
	/// </summary>
	public bool OSImageFilePresent
	{
		get
		{
			return _OSImageFilePresent;
		}
		set
		{
			_OSImageFilePresent = value;
			OnPropertyChanged("OSImageInstallerStartVisibility");
		}
	}

	public bool FpAppInstalled
	{
		get
		{
			return fpAppInstalled;
		}
		private set
		{
			// LaunchAppBtnVisibility depends on this flag, so it is raised only when the flag
			// really changed.
			if (SetProperty(ref fpAppInstalled, value, "FpAppInstalled"))
			{
				OnPropertyChanged("LaunchAppBtnVisibility");
			}
		}
	}

	public bool RestartDialogVisible
	{
		get
		{
			return restartDialogVisible;
		}
		private set
		{
			SetProperty(ref restartDialogVisible, value, "RestartDialogVisible");
		}
	}

	public string OsUpdateMessage
	{
		get
		{
			return _osUpdateMessage;
		}
		private set
		{
			SetProperty(ref _osUpdateMessage, value, "OsUpdateMessage");
		}
	}

	/// <summary>
	/// Builds all commands up front. _updateManager and _rwsClient are still null here, so commands
	/// that use them work only after Init, and after CreateRwsClient for the credential check.
	/// </summary>
	public MainViewModel()
	{
		_settings = SettingsManager.Settings;
		IsTpu = DeviceHelper.IsRunOnTpu;
		AvailableUpdates = new ObservableCollection<UpdateInfo>();
		InstallationResult = new ObservableCollection<string>();
		// Restarts the device through DeviceHelper, then hides the confirmation dialog. Errors are
		// only logged.
		RestartCmd = new Command(() =>
		{
			try
			{
				Log.Information("Restarting TPU");
				DeviceHelper.Restart();
				ShowHideRestartConfirmationDialog(show: false);
			}
			catch (Exception e)
			{
				Log.Exception(e, "Error restarting TPU");
			}
		});
		CancelRestartCmd = new Command(() =>
		{
			ShowHideRestartConfirmationDialog(show: false);
		});
		// Runs RemoveFpApp on the thread pool and resumes on the captured context, so the finally
		// block updates bound state from the caller's context. A non-zero exit code is logged as
		// an error.
		UninstallFpApp = new Command(async () =>
		{
			bool fallbackBaselineRequested = false;
			try
			{
				Log.Information("Uninstalling FlexPendant app");
				ShowProgressDialog(new UpdateProgress(ResourceLocator.GetString("MainWindow_UninstallingApp"), 0u, isIndeterminate: true, null));
				int exitcode = await Task.Run(() => _updateManager.RemoveFpApp()).ConfigureAwait(continueOnCapturedContext: true);
				if (exitcode != 0)
				{
					Log.Error("Error while trying to uninstall app");
				}
				else
				{
					Log.Information("Uninstalling FlexPendant app successful");
				}
			}
			catch (Exception e)
			{
				Log.Exception(e, "Error while trying to uninstall app");
				// A non-M10Exception returns here, but the finally block still hides the progress
				// dialog and refreshes versions.
				if (!(e is M10Exception ex))
				{
					return;
				}
				// When the exception asks for the fallback baseline, the flag makes the finally
				// block leave the progress dialog up while the fallback takes over.
				if (ex.InvokeFallbackBaseLine)
				{
					fallbackBaselineRequested = true;
					UpdateShell.App.InvokeFallbackBaseline();
				}
			}
			finally
			{
				if (!fallbackBaselineRequested)
				{
					HideProgressDialog();
					RefreshInstalledVersion();
				}
			}
		});
		// The parameter comes from the context menus built in GetWellKnownVersions. "Installer"
		// and "UpdateShell" revert the matching component, and a successful shell revert shuts the
		// application down. Any other string only refreshes versions, and a non-string parameter
		// does nothing.
		RevertCommand = new Command(async delegate(object param)
		{
			if (param is string)
			{
				if (param.Equals("Installer"))
				{
					if (!_updateManager.RevertToPrevInstaller())
					{
						await ShowErrorMessage(ResourceLocator.GetString("MainWindow_FailedToRevert")).ConfigureAwait(continueOnCapturedContext: false);
					}
				}
				else if (param.Equals("UpdateShell"))
				{
					if (!_updateManager.RevertToPrevUpdateShell())
					{
						await ShowErrorMessage(ResourceLocator.GetString("MainWindow_FailedToRevert")).ConfigureAwait(continueOnCapturedContext: false);
					}
					else
					{
						Application.Current.Shutdown();
					}
				}
				RefreshInstalledVersion();
			}
		});
		// An OS image selection goes back to the Start page and opens the confirmation dialog
		// instead of installing straight away. Any other selection is installed on its own as a
		// one-item list.
		InstallCmd = new AsyncCommand(async delegate
		{
			if (SelectedUpdate != null)
			{
				if (SelectedUpdate.UpdateType == UpdateType.OSImage)
				{
					ContentFrame.Navigate(new Start());
					await OSImageInstallerStartCmd.ExecuteAsync("ShowDialog").ConfigureAwait(continueOnCapturedContext: false);
				}
				else
				{
					List<UpdateInfo> updates = new List<UpdateInfo> { selectedUpdate };
					await InstallUpdates(updates).ConfigureAwait(continueOnCapturedContext: false);
				}
			}
		}, (object o) => SelectedUpdate != null);
		// Runs from the update dialog. It installs a snapshot of NewUpdates, then starts the FP
		// app if the controller counts as connected.
		InstallUpdatesCmd = new AsyncCommand(async delegate
		{
			Log.Information("User installing update(s)");
			HideUpdateDialog();
			await InstallUpdates(NewUpdates.ToList()).ConfigureAwait(continueOnCapturedContext: false);
			if (ConnectionToController)
			{
				await StartFlexPendantApp().ConfigureAwait(continueOnCapturedContext: false);
			}
		});
		// Closes the dialog without installing, but still starts the app when connected.
		CancelUpdatesCmd = new AsyncCommand(async delegate
		{
			Log.Information("User canceled updates");
			HideUpdateDialog();
			if (ConnectionToController)
			{
				await StartFlexPendantApp().ConfigureAwait(continueOnCapturedContext: false);
			}
		});
		// "Show" and "Cancel" toggle the dialog. "Apply" tests the entered pair against the
		// controller. On success it clears both invalid flags, switches the client and the file
		// transfer to the new pair, then runs the update check and the app start. On failure it
		// only sets UserCredentialsInvalid.
		ApplyPasswordCommand = new AsyncCommand<object>(async delegate(object parameter)
		{
			try
			{
				switch (parameter as string)
				{
				case "Cancel":
					Log.Information("User cancels credentials");
					ShowCredentialsDialog = false;
					break;
				case "Show":
					Log.Information("Show credential dialog");
					ShowCredentialsDialog = true;
					break;
				case "Apply":
				{
					Log.Information("Testing user credentials");
					// NetworkCredential turns the SecureString password into the plain string
					// needed for the "user:password" form.
					NetworkCredential networkCredential = new NetworkCredential(Username, Password);
					if (await _rwsClient.GetHasAccess(Username + ":" + networkCredential.Password).ConfigureAwait(continueOnCapturedContext: true))
					{
						Log.Information("User credentials successfully verified");
						InvalidCredentials = false;
						UserCredentialsInvalid = false;
						ShowCredentialsDialog = false;
						_rwsClient.UpdateCredentials(Username + ":" + networkCredential.Password);
						// For example, if the settings pair is "u:p" and the user enters the same
						// pair, this is false, so the launch string carries no credentials.
						_isUsingCustomCredentials = _defaultCredentialString != Username + ":" + networkCredential.Password;
						// Replaces UpdateManager.FileTransfer with a transfer built from the
						// entered pair.
						IRobFileTransfer filetransfer = RobFileTransferFactory.CreateRwsFileTransfer(_settings.RwsAddress, networkCredential, SynchronizationContext.Current);
						UpdateManager.FileTransfer = filetransfer;
						await CheckAndInstallUpdates().ConfigureAwait(continueOnCapturedContext: false);
						await StartFlexPendantApp().ConfigureAwait(continueOnCapturedContext: false);
					}
					else
					{
						Log.Information("User credentials not correct");
						UserCredentialsInvalid = true;
					}
					break;
				}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error handling credentials");
			}
		});
		// "Save" and "Retry" run SaveLogs. "Retry" first closes the no-USB dialog that SaveLogs
		// may open again. "Cancel" and "CloseConfirmation" only close their dialogs.
		SaveLogsCommand = new AsyncCommand<object>(async delegate(object parameter)
		{
			try
			{
				switch (parameter as string)
				{
				case "Save":
					await SaveLogs().ConfigureAwait(continueOnCapturedContext: true);
					break;
				case "Cancel":
					ShowSaveLogsDialog = false;
					break;
				case "Retry":
					ShowSaveLogsDialog = false;
					await SaveLogs().ConfigureAwait(continueOnCapturedContext: true);
					break;
				case "CloseConfirmation":
					ShowSaveLogsConfirmation = false;
					break;
				}
			}
			catch (Exception e)
			{
				Log.Exception(e, "Error restarting TPU");
			}
		});
		OSImageInstallerStartCmd = new AsyncCommand<string>(async delegate(string parameterString)
		{
			try
			{
				// The first OS image entry in AvailableUpdates is used for both the dialog text
				// and the install.
				UpdateInfo osImageUpdate = AvailableUpdates.FirstOrDefault((UpdateInfo u) => u.UpdateType == UpdateType.OSImage);
				switch (parameterString)
				{
				case "ShowDialog":
					if (osImageUpdate == null)
					{
						Log.Error("OS Image update not found");
						break;
					}
					OsUpdateMessage = $"{ResourceLocator.GetString("MainWindow_InstallConfirmationMessage")} {osImageUpdate}";
					OsImageDialogVisible = true;
					break;
				case "Cancel":
					OsImageDialogVisible = false;
					break;
				// If no OS image entry was found, InstallOsImageUpdate logs and returns without
				// touching the progress state.
				case "Install":
					OsImageDialogVisible = false;
					await InstallOsImageUpdate(osImageUpdate).ConfigureAwait(continueOnCapturedContext: false);
					break;
				}
			}
			catch (Exception e)
			{
				Log.Exception(e, "Error triggering OS Image Installer");
			}
		});
		// Creates the browser view and its view model once, hands the view's web view to the view
		// model, and binds them. Later runs only show the existing view in the frame.
		BrowserStartCmd = new Command((object p) =>
		{
			try
			{
				if (_browserInstance == null)
				{
					_browserInstance = new UpdateShell.View.Browser();
				}
				if (BrowserVM == null)
				{
					BrowserVM = new UpdateShell.ViewModel.BrowserVM();
					BrowserVM.Initialize(_browserInstance.WebViewInstance);
					_browserInstance.DataContext = BrowserVM;
				}
				Instance.ContentFrame.Content = _browserInstance;
			}
			catch (Exception e)
			{
				Log.Exception(e, "Failed to initialize ");
			}
		});
	}

	/// <summary>
	/// Checks the checksum unless the update is flagged to skip it. On a mismatch it shows an error
	/// naming the file path and returns before installing. The finally block collapses the dialog
	/// and clears the progress flags on every path. ShutdownApplication is passed through to
	/// UpdateManager.InstallUpdates.
	/// </summary>
	private async Task InstallOsImageUpdate(UpdateInfo osImageUpdate)
	{
		try
		{
			if (osImageUpdate == null)
			{
				Log.Error("OS Image update not found");
				return;
			}
			if (!osImageUpdate.IgnoreChecksumVerification)
			{
				UpdateInProgress = true;
				InstallInfoText = ResourceLocator.GetString("MainWindow_VerifyingChecksumMessage");
				IsProgressIndeterminate = true;
				bool checksumOk = await _updateManager.VerifyChecksum(osImageUpdate).ConfigureAwait(continueOnCapturedContext: false);
				if (!checksumOk)
				{
					string errorMessage = string.Format(CultureInfo.InvariantCulture, ResourceLocator.GetString("MainWindow_ChecksumVerificationFailedMessage"), osImageUpdate.Path);
					MessageBox.Show(errorMessage, ResourceLocator.GetString("Common_Error"), MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}
			}
			await _updateManager.InstallUpdates(new List<UpdateInfo> { osImageUpdate }, (UpdateProgress info) => InstallCallBack(info), ShutdownApplication, _installUpdatesCancellationSource).ConfigureAwait(continueOnCapturedContext: false);
		}
		catch (Exception e)
		{
			Log.Error(e, "Error installing OS Image update");
		}
		finally
		{
			UpdateDialogVisibility = Visibility.Collapsed;
			UpdateInProgress = false;
			IsProgressIndeterminate = false;
		}
	}

	/// <summary>
	/// Reuses the progress dialog as a two-second message, then hides it.
	/// </summary>
	private async Task ShowErrorMessage(string errorMessage)
	{
		ShowProgressDialog(new UpdateProgress(errorMessage, 0u, isIndeterminate: true, null));
		await Task.Delay(2000).ConfigureAwait(continueOnCapturedContext: false);
		HideProgressDialog();
	}

	/// <summary>
	/// Runs on the thread pool. If there is no USB drive it opens the save dialog so the user can
	/// insert one and retry. Otherwise it copies the platform logs, the fallback baseline logs and
	/// the app logs (each only if present) into a temp folder, zips that folder onto the USB stick,
	/// and then shows the saved location. The temp folder is deleted in finally whether or not the
	/// save worked.
	/// </summary>
	internal Task SaveLogs()
	{
		return Task.Run(delegate
		{
			// Uses local time in the form yyyyMMddTHHmmss, so saves made in different seconds get
			// different archive names.
			string logFilesFolderName = $"DiagnosticsFiles_{DateTime.Now:yyyyMMddTHHmmss}";
			string platformLogsPath = Path.Combine(_settings.RootFolder, "Logs");
			// "Replaced" is joined to the root folder string with no separator. A root of
			// D:\Platform gives D:\PlatformReplaced\Logs.
			string replacedPath = Path.Combine(_settings.RootFolder + "Replaced", "Logs");
			string tempPath = Path.Combine(Path.GetTempPath(), logFilesFolderName);
			try
			{
				DriveInfo driveInfo = FileHelper.GetUSBDrives().FirstOrDefault();
				if (driveInfo == null)
				{
					ShowSaveLogsDialog = true;
					return;
				}
				// When no matching folder is found, the folder is created under the first USB
				// drive's root.
				string usbRootfolder = FileHelper.GetUsbFolder(_settings.UsbRootFolder);
				if (usbRootfolder == null)
				{
					usbRootfolder = Path.Combine(driveInfo.RootDirectory.FullName, _settings.UsbRootFolder);
				}
				if (!Directory.Exists(usbRootfolder))
				{
					Directory.CreateDirectory(usbRootfolder);
				}
				string pathToArchiveFile = Path.Combine(usbRootfolder, logFilesFolderName + ".zip");
				// Each source goes into its own subfolder, so the zip separates platform,
				// fallback-baseline and app logs.
				FileHelper.DirectoryCopy(platformLogsPath, Path.Combine(tempPath, "FlexPendant.Platform"), copySubDirs: true, overwriteFiles: true);
				if (Directory.Exists(replacedPath))
				{
					FileHelper.DirectoryCopy(replacedPath, Path.Combine(tempPath, "FlexPendant.Platform_FallbackBaseline"), copySubDirs: true, overwriteFiles: true);
				}
				string appLogsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", "DRAVEVIORobotics.FlexPendant_v6d5zyx203t42", "LocalState", "FlexPendantLogs");
				if (Directory.Exists(appLogsPath))
				{
					FileHelper.DirectoryCopy(appLogsPath, Path.Combine(tempPath, "FlexPendant.App"), copySubDirs: true, overwriteFiles: true);
				}
				Log.Information("Saving FlexPendant Startup Shell diagnostics to " + tempPath);
				ZipFile.CreateFromDirectory(tempPath, pathToArchiveFile);
				LogFilesSaveLocation = pathToArchiveFile;
				ShowSaveLogsConfirmation = true;
				Log.Information("Saving FlexPendant Startup Shell diagnostics successful");
			}
			catch (Exception e)
			{
				Log.Error(e, "Error saving logs");
			}
			finally
			{
				if (Directory.Exists(tempPath))
				{
					FileHelper.DeleteDirectory(new DirectoryInfo(tempPath));
				}
			}
		});
	}

	private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
	{
		OnPropertyChanged("BackButtonVisibility");
	}

	/// <summary>
	/// Does nothing unless the controller is in System mode. A custom launch string in settings
	/// takes priority. Otherwise the app is started through the protocol string only when its
	/// installed version is above 0.0.0.
	/// </summary>
	internal async Task StartFlexPendantApp()
	{
		if (ControllerMode != RobStartupMode.System)
		{
			Log.Information("Controller in system mode, skipping start");
			return;
		}
		if (_settings.FpProcotolLaunchStrIsCustom)
		{
			Log.Debug("Starting custom FlexPendant launcher application");
			await StartProcess(new ProcessStartInfo(_settings.FpProcotolLaunchStr)
			{
				UseShellExecute = true
			}).ConfigureAwait(continueOnCapturedContext: false);
		}
		else if (_updateManager.GetInstalledVersion("DRAVEVIORobotics.FlexPendant") > new Version(0, 0, 0))
		{
			Log.Debug("Starting FlexPendant");
			string protocolString = await CreateProtocolActivationString().ConfigureAwait(continueOnCapturedContext: false);
			await StartProcess(new ProcessStartInfo(protocolString)
			{
				UseShellExecute = true
			}).ConfigureAwait(continueOnCapturedContext: false);
		}
		else
		{
			Log.Information("FlexPendant application not installed, skipping start");
		}
	}

	private async Task<string> CreateProtocolActivationString()
	{
		string protocolString = "flexpendant:";
		try
		{
			if (!ConnectionToController)
			{
				Log.Information("Controller connection not ready, using default string");
			}
			else
			{
				Version flexPendantAppVersion = _updateManager.GetInstalledVersion("DRAVEVIORobotics.FlexPendant");
				if (flexPendantAppVersion >= new Version(1, 14, 3, 0))
				{
					// These query values are fixed literals, not values read from settings.
					protocolString += "?ipaddress=192.168.125.1&local=true&virtual=False&secure=True&systemid={00000000-0000-0000-0000-000000000000}";
					SemanticVersion version = await RobStartup.GetRwVersion().ConfigureAwait(continueOnCapturedContext: false);
					if (version != null)
					{
						Log.Information($"RobotControl SemanticVersion = {version}");
						// Uses Major.Minor.Build.Patch of the version reported by the controller.
						// A null version throws and leads to the bare fallback.
						protocolString += $"&version={version.Major}.{version.Minor}.{version.Build}.{version.Patch}";
					}
					else
					{
						throw new ArgumentException("Could not parse version");
					}
					if (_isUsingCustomCredentials)
					{
						RobotCredentials credentials = new RobotCredentials(Username, new NetworkCredential(string.Empty, Password).Password);
						string credentialString = credentials.GetEncryptedCredentials();
						protocolString = protocolString + "&credentials=" + credentialString;
					}
				}
				else
				{
					Log.Information($"FlexPendant application {flexPendantAppVersion} does not support protocol activation, using flexpendant:");
				}
			}
		}
		catch (Exception e)
		{
			Log.Exception(e, "Error creating protocol activation string, using default flexpendant:");
			protocolString = "flexpendant:";
		}
		try
		{
			// Builds a copy only for logging: the scheme is removed, the query is parsed, and any
			// credentials value becomes "specified". HttpUtility's collection writes the query
			// back URL-encoded. The returned protocolString is left unchanged.
			string queryString = protocolString.Replace("flexpendant:", string.Empty, StringComparison.OrdinalIgnoreCase);
			if (queryString.Length > 0)
			{
				System.Collections.Specialized.NameValueCollection parsedQueryString = System.Web.HttpUtility.ParseQueryString(queryString);
				if (parsedQueryString.AllKeys.Contains("credentials"))
				{
					parsedQueryString.Set("credentials", "specified");
				}
				queryString = $"?{parsedQueryString}";
			}
			Log.Information("Protocol string: flexpendant:" + queryString);
		}
		catch (Exception e)
		{
			Log.Exception(e, "Failed logging protocol string");
		}
		return protocolString;
	}

	/// <summary>
	/// For a custom launcher, a running process with the launch file's name is brought to the front
	/// instead of starting a second one. Otherwise any running FP app is closed first. Any
	/// exception is handed to HandleCorruptFlexPendantApp.
	/// </summary>
	private async Task StartProcess(ProcessStartInfo startInfo)
	{
		try
		{
			Process process;
			if (_settings.FpProcotolLaunchStrIsCustom)
			{
				string fileName = Path.GetFileNameWithoutExtension(startInfo.FileName);
				Log.Debug("Checking if custom launch process " + fileName + " is already running");
				process = Process.GetProcessesByName(fileName).FirstOrDefault();
				if (process != null && !process.HasExited)
				{
					Log.Debug("Bringing process " + process.ProcessName + " to front");
					ProcessHelper.BringProcessToFront(process);
					return;
				}
				Log.Debug("Custom launch process not found");
			}
			else
			{
				StopFlexPendantProcessIfRunning();
			}
			Log.Information("Starting FlexPendant process");
			// With shell execution a protocol launch can return no Process object, so after 500 ms
			// the process is looked up by the configured process name.
			process = Process.Start(startInfo);
			if (process == null)
			{
				await Task.Delay(500).ConfigureAwait(continueOnCapturedContext: false);
				string processName = Path.GetFileNameWithoutExtension(_settings.FpProcessName);
				process = Process.GetProcessesByName(processName).FirstOrDefault();
				if (process == null)
				{
					Log.Error("Could not start process " + processName);
					return;
				}
			}
			process.EnableRaisingEvents = true;
			// Process_Exited uses this event to restart the app or bring the shell back when the
			// app exits.
			process.Exited += Process_Exited;
			ProcessHelper.BringProcessToFront(process);
			// A successful start resets the recovery counter, so HandleCorruptFlexPendantApp's
			// limit counts consecutive failures only.
			if (UpdateShell.App.DataStore.Data.FpAppRecoveryCounter != 0)
			{
				UpdateShell.App.DataStore.Data.FpAppRecoveryCounter = 0;
				UpdateShell.App.DataStore.Save();
			}
		}
		catch (Exception e)
		{
			Log.Exception(e, "Failed starting process");
			await HandleCorruptFlexPendantApp().ConfigureAwait(continueOnCapturedContext: false);
		}
	}

	/// <summary>
	/// Each failed start bumps a persisted counter, drops the controller subscriptions, uninstalls
	/// the app and asks for a device restart. Starting from 0, failures one to three each try a
	/// recovery, leaving the counter at 3. A fourth failure in a row only shows the error box and
	/// skips the restart.
	/// </summary>
	private async Task HandleCorruptFlexPendantApp()
	{
		bool recoveryAborted = false;
		try
		{
			if (UpdateShell.App.DataStore.Data.FpAppRecoveryCounter >= 3)
			{
				Log.Information("Handling corrupt FlexPendant application already attempted, aborting automatic recovery");
				MessageBox.Show("FlexPendant application is corrupt and could not be automatically recovered. Please contact DRAVEVIO support.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				recoveryAborted = true;
				return;
			}
			Log.Error("Handling corrupt FlexPendant application");
			// The counter is saved before the uninstall so that the count still holds if the
			// uninstall or the restart interrupts the flow.
			UpdateShell.App.DataStore.Data.FpAppRecoveryCounter++;
			UpdateShell.App.DataStore.Save();
			UnsubscribeStartupInfo();
			UnsubscribeStartupMode();
			FpAppInstalled = false;
			int uninstallationResult = await _updateManager.RemoveFpApp().ConfigureAwait(continueOnCapturedContext: false);
			if (uninstallationResult == 0)
			{
				Log.Information("FlexPendant application uninstalled successfully");
			}
			else
			{
				Log.Error($"Failed to uninstall FlexPendant application, exit code = {uninstallationResult}");
			}
		}
		catch (Exception e)
		{
			Log.Error(e, "Failed to handle corrupt FlexPendant installation");
		}
		finally
		{
			try
			{
				// The restart is requested whether the uninstall worked, failed or threw; only the
				// aborted case skips it.
				if (!recoveryAborted)
					DeviceHelper.SetRestartDeviceEvent();
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed restarting TPU after installation");
			}
		}
	}

	/// <summary>
	/// Runs once at startup and catches and logs all failures. Production mode returns early, so
	/// the update manager, installed-app list and USB check are never set up in that mode.
	/// </summary>
	internal void Init()
	{
		try
		{
			// Production mode is turned on by a marker file found in the configured USB root
			// folder.
			ProductionMode = FileHelper.IsFilePresentInFolder("M10.ProductionMode", _settings.UsbRootFolder);
			if (ProductionMode)
			{
				Log.Information("Entering production mode");
				ProductionModeVM productionModeVM = new ProductionModeVM();
				ProductionModePage productionModePage = new ProductionModePage
				{
					DataContext = productionModeVM
				};
				ContentFrame.Navigate(productionModePage);
				productionModeVM.Init();
				return;
			}
			// Runs synchronously and can block the calling thread, including a three-second sleep
			// and the calibration tool's whole run.
			InvokeJoystickCalibration();
			// Without controller updates, _rwsClient and _filetransfer stay null and UpdateManager
			// is given a null file transfer.
			if (_settings.ControllerUpdates)
			{
				CreateRwsClient();
				RobStartup.IPAddress = new Uri(_settings.RwsAddress).Host;
			}
			_updateManager = new UpdateManager(_filetransfer, Log.Logger);
			_updateManager.Init();
			// Installed means any version other than the default Version (0.0).
			FpAppInstalled = _updateManager.GetInstalledVersion("DRAVEVIORobotics.FlexPendant") != new Version();
			foreach (InstallComponentViewModel installedApp in GetWellKnownVersions())
			{
				InstalledApps?.Add(installedApp);
			}
			// Started without awaiting, and only when a USB drive is present. It checks USB
			// sources only, so it needs no controller connection.
			Task.Run(async delegate
			{
				if (FileHelper.GetUSBDrives().Any())
				{
					await CheckAndInstallUpdates(usbOnly: true).ConfigureAwait(continueOnCapturedContext: false);
				}
			});
			// Reached only when everything above succeeded, so the persisted unhandled-exception
			// counter is reset only after a good init.
			UpdateShell.App.DataStore.Data.UnhandledExceptionCounter = 0;
			UpdateShell.App.DataStore.Save();
		}
		catch (Exception e)
		{
			Log.Exception(e, "Failed initializing MainViewModel");
		}
	}

	/// <summary>
	/// Closes the first process with the configured name through its main window and logs an error
	/// if that fails; it does not wait for the process to end.
	/// </summary>
	public void StopFlexPendantProcessIfRunning()
	{
		Process process = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(_settings.FpProcessName)).FirstOrDefault();
		if (process != null)
		{
			Log.Debug("Stopping previously started FlexPendant process");
			bool successfulClose = ProcessHelper.CloseUwpMainWindow(process);
			if (!successfulClose)
			{
				Log.Error("Could not stop process");
			}
		}
	}

	public void ShowUpdateDialog()
	{
		UpdateDialogVisibility = Visibility.Visible;
	}

	public void HideUpdateDialog()
	{
		UpdateDialogVisibility = Visibility.Collapsed;
	}

	/// <summary>
	/// Async void event handler. Exits are ignored when a custom launcher is set. Exit code 1
	/// brings the shell window to the front; any other code restarts the app with the configured
	/// launch string. For example, 0 restarts and 1 returns to the shell.
	/// </summary>
	private async void Process_Exited(object sender, EventArgs e)
	{
		if (_settings.FpProcotolLaunchStrIsCustom || !(sender is Process process))
		{
			return;
		}
		int exitcode = process.ExitCode;
		Log.Debug($"Process {_settings.FpProcessName} exited with exit code {exitcode}");
		// ExitCode is read before Close because Process properties cannot be read after Close.
		process.Close();
		if (exitcode != 1)
		{
			Log.Debug("Restarting " + _settings.FpProcessName + " due to invalid exit code");
			await StartProcess(new ProcessStartInfo(_settings.FpProcotolLaunchStr)
			{
				UseShellExecute = true
			}).ConfigureAwait(continueOnCapturedContext: false);
			return;
		}
		try
		{
			Log.Debug($"FlexPendant app exited with {exitcode}. Activating UpdateShell window!");
			await Application.Current.Dispatcher.InvokeAsync(delegate
			{
				Application.Current.MainWindow.Activate();
				Application.Current.MainWindow.Focus();
			});
		}
		catch (Exception ex)
		{
			Log.Debug(ex, "Error when activating MainWindow after FP process exit");
		}
	}

	/// <summary>
	/// Runs only on the TPU when the registry says calibration has not been done. It waits three
	/// seconds, informs the user, hides the main window, runs the tool and waits for it to exit,
	/// then checks the registry again to report success or failure. The outer finally shows the
	/// main window again on every path.
	/// </summary>
	private void InvokeJoystickCalibration()
	{
		try
		{
			try
			{
				if (!DeviceHelper.IsRunOnTpu)
				{
					Log.Information("Joystick calibration skipped when not running on TPU");
				}
				else if (RegistryHelper.JoystickCalibrationPerformed)
				{
					Log.Information("Joystick calibration already performed");
				}
				else
				{
					Log.Information("Waiting 3 seconds before invoking joystick calibration tool");
					Thread.Sleep(3000);
					Log.Information("Joystick calibration not performed, starting calibration sequence");
					MessageBox.Show(Application.Current.MainWindow, ResourceLocator.GetString("JoystickCalibration_Message"), ResourceLocator.GetString("JoystickCalibration_Title"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
					Application.Current.MainWindow.Hide();
					Log.Information("Starting joystick calibration tool");
					string calibrationToolPath = Path.Combine(SettingsManager.Settings.RootFolder, "Apps", "JoystickCalibration", "JoystickCalibration.exe");
					if (!File.Exists(calibrationToolPath))
					{
						Log.Error("Joystick calibration tool not found at " + calibrationToolPath);
						return;
					}
					using Process process = new Process();
					process.StartInfo = new ProcessStartInfo
					{
						UseShellExecute = false,
						CreateNoWindow = true,
						FileName = calibrationToolPath
					};
					process.Start();
					process.WaitForInputIdle();
					// Called after WaitForInputIdle so that the tool's main window handle exists.
					ProcessHelper.DisableMinimizeButton(process.MainWindowHandle);
					process.WaitForExit();
					Log.Information($"Joystick calibration tool exited with code {process.ExitCode}");
					process.Close();
					if (RegistryHelper.JoystickCalibrationPerformed)
					{
						Log.Information("Joystick calibration performed successfully");
					}
					else
					{
						MessageBox.Show(Application.Current.MainWindow, ResourceLocator.GetString("JoystickCalibration_FailedMessage"), ResourceLocator.GetString("JoystickCalibration_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
						Log.Warning("Joystick calibration not performed successfully");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error invoking joystick calibration tool");
			}
		}
		finally
		{
			try
			{
				Application.Current.MainWindow?.Show();
			}
			catch (Exception e)
			{
				Log.Error(e, "Failed showing main window after joystick calibration");
			}
		}
	}

	/// <summary>
	/// Tries the check with no credential string first, then the Username:Password pair. It clears
	/// InvalidCredentials on success but never sets it; callers decide what None means.
	/// </summary>
	private async Task<CredentialType> GetCredentialAccessStatus()
	{
		Log.Debug("Checking credentials");
		if (await _rwsClient.GetHasAccess(null).ConfigureAwait(continueOnCapturedContext: true))
		{
			Log.Debug("Access granted with default credentials");
			InvalidCredentials = false;
			return CredentialType.Default;
		}
		if (await _rwsClient.GetHasAccess(Username + ":" + new NetworkCredential(string.Empty, Password).Password).ConfigureAwait(continueOnCapturedContext: true))
		{
			Log.Debug("Access granted with custom credentials");
			InvalidCredentials = false;
			return CredentialType.Custom;
		}
		Log.Debug("Access denied with default and custom credentials");
		return CredentialType.None;
	}

	/// <summary>
	/// Async void callback. A mode equal to the current one is ignored. The finally block stores
	/// the new mode even when handling throws, so the bound properties always follow the last
	/// reported mode. While this runs, ControllerMode still holds the previous mode.
	/// </summary>
	private async void RobStartup_StartupModeChanged(object sender, RobStartupMode startupMode)
	{
		try
		{
			if (ControllerMode == startupMode)
			{
				return;
			}
			Log.Debug($"RobStartupMode = {startupMode}");
			switch (startupMode)
			{
			// Installer mode resets the state and credentials, stops state updates, and opens the
			// installer page on the dispatcher.
			case RobStartupMode.InstallerSystem:
				ControllerStartupInfo = RobStartupState.Unknown;
				InvalidCredentials = false;
				UnsubscribeStartupInfo();
				Log.Information("Navigate to installer mode page");
				await Application.Current.Dispatcher.InvokeAsync(delegate
				{
					ContentFrame.Navigate(new UpdateShell.RwInstaller());
				});
				break;
			// System mode starts listening for state changes. Time sync happens only for the VC
			// system type, and the installer page is replaced by Start.
			case RobStartupMode.System:
				SubscribeStartupInfo();
				if (RobStartup.SystemType == RobStartup.RwSystem.VC)
				{
					await UpdateTime().ConfigureAwait(continueOnCapturedContext: false);
				}
				await Application.Current.Dispatcher.InvokeAsync(delegate
				{
					if (ContentFrame.Content is UpdateShell.RwInstaller)
					{
						ContentFrame.Navigate(new Start());
					}
				});
				break;
			default:
				InvalidCredentials = false;
				ControllerStartupInfo = RobStartupState.Unknown;
				UnsubscribeStartupInfo();
				await Application.Current.Dispatcher.InvokeAsync(delegate
				{
					if (ContentFrame.Content is UpdateShell.RwInstaller)
					{
						ContentFrame.Navigate(new Start());
					}
				});
				break;
			}
			// Leaving System mode while updates from the controller are pending cancels any
			// running install and clears the pending list on the UI thread.
			if (startupMode != RobStartupMode.System && NewUpdates.Any((UpdateInfo x) => x.Source == "Controller"))
			{
				Log.Information("Connection lost with pending updates from controller, cancelling updates.");
				_installUpdatesCancellationSource?.Cancel();
				await ClearNewUpdates().ConfigureAwait(continueOnCapturedContext: false);
			}
		}
		catch (Exception e)
		{
			Log.Error(e, "Error handling RobStartup_StartupModeChanged");
		}
		finally
		{
			ControllerMode = startupMode;
		}
	}

	/// <summary>
	/// Updates StartupDetails from any non-empty details: "OK" clears it, "SYS_FAIL" maps to a
	/// localized text, and anything else is shown as is. A repeated state then returns. A new
	/// Running state waits 500 ms, syncs the language, checks credentials, then checks for updates
	/// and starts the app.
	/// </summary>
	private async void RobStartup_StartupInfoChanged(object sender, RobStartupInfo e)
	{
		try
		{
			if (!string.IsNullOrEmpty(e.Details))
			{
				switch (e.Details)
				{
				case "OK":
					StartupDetails = string.Empty;
					break;
				case "SYS_FAIL":
					StartupDetails = ResourceLocator.GetString("Startup_SysFail");
					break;
				default:
					StartupDetails = e.Details;
					break;
				}
			}
			if (ControllerStartupInfo == e.State)
			{
				return;
			}
			ControllerStartupInfo = e.State;
			Log.Debug($"RobStartupState = {e.State}");
			switch (e.State)
			{
			case RobStartupState.Running:
			{
				try
				{
					// A check or install already running means this state change does no further
					// work.
					if (CheckingForUpdates || UpdateInProgress)
					{
						break;
					}
					await Task.Delay(500).ConfigureAwait(continueOnCapturedContext: false);
					// True means the language changed and shutdown has started, so nothing else
					// may run.
					if (await SynchronizeLanguage().ConfigureAwait(continueOnCapturedContext: false))
					{
						break;
					}
					// None shows the credentials dialog; Apply in ApplyPasswordCommand then
					// carries on with the same update-and-start steps.
					CredentialType credentialStatus = await GetCredentialAccessStatus().ConfigureAwait(continueOnCapturedContext: false);
					InvalidCredentials = credentialStatus == CredentialType.None;
					if (InvalidCredentials)
					{
						Log.Information("Invalid credentials, showing credentials dialog");
						ShowCredentialsDialog = true;
						break;
					}
					ShowCredentialsDialog = false;
					await CheckAndInstallUpdates().ConfigureAwait(continueOnCapturedContext: false);
					await StartFlexPendantApp().ConfigureAwait(continueOnCapturedContext: false);
				}
				catch (Exception exception)
				{
					// Timeouts and HTTP failures are logged as info because the controller may
					// drop soon after reporting Running.
					if (exception is OperationCanceledException || exception is HttpRequestException)
					{
						Log.Information(exception, "Controller not available after running state");
					}
					else
					{
						Log.Error(exception, "Exception handling running state");
					}
				}
				break;
			}
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error handling RobStartup_StartupInfoChanged");
		}
	}

	/// <summary>
	/// Does nothing while a check or install is running. On the TPU with auto update on, it
	/// installs every available update (not only the filtered ones), starts the app when connected,
	/// and returns before the fallback baseline step. Otherwise the ignore flag stops installation.
	/// Any USB-sourced update opens the dialog for the user to choose. Remaining new updates
	/// install directly.
	/// </summary>
	private async Task CheckAndInstallUpdates(bool usbOnly = false)
	{
		if (CheckingForUpdates || UpdateInProgress)
		{
			return;
		}
		bool newUpdates = await GetUpdates(usbOnly).ConfigureAwait(continueOnCapturedContext: false);
		bool ignoreUpdates = await _updateManager.GetIgnoreUpdateActive().ConfigureAwait(continueOnCapturedContext: false);
		if (DeviceHelper.IsRunOnTpu)
		{
			bool autoupdate = await _updateManager.GetAutoUpdateActive().ConfigureAwait(continueOnCapturedContext: false);
			if (autoupdate)
			{
				await InstallUpdates(AvailableUpdates).ConfigureAwait(continueOnCapturedContext: false);
				if (ConnectionToController)
				{
					await StartFlexPendantApp().ConfigureAwait(continueOnCapturedContext: false);
				}
				return;
			}
		}
		if (newUpdates)
		{
			if (ignoreUpdates)
			{
				Log.Information("Updates are explicitly ignored, skipping installation");
				return;
			}
			if (NewUpdates.Any((UpdateInfo x) => x.Source == "USB"))
			{
				ShowUpdateDialog();
				return;
			}
			await InstallUpdates(NewUpdates).ConfigureAwait(continueOnCapturedContext: false);
		}
		else
		{
			Log.Debug("Found no new updates");
		}
		// Reached after an install or when there were no new updates. A state other than
		// CheckIfShouldBeRunAfterUpdateIfAvailable on the TPU is changed to CreateRequest, and the
		// WinShell restart event is signalled.
		if (_settings.FallbackBaselineState != FallbackBaselineState.CheckIfShouldBeRunAfterUpdateIfAvailable && DeviceHelper.IsRunOnTpu)
		{
			Log.Information($"Fallback baseline state {_settings.FallbackBaselineState}, requesting state CreateRequest");
			_settings.FallbackBaselineState = FallbackBaselineState.CreateRequest;
			DeviceHelper.SetRestartWinShellEvent();
		}
	}

	/// <summary>
	/// Returns true only after saving a different language and starting shutdown; callers must stop
	/// at that point. An empty controller language falls back to en-US. For example, a setting of
	/// "en-us" with an empty answer matches without regard to case and returns false. Errors are
	/// logged and rethrown.
	/// </summary>
	internal async Task<bool> SynchronizeLanguage()
	{
		try
		{
			if (ControllerMode != RobStartupMode.System)
			{
				Log.Information($"Synchronizing language skipped, ControllerMode = {ControllerMode}");
				return false;
			}
			Log.Information("Synchronizing language");
			string language = await RobStartup.GetControllerLanguage(throwOnError: true).ConfigureAwait(continueOnCapturedContext: false);
			CultureInfo controllerCulture;
			if (string.IsNullOrEmpty(language))
			{
				Log.Information("Getting language from startup api not supported or unsuccessful");
				Log.Information("Setting english as fallback language");
				controllerCulture = new CultureInfo("en-US");
			}
			else
			{
				controllerCulture = CultureHelper.GetCulture(language);
			}
			string applicationLanguage = _settings.Language;
			Log.Debug($"Controller Language = {controllerCulture}, UpdateShell Language = {applicationLanguage}");
			if (!controllerCulture.Name.Equals(applicationLanguage, StringComparison.OrdinalIgnoreCase))
			{
				Log.Information("Controller language " + controllerCulture.Name + " differs from language in UpdateShell " + applicationLanguage);
				Log.Information("Saving " + controllerCulture.Name + " as language in UpdateShell settings");
				_settings.Language = controllerCulture.Name;
				SettingsManager.SaveSettings();
				ShutdownApplication();
				return true;
			}
			return false;
		}
		catch (Exception ex)
		{
			if (ex is OperationCanceledException || ex is HttpRequestException)
			{
				Log.Information("Controller not available when synchronizing language");
			}
			else
			{
				Log.Error(ex, "Failed to get language from controller");
			}
			throw;
		}
	}

	/// <summary>
	/// Disposes this object, including the log and the clients, then shuts the application down
	/// through a blocking dispatcher call. It is also handed to UpdateManager as its shutdown
	/// callback.
	/// </summary>
	private void ShutdownApplication(int exitCode = 0)
	{
		Log.Information($"Shutting down process with exit code {exitCode}");
		Dispose();
		Application.Current.Dispatcher.Invoke(delegate
		{
			Application.Current.Shutdown(exitCode);
		});
	}

	/// <summary>
	/// NewUpdates is bound to the view, so it is cleared on the dispatcher.
	/// </summary>
	private async Task ClearNewUpdates()
	{
		await Application.Current.Dispatcher.InvokeAsync(delegate
		{
			NewUpdates?.Clear();
		});
	}

	/// <summary>
	/// The settings pair serves as both the client's default credential string and the
	/// file-transfer credential, and the transfer captures the caller's SynchronizationContext.
	/// </summary>
	private void CreateRwsClient()
	{
		_defaultCredentialString = _settings.RwsUser + ":" + _settings.RwsPassword;
		_rwsClient = new RwsClient(new Uri(_settings.RwsAddress), _defaultCredentialString);
		_filetransfer = RobFileTransferFactory.CreateRwsFileTransfer(_settings.RwsAddress, new NetworkCredential(_settings.RwsUser, _settings.RwsPassword), SynchronizationContext.Current);
	}

	/// <summary>
	/// Keeps CheckingForUpdates set for the whole call and starts with fresh, empty collections.
	/// When not USB-only, a controller that is not Running forces USB-only; when it is Running, its
	/// credentials are tested. UpdateManager receives whether access succeeded. Any OS image entry
	/// sets OSImageFilePresent, and the filtered list becomes NewUpdates.
	/// </summary>
	public async Task<bool> GetUpdates(bool usbOnly = false)
	{
		try
		{
			Log.Information("Checking for updates");
			CheckingForUpdates = true;
			AvailableUpdates = new ObservableCollection<UpdateInfo>();
			NewUpdates = new ObservableCollection<UpdateInfo>();
			CredentialType credentialStatus = CredentialType.None;
			OSImageFilePresent = false;
			if (!usbOnly)
			{
				if (ControllerStartupInfo == RobStartupState.Running)
				{
					credentialStatus = await GetCredentialAccessStatus().ConfigureAwait(continueOnCapturedContext: true);
					if (credentialStatus == CredentialType.None)
					{
						InvalidCredentials = true;
					}
				}
				else
				{
					usbOnly = true;
				}
			}
			IList<UpdateInfo> updates = await _updateManager.GetUpdates(credentialStatus != CredentialType.None, usbOnly).ConfigureAwait(continueOnCapturedContext: true);
			AvailableUpdates = new ObservableCollection<UpdateInfo>(updates);
			if (AvailableUpdates.Any())
			{
				foreach (UpdateInfo update in AvailableUpdates)
				{
					Log.Information($"Found available update {update}");
					if (update.UpdateType == UpdateType.OSImage)
					{
						OSImageFilePresent = true;
					}
				}
				NewUpdates = new ObservableCollection<UpdateInfo>(_updateManager.FilterUpdates(AvailableUpdates));
				if (NewUpdates.Any())
				{
					Log.Information("Filtering for new updates");
					foreach (UpdateInfo newUpdate in NewUpdates)
					{
						Log.Information($"Found new update {newUpdate}");
					}
				}
				else
				{
					Log.Debug("None of the available updates remained after update filer has been applied");
				}
			}
			// Keeps CheckingForUpdates true for at least one more second after the result is in.
			await Task.Delay(1000).ConfigureAwait(continueOnCapturedContext: true);
		}
		catch (M10Exception ex)
		{
			Log.Exception(ex, "Checking for updates failed");
			// Only M10Exception shows a message box; other failures are just logged.
			Application.Current.Dispatcher.Invoke(delegate
			{
				MessageBox.Show(Application.Current.MainWindow, "An unexpected error has occured\n " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
			});
		}
		catch (Exception e)
		{
			Log.Exception(e, "Checking for updates failed");
		}
		finally
		{
			CheckingForUpdates = false;
		}
		// Returns whether NewUpdates has entries. A check that failed before filtering leaves the
		// empty collection from the start and returns false.
		if (NewUpdates != null)
		{
			return NewUpdates.Any();
		}
		return false;
	}

	/// <summary>
	/// Uses a new cancellation source for each run and reports progress through InstallCallBack. A
	/// fallback-baseline M10Exception hides the progress dialog, hands over to the fallback, and
	/// skips the finally cleanup. Other outcomes dispose the source, keep the last progress text up
	/// for two seconds, then hide the dialog and refresh versions.
	/// </summary>
	private async Task InstallUpdates(IEnumerable<UpdateInfo> updates)
	{
		bool fallbackBaselineRequested = false;
		try
		{
			_installUpdatesCancellationSource = new CancellationTokenSource();
			Log.Debug("Update in progress = true");
			UpdateInProgress = true;
			await _updateManager.InstallUpdates(updates.ToList(), (UpdateProgress info) => InstallCallBack(info), ShutdownApplication, _installUpdatesCancellationSource).ConfigureAwait(continueOnCapturedContext: false);
		}
		catch (Exception e)
		{
			Log.Exception(e, "Error installing updates");
			// This return still runs the finally block, so cleanup happens for non-M10 errors too.
			if (!(e is M10Exception ex))
			{
				return;
			}
			if (ex.InvokeFallbackBaseLine)
			{
				fallbackBaselineRequested = true;
				HideProgressDialog();
				UpdateShell.App.InvokeFallbackBaseline();
			}
		}
		finally
		{
			if (!fallbackBaselineRequested)
			{
				_installUpdatesCancellationSource.Dispose();
				_installUpdatesCancellationSource = null;
				await Task.Delay(2000).ConfigureAwait(continueOnCapturedContext: false);
				HideProgressDialog();
				RefreshInstalledVersion();
				Log.Debug("Update in progress = false");
			}
		}
	}

	/// <summary>
	/// Queued on the dispatcher and not awaited. It reads the installed version of every listed
	/// app, updates FpAppInstalled from the app entry, sets InstalledVersion on each available
	/// update, then refreshes the default view of AvailableUpdates so bound lists read the changed
	/// items again.
	/// </summary>
	public void RefreshInstalledVersion()
	{
		Application.Current.Dispatcher.BeginInvoke(new Action(() =>
		{
			foreach (InstallComponentViewModel item in InstalledApps)
			{
				item.Version = _updateManager.GetInstalledVersion(item.Id);
				if (item.Id == "DRAVEVIORobotics.FlexPendant")
				{
					FpAppInstalled = item.Version != new Version();
				}
			}
			foreach (UpdateInfo update in AvailableUpdates)
			{
				update.InstalledVersion = _updateManager.GetInstalledVersion(update.Id, update.UpdateType);
			}
			CollectionViewSource.GetDefaultView(AvailableUpdates).Refresh();
		}));
	}

	/// <summary>
	/// Called by UpdateManager during installs; copies each progress report into the bound
	/// properties on the dispatcher.
	/// </summary>
	private async Task InstallCallBack(UpdateProgress info)
	{
		try
		{
			await Application.Current.Dispatcher.InvokeAsync(delegate
			{
				InstallInfoText = info.Message;
				ProgressPercent = info.Progress;
				IsProgressIndeterminate = info.IsIndeterminate;
				IsUpdateLongRunning = info.IsLongRunning;
			});
		}
		catch (Exception e)
		{
			Log.Error(e, "Error form installCallBack");
		}
	}

	/// <summary>
	/// Setting UpdateInProgress is what shows the dialog, since UpdateProgressVisibility follows
	/// it.
	/// </summary>
	private void ShowProgressDialog(UpdateProgress info)
	{
		UpdateInProgress = true;
		InstallInfoText = info.Message;
		ProgressPercent = info.Progress;
		IsProgressIndeterminate = info.IsIndeterminate;
	}

	/// <summary>
	/// Resets every progress field, so the next dialog does not start with old text or percent.
	/// </summary>
	private void HideProgressDialog()
	{
		UpdateInProgress = false;
		InstallInfoText = string.Empty;
		ProgressPercent = 0.0;
		IsProgressIndeterminate = false;
		IsUpdateLongRunning = false;
	}

	/// <summary>
	/// The controller time is taken as seconds counted from the start of 1970. Zero is treated as
	/// no time and is skipped, and the method does nothing off the TPU.
	/// </summary>
	private async Task UpdateTime()
	{
		try
		{
			if (!DeviceHelper.IsRunOnTpu)
			{
				return;
			}
			uint time = await RobStartup.GetControllerTime().ConfigureAwait(continueOnCapturedContext: false);
			if (time != 0)
			{
				DateTime dt = new DateTime(1970, 1, 1).AddSeconds(time);
				DeviceHelper.SynchronizeTimeWithController(dt);
			}
		}
		catch (Exception e)
		{
			Log.Exception(e, "UpdateTime");
		}
	}

	internal void ShowHideRestartConfirmationDialog(bool show)
	{
		RestartDialogVisible = show;
	}

	/// <summary>
	/// The flag makes repeated calls register the handler only once.
	/// </summary>
	public void SubscribeStartupMode()
	{
		if (!IsSubscribedStartupMode)
		{
			RobStartup.SubscribeOnStartupMode(RobStartup_StartupModeChanged, "SubscribeStartupMode");
			Log.Verbose("Registered RobStartup.Startupmode subscription");
			IsSubscribedStartupMode = true;
		}
	}

	/// <summary>
	/// Unregisters and clears the flag whether or not a subscription was made.
	/// </summary>
	public void UnsubscribeStartupMode()
	{
		RobStartup.UnsubscribeOnStartupMode(RobStartup_StartupModeChanged, "UnsubscribeStartupMode");
		Log.Verbose("Unregistered RobStartup.Startupmode subscription");
		IsSubscribedStartupMode = false;
	}

	public void SubscribeStartupInfo()
	{
		if (!IsSubscribedStartupInfo)
		{
			RobStartup.SubscribeOnStartupInfo(RobStartup_StartupInfoChanged, "SubscribeStartupInfo");
			Log.Verbose("Registered RobStartup.StartupInfo subscription");
			IsSubscribedStartupInfo = true;
		}
	}

	public void UnsubscribeStartupInfo()
	{
		RobStartup.UnsubscribeOnStartupInfo(RobStartup_StartupInfoChanged, "UnsubscribeStartupInfo");
		Log.Verbose("Unregistered RobStartup.StartupInfo subscription");
		IsSubscribedStartupInfo = false;
	}

	/// <summary>
	/// Builds the four component rows shown as installed apps. The FP app row has an uninstall
	/// entry, plus an extra menu entry when the launch string is neither the bare scheme nor a path
	/// ending in the named shell executable. The installer and update shell rows revert through
	/// RevertCommand with the matching parameter. The WinShell row has no menu.
	/// </summary>
	public Collection<InstallComponentViewModel> GetWellKnownVersions()
	{
		Version flexPendantAppInstalledVersion = _updateManager.GetInstalledVersion("DRAVEVIORobotics.FlexPendant");
		Version updateShellInstalledVersion = _updateManager.GetInstalledVersion("TPU.UpdateShell");
		Version winShellInstalledVersion = _updateManager.GetInstalledVersion("TPU.WinShell");
		Version installerInstalledVersion = _updateManager.GetInstalledVersion("TPU.Installer");
		InstallComponentViewModel flexPendantApp = new InstallComponentViewModel
		{
			Id = "DRAVEVIORobotics.FlexPendant",
			DisplayName = "FlexPendant App",
			Version = flexPendantAppInstalledVersion,
			CtxMenu = new ContextMenu()
		};
		flexPendantApp.CtxMenu.Items.Add(new MenuItem
		{
			Header = ResourceLocator.GetString("MainWindow_Uninstall"),
			Command = UninstallFpApp
		});
		if (_settings.FpProcotolLaunchStr != "flexpendant:" && !_settings.FpProcotolLaunchStr.EndsWith("DRAVEVIO.Robotics.Apps.Shell.exe", StringComparison.InvariantCultureIgnoreCase))
		{
			flexPendantApp.CtxMenu.Items.Add(new MenuItem
			{
				Header = ResourceLocator.GetString("MainWindow_SetAsDefaultApp")
			});
		}
		return new Collection<InstallComponentViewModel>
		{
			flexPendantApp,
			new InstallComponentViewModel
			{
				Id = "TPU.Installer",
				DisplayName = "FlexPendant Installer",
				Version = installerInstalledVersion,
				CtxMenu = new ContextMenu()
				{
					Items = { new MenuItem
					{
						Header = ResourceLocator.GetString("MainWindow_RevertToPreviousVersion"),
						Command = RevertCommand,
						CommandParameter = "Installer"
					} }
				}
			},
			new InstallComponentViewModel
			{
				Id = "TPU.UpdateShell",
				DisplayName = "FlexPendant UpdateShell",
				Version = updateShellInstalledVersion,
				CtxMenu = new ContextMenu()
				{
					Items = { new MenuItem
					{
						Header = ResourceLocator.GetString("MainWindow_RevertToPreviousVersion"),
						Command = RevertCommand,
						CommandParameter = "UpdateShell"
					} }
				}
			},
			new InstallComponentViewModel
			{
				Id = "TPU.WinShell",
				DisplayName = "FlexPendant WinShell",
				Version = winShellInstalledVersion
			}
		};
	}

	/// <summary>
	/// Standard dispose pattern; SuppressFinalize skips finalization once resources are released.
	/// </summary>
	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// The disposed flag makes repeated calls, such as a second ShutdownApplication, do nothing.
	/// Log is disposed before the other resources.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposed)
		{
			if (disposing)
			{
				Log.Dispose();
				_installUpdatesCancellationSource?.Dispose();
				_updateManager?.Dispose();
				BrowserVM?.Dispose();
				_rwsClient?.Dispose();
			}
			disposed = true;
		}
	}
}

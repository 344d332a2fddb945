/*
 * Application entry for the update shell: on startup it loads the crash-counting data store, takes
 * a named mutex to allow a single instance, configures logging, culture, styles and the display
 * color profile. While active it watches USB insertion and removal to look for updates through the
 * MainViewModel singleton. Unhandled exceptions are counted in the data store; every counted crash
 * shuts down and restarts the device, and a count above one first switches to the fallback
 * baseline and exits. Restart, fallback and shutdown paths marshal onto the dispatcher and share
 * one close routine that disposes the logger.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;
using DRAVEVIO.Robotics.Tpu.Shell.Settings;
using DRAVEVIO.Robotics.Tpu.Shell.Update;
using DRAVEVIO.Robotics.Tpu.Logging.Abstractions;
using DRAVEVIO.Robotics.Tpu.Logging.Core;
using DRAVEVIO.Robotics.Tpu.Common;
using DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.View;
using System.Linq;

namespace DRAVEVIO.Robotics.Tpu.Shell.UpdateShell
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Management;
    using System.Net.Http;
    using System.Threading;
    using System.Windows;

    using Serilog;
    using Log = DRAVEVIO.Robotics.Tpu.Logging.Core.Log;
    using DRAVEVIO.Robotics.Tpu.Logging.SerilogSupport;
    using System.Reflection;
    using DRAVEVIO.Robotics.Tpu.Resources;
    using DRAVEVIO.Robotics.Tpu.Shell.Settings;
    using System.Globalization;
    using System.Windows.Markup;

    public partial class App : Application
    {
        /// <summary>
        /// Set when another instance already holds the mutex; startup still logs its banner, then
        /// shuts down.
        /// </summary>
        private bool _abortStartup;
        private static SerilogLogger _serilogLogger;
        /// <summary>
        /// Named system-wide mutex shared by every UpdateShell process; the instance that acquires
        /// it is the only one allowed to continue startup.
        /// </summary>
        private static readonly Mutex _applicationMutex = new Mutex(true, "DRAVEVIO.Robotics.Tpu.Shell.UpdateShell");
        /// <summary>
        /// Persists UpdateShellData such as the unhandled exception counter across runs; it stays
        /// null if startup fails before it is created.
        /// </summary>
        internal static ApplicationDataStore<UpdateShellData> DataStore { get; private set; }
        /// <summary>
        /// Guards Close so the closing message and logger disposal happen once even when several
        /// shutdown paths run.
        /// </summary>
        private static bool _hasClosed;
        private readonly string _iccProfileFileName = "CalibratedDisplayProfile-0_Flex_2023_09_01.icc";
        /// <summary>
        /// Settings are read once when the App is constructed and reused throughout startup.
        /// </summary>
        private PlatformSettings _settings = SettingsManager.Settings;

        public App()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            this.DispatcherUnhandledException += this.App_DispatcherUnhandledException;
            this.Activated += this.App_Activated;
            this.Deactivated += this.App_Deactivated;
            this.Startup += App_Startup;
        }

        /// <summary>
        /// If the device restart event cannot be set, the OS restart is started directly; in both
        /// cases the application then shuts down.
        /// </summary>
        internal static void InitiateRestartSequence()
        {
            if (!DeviceHelper.SetRestartDeviceEvent())
            {
                Log.Information($"Invoke OS restart from UpdateShell excplicitly");
                DeviceHelper.Restart();
            }

            // Close application even if the restart event is set. The restart event will cause the
            // shell to restart itself, which should be respected as well
            ShutdownApplication();
        }

        /// <summary>
        /// Runs synchronously on the UI thread: after the user acknowledges the message, the
        /// settings are marked for reconfiguration, the WinShell restart event is set, the logger
        /// is closed and the process exits with code 100.
        /// </summary>
        internal static void InvokeFallbackBaseline()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Log.Information("Invoking Fallback Baseline");
                MessageBox.Show(ResourceLocator.GetString("Common_InvokeFallbackBaselineMessage"), ResourceLocator.GetString("Common_Error"), MessageBoxButton.OK);
                SettingsManager.Settings.FallbackBaselineState = Settings.FallbackBaselineState.ReconfigureRequired;
                DeviceHelper.SetRestartWinShellEvent();
                Close();
                Environment.Exit(100);
            });
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // The data store is created and loaded first so that HandleException can count a
                // crash that happens later in startup.
                DataStore = new ApplicationDataStore<UpdateShellData>(Path.Combine(_settings.ApplicationDataFolder, "UpdateShell.Data.json"));
                DataStore.Load();

                LoggerConfiguration logConfig;

                // A zero timeout makes WaitOne return false at once when another process owns the
                // mutex, instead of blocking this startup.
                if (!_applicationMutex.WaitOne(TimeSpan.Zero, true))
                {
                    // A duplicate instance writes to its own log file, so it gets no full log
                    // configuration of its own.
                    logConfig = new LoggerConfiguration().WriteTo.File(Path.Combine(SettingsManager.Settings.RootFolder, "Logs", "UpdateShell_Duplicate.log"));
                    _abortStartup = true;
                }
                else
                {
                    logConfig = SerilogUtil.CreateLogConfiguration("UpdateShell", Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), DeviceHelper.IsRunOnTpu);
                }

                _serilogLogger = new SerilogLogger(logConfig);
                // The logger is installed globally before the banner is written, so every
                // following Log call, including the duplicate-instance warning, reaches it.
                DRAVEVIO.Robotics.Tpu.Logging.Core.Log.Logger = _serilogLogger;
                RobotStudio.Services.RobApi.API.RobStartup.Logger = _serilogLogger.ForContext("RobStartup");

                var appVersion = Assembly.GetExecutingAssembly().GetName().Version;
                var osVersion = RegistryHelper.GetOsImageVersion();

                Log.Information("####################################");
                Log.Information("Starting UpdateShell");
                Log.Information($"Application Version: {appVersion}");
                Log.Information($"OS Version: {osVersion}");
                Log.Information($"Hardware Version {DeviceHelper.HardwareVersion}");
                Log.Information("####################################");

                if (_abortStartup)
                {
                    DRAVEVIO.Robotics.Tpu.Logging.Core.Log.Warning("Another instance of UpdateShell is already running, aborting startup");
                    Shutdown();
                    return;
                }

                string language = _settings.Language;
                if (string.IsNullOrEmpty(language))
                    language = "en-US";

                CultureInfo myCulture = new CultureInfo(language);
                Thread.CurrentThread.CurrentCulture = myCulture;
                Thread.CurrentThread.CurrentUICulture = myCulture;
                // Overriding the default Language metadata makes WPF elements format bound values
                // with the chosen culture instead of en-US.
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

                InitializeResources();
                InitializeColorProfile();
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
        }

        private void InitializeResources()
        {
            // The touch style dictionary is used on the TPU and the desktop one elsewhere, and it
            // is merged into the application resources for the whole UI.
            string path = DeviceHelper.IsRunOnTpu ? "/Assets/Styles/TouchStyles.xaml" : "/Assets/Styles/DesktopStyles.xaml";

            var uri = new Uri(path, UriKind.Relative);
            var resources = LoadComponent(uri) as ResourceDictionary;
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(resources);
        }

        /// <summary>
        /// Only generation 1 screens get the ICC profile, read from the current working directory;
        /// a false result or an exception is logged and startup continues.
        /// </summary>
        private void InitializeColorProfile()
        {
            try
            {
                if (DeviceHelper.HardwareVersion == FlexPendantHardware.Gen1)
                {
                    Log.Information("TPU is using a generation 1 screen");
                    string iccFilePath = Path.Combine(Directory.GetCurrentDirectory(), _iccProfileFileName);
                    bool colorProfileChanged = DeviceHelper.SetColorProfile(iccFilePath);
                    if (!colorProfileChanged)
                    {
                        Log.Error("Failed setting color profile");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed initializing color profile");
            }
        }

        /// <summary>
        /// Unsubscribe from events when the application is deactivated.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event Args</param>
        private void App_Deactivated(object sender, EventArgs e)
        {
            // On the TPU the startup mode and startup info subscriptions are dropped; the USB
            // watcher is unsubscribed on every platform.
            Log.Debug("App deactivated");

            if (DeviceHelper.IsRunOnTpu)
            {
                MainViewModel.Instance.UnsubscribeStartupMode();
                MainViewModel.Instance.UnsubscribeStartupInfo();
            }

            USBWatcher.Unsubscribe(this.USBDetect_UsbDetected, this.USBDetect_usbRemovedCallback);
        }

        /// <summary>
        /// Subscribe to events when the application is activated.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event Args</param>
        private async void App_Activated(object sender, EventArgs e)
        {
            try
            {
                Log.Debug("App activated");
                // Each activation stops a running FlexPendant process and subscribes again to
                // startup mode and USB events, which deactivation removes.
                MainViewModel.Instance.StopFlexPendantProcessIfRunning();
                MainViewModel.Instance.SubscribeStartupMode();
                USBWatcher.Subscribe(this.USBDetect_UsbDetected, this.USBDetect_usbRemovedCallback);

                try
                {
                    // Cancellation and HTTP failures during language sync are logged as
                    // information only; any other exception reaches the outer catch and is logged
                    // as an error.
                    await MainViewModel.Instance.SynchronizeLanguage().ConfigureAwait(false);
                }
                catch(Exception ex) when (ex is OperationCanceledException || ex is HttpRequestException)
                {
                    // Consume exceptions for the application activation
                    Log.Information("Failed synchronizing language on application activation");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed activating app");
            }
        }

        /// <summary>
        /// Event arguemnt for catching a USB Detect.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The arguments from the event.</param>
        private async void USBDetect_UsbDetected(object sender, EventArgs e)
        {
            Debug.WriteLine("USB detected event triggered");
            // A USB insertion is ignored while a check is already running; otherwise a USB-only
            // check runs and the update dialog opens only when it reports new updates.
            if (!MainViewModel.Instance.CheckingForUpdates)
            {
                bool newUpdates = await MainViewModel.Instance.GetUpdates(true).ConfigureAwait(false);
                if(newUpdates)
                {
                    MainViewModel.Instance.ShowUpdateDialog();
                }
            }
        }

        /// <summary>
        /// Event arguemnt for catching a USB removal.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The arguments from the event.</param>
        private async void USBDetect_usbRemovedCallback(object sender, EventArrivedEventArgs e)
        {
            Debug.WriteLine("USB removed event triggered");

            // After removal a full check with usbOnly false is run again, without opening a
            // dialog.
            if (!MainViewModel.Instance.CheckingForUpdates)
                await MainViewModel.Instance.GetUpdates(usbOnly: false).ConfigureAwait(false);
        }

        /// <summary>
        /// Event called when an unhandled exception is thrown without catch.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event Args</param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Exception objects go through HandleException, which counts and restarts; any other
            // thrown object only logs and shuts down, without counting or a device restart.
            if (e.ExceptionObject is Exception exception)
            {
                Log.Exception(exception, "An unhandled exception from current domain was thrown");
                this.HandleException(exception);
            }
            else
            {
                Log.Error($"An unhandled exception of unknown type from current domain was thrown: {e.ExceptionObject}");
                ShutdownApplication();
            }
        }

        /// <summary>
        /// Event called when an unhandled exception is thrown on the application dispatcher.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event Args</param>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running; dispatcher exceptions
            // are only logged and never reach HandleException or its crash counter.
            e.Handled = true;
            string message = $"An unhandled exception was thrown on the dispatcher";
            Log.Exception(e.Exception, message);
        }

        /// <summary>
        /// Code that runs on closing the application.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            // The exit code is logged before the logger is disposed.
            Log.Information($"Exiting UpdateShell application, ExitCode={e?.ApplicationExitCode}");
            _serilogLogger?.Dispose();
        }

        /// <summary>
        /// Handle an unhandled exception.
        /// </summary>
        /// <param name="e">The exception to handle</param>
        private void HandleException(Exception e)
        {
            Log.Exception(e, "Unhandled exception occured");
            
            try
            {
                // With no data store the crash cannot be counted, so the fallback baseline is
                // invoked at once.
                if (DataStore == null)
                {
                    InvokeFallbackBaseline();
                    return;
                }
                // The counter is saved before deciding, so the count survives the restart: a first
                // crash raises it from 0 to 1 and only restarts, a second raises it to 2 and
                // invokes the fallback.
                DataStore.Data.UnhandledExceptionCounter++;
                DataStore.Save();

                // If it's our second crash in a row the auto update is crashing and we should fallback
                if(DataStore.Data.UnhandledExceptionCounter > 1)
                {
                    InvokeFallbackBaseline();
                }
            }
            finally
            {
                // Shutdown the application and restart the device to try and fix the crashed UpdateShell
                InitiateRestartSequence();
            }
        }

        /// <summary>
        /// Close the UpdateShell extension
        /// </summary>
        private static void Close()
        {
            try
            {
                if (_hasClosed)
                    return;
                Log.Information("Closing application");
                // Errors while logging or disposing are swallowed so that the shutdown paths
                // calling Close can always carry on.
                _serilogLogger?.Dispose();
                _hasClosed = true;
            }
            catch
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// Close the application
        /// </summary>
        private static void ShutdownApplication()
        {
            // Dispatcher.Invoke lets this be called from non-UI threads, such as the AppDomain
            // unhandled exception handler; Current.Shutdown then leads to OnExit.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Close();
                Current.Shutdown();
            });
        }
    }
}

/*
 * Code-behind for the start page, bound to the shared MainViewModel instance. Its buttons drive
 * that view model's ContentFrame, either to the updates page or back and forth to the installer
 * page, or they start the FlexPendant app.
 */
using System.Windows;
using System.Windows.Controls;
using DRAVEVIO.Robotics.Tpu.Logging.Core;

namespace DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.View;

public partial class Start : System.Windows.Controls.Page
{
    public Start()
    {
        this.InitializeComponent();
        this.DataContext = MainViewModel.Instance;
    }

    private void btnAdvancedMode_Click(object sender, RoutedEventArgs e)
    {
        Log.Information("Navigate to updates page");
        MainViewModel.Instance.ContentFrame.Navigate(new UpdatesPage());
        MainViewModel.Instance.RefreshInstalledVersion();
    }

    private void btnRwInstaller_Click(object sender, RoutedEventArgs e)
    {
        // Pressing the button while the installer page is shown returns to this page
        if (MainViewModel.Instance.ContentFrame.Content is RwInstaller)
        {
            // Returns to this same page instance rather than a new one, so it keeps its existing
            // DataContext.
            MainViewModel.Instance.ContentFrame.Navigate(this);
        }
        else
        {
            Log.Information("Navigate to installer mode page");
            MainViewModel.Instance.ContentFrame.Navigate(new RwInstaller());
        }
    }

    private async void launchAppButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Disabling the button blocks a second launch while the first is awaited; finally
            // re-enables it even if the launch throws.
            launchAppButton.IsEnabled = false;
            // ConfigureAwait(true) resumes on the UI thread, which the finally block needs in
            // order to touch launchAppButton.
            await MainViewModel.Instance.StartFlexPendantApp().ConfigureAwait(true);
        }
        catch (System.Exception ex)
        {
            Log.Error(ex, "Error starting FlexPendant app");
        }
        finally
        {
            launchAppButton.IsEnabled = true;
        }
    }
}

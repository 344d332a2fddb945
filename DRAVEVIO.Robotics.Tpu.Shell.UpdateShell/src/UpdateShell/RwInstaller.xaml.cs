using System;
using System.Windows;
using System.Windows.Controls;

namespace DRAVEVIO.Robotics.Tpu.Shell.UpdateShell
{
    /// <summary>
    /// Interaction logic for RwInstaller.xaml
    /// </summary>
    public partial class RwInstaller : Page
    {
        public RwInstaller()
        {
            InitializeComponent();

            // Setting Source before the core is ready starts WebView2 initialization implicitly.
            webView.Source = new Uri($"http://{new Uri(SettingsManager.Settings.RwsAddress).Host}:8080");

            this.Unloaded += RwInstaller_Unloaded;
            // CoreWebView2 is null until initialization completes, so profile settings and
            // download handlers can only be attached here; after a failed one it stays null.
            webView.CoreWebView2InitializationCompleted += (sender, args) =>
            {
                if (!args.IsSuccess)
                    return;
                webView.CoreWebView2.Profile.DefaultDownloadFolderPath = @"X:\";
                webView.CoreWebView2.DownloadStarting += (e, o) =>
                {
                    // Handled without a result cancels no download by itself; it suppresses the
                    // default download UI.
                    o.Handled = true;
                };
            };
        }

        private void RwInstaller_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detach first so the handler runs at most once, since a disposed control must not be
            // disposed again.
            this.Unloaded -= RwInstaller_Unloaded;

            if (webView is not null)
            {
                webView.Dispose();
            }
        }
    }
}

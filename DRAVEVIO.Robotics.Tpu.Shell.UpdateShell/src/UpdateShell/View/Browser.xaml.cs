using System;
using System.Windows.Controls;
using System.Windows.Input;
using DRAVEVIO.Robotics.Tpu.Logging.Core;
using DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.ViewModel;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.View
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Page
    {
        /// <summary>
        /// Exposes the WebView2 control from the XAML so code outside the page can reach it.
        /// </summary>
        public WebView2 WebViewInstance
        {
            get { return this.wbvBrowser; }
        }

        public Browser()
        {
            this.InitializeComponent();
        }

        private void addressTbx_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Navigation happens only on Return. If DataContext is not a BrowserVM, the key
                // press does nothing.
                if (e.Key == Key.Return)
                {
                    (this.DataContext as BrowserVM)?.Navigate(this.addressTbx.Text);
                }
            }
            catch (Exception)
            {
                // Do nothing. Exceptions in this flow cannot be handled and logging the exception here is not the correct thing to do.
            }
        }
    }
}

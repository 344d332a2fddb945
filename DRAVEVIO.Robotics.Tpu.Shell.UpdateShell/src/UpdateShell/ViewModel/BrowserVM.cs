using System;
using Microsoft.Web.WebView2.Wpf;

namespace DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.ViewModel
{
    /// <summary>
    /// Drives the browser page's WebView2.
    /// </summary>
    public class BrowserVM : IDisposable
    {
        private WebView2 _webView;

        public void Initialize(WebView2 webView)
        {
            _webView = webView;
        }

        /// <summary>
        /// Shows the address typed; one without a scheme is taken as http.
        /// </summary>
        public void Navigate(string address)
        {
            _webView.Source = new Uri(address.Contains("://", StringComparison.Ordinal) ? address : "http://" + address);
        }

        public void Dispose()
        {
            _webView?.Dispose();
        }
    }
}

/*
 * Code-behind for the production mode page, which only loads its XAML; its content and behaviour
 * come from the markup.
 */
using DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.ViewModel;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Windows;
using Microsoft.Win32;
using DRAVEVIO.Robotics.Tpu.Shell.Update;
using DRAVEVIO.Robotics.Tpu.Common;
using DRAVEVIO.Robotics.Tpu.Shell.Settings;
using System.Xml.Serialization;

#nullable disable
namespace DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.View
{
    public partial class ProductionModePage : Page
    {
        public ProductionModePage()
        {
            this.InitializeComponent();

        }
    }
}

using System.Windows.Controls;

namespace DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.View
{
    /// <summary>
    /// The advanced mode page: the available updates and the installed components.
    /// </summary>
    public partial class UpdatesPage : Page
    {
        public UpdatesPage()
        {
            this.InitializeComponent();
            this.DataContext = MainViewModel.Instance;
        }
    }
}

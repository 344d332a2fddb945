using DRAVEVIO.Robotics.Tpu.Logging.Core;

namespace DRAVEVIO.Robotics.Tpu.Shell.UpdateShell.ViewModel
{
    /// <summary>
    /// The production mode page's view model.
    /// </summary>
    public class ProductionModeVM
    {
        public void Init()
        {
            Log.Information("Production mode started");
        }
    }
}

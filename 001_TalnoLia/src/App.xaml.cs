using System.Windows;
using TalnoLia.DataContainer;
using TalnoLia.OperationSystem;

namespace TalnoLia
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The base call raises the Startup event before these singletons exist.
            base.OnStartup(e);
            // These singletons exist only once created.
            LoggingContainer.Instance.Create();
            KeyboardListener.Instance.Create();
            USBListener.Instance.Create();
        }
    }
}

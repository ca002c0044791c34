using System.Windows;

namespace MonitorHost
{
    public partial class App : Application
    {
    }
}

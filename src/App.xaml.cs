using System.Windows;

namespace HardwareMonitor2
{
    public partial class App : Application
    {
    }
}

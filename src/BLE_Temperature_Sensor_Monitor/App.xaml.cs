using System.Windows;

namespace BLE_Temperature_Sensor_Monitor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }

}

/*
 * Wraps the SaveIcon.xaml markup placed inside each calibration level's Save button.
 */
using System.Windows.Controls;

namespace BLE_Temperature_Sensor_Monitor.Views
{
    //Small reusable save glyph.
    public partial class SaveIcon : UserControl
    {
        public SaveIcon()
        {
            InitializeComponent();
        }
    }
}

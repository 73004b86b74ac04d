/*
 * Holds the display fields of one advertising device as strings and raises PropertyChanged on
 * every set so bound views refresh. Main_View_Model creates these entries and finds them again by
 * Device_MAC.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BLE_Temperature_Sensor_Monitor
{
    public class Advertising_Data_View_Model : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter passes its property name explicitly, so the CallerMemberName default never
        /// supplies it. With no subscriber, the null check skips the call.
        /// </summary>
        private void Raise([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(PropertyName));
        }

        private string _lastAdvTimestamp = "";
        public string Last_ADV_Timestamp
        { set { _lastAdvTimestamp = value; Raise("Last_ADV_Timestamp"); } get { return _lastAdvTimestamp; } }

        private string _deviceMAC = "";
        public string Device_MAC { set { _deviceMAC = value; Raise("Device_MAC"); } get { return _deviceMAC; } }

        private string _deviceName = "";
        public string Device_Name { set { _deviceName = value; Raise("Device_Name"); } get { return _deviceName; } }

        private string _deviceType = "";
        public string Device_Type { set { _deviceType = value; Raise("Device_Type"); } get { return _deviceType; } }

        private string _rssi = "";
        public string RSSI { set { _rssi = value; Raise("RSSI"); } get { return _rssi; } }
    }
}

/*
 * Main window state for a monitor of six sensors: connection flags, global advertising settings,
 * study values, and lists for ports, versions, advertising devices and toasts, all raised through
 * PropertyChanged. The constructor builds six Sensor_Data_View_Model items with IDs 1 to 6 and
 * subscribes to each one. While Change_All_Sensor_Tabs_Together is on, a tab, graph or timing
 * change in one sensor is copied to the other five. Get_Global_Settings and Apply_Global_Settings
 * convert between these properties and a Global_Settings_Object, handing each sensor's part to
 * that sensor's own settings methods by list position. Lookups find sensors by MAC text or ID and
 * advertising devices by MAC.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using BLE_Temperature_Monitor;

namespace BLE_Temperature_Sensor_Monitor
{
    public class Main_View_Model : INotifyPropertyChanged
    {
        private Sensor_Data_View_Model _selectedSensor;
        public Main_View_Model()
        {
            // Sensors must end up with six items, because Get_Global_Settings and
            // Apply_Global_Settings index positions 0 to 5 directly.
            Sensors = new ObservableCollection<Sensor_Data_View_Model>();
            for (byte i = 1; i <= 6; i++)
            {
                var s = new Sensor_Data_View_Model(i);
                // This subscription is what lets Sensor_PropertyChanged mirror settings across
                // sensors; a sensor added to Sensors without it would not take part.
                s.PropertyChanged += Sensor_PropertyChanged;
                Sensors.Add(s);
            }
            // Starts with the first sensor (ID 1) selected, so the bound view opens with a
            // selection.
            SelectedSensor = Sensors[0];

            Available_Com_Ports = new ObservableCollection<string>();
            // Selected_Communication_Type defaults to the first literal, and Is_Zaltazo_Comm
            // compares against the same literal, so the two strings must match exactly.
            Communication_Types = new ObservableCollection<string> { "ZALTAZO", "GENERIC" };
            Available_Versions = new ObservableCollection<string>();
            Advertising_Devices = new ObservableCollection<Advertising_Data_View_Model>();
            Toasts = new ObservableCollection<Toast_Item>();
        }

        private void Raise([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<Sensor_Data_View_Model> Sensors { get; private set; }

        public bool Is_Connected
        { set { _isConnected = value; Raise("Is_Connected"); } get { return _isConnected; } }

        /// <summary>
        /// Connect_Button_Text, the icon, the brush and Is_Not_Port_Open are computed from
        /// _isPortOpen and have no setters, so this setter raises their names too. Any new property
        /// derived from the port state must be added to this list or the view will not refresh it.
        /// </summary>
        public bool Is_Port_Open
        {
            set
            {
                _isPortOpen = value;
                Raise("Is_Port_Open");
                Raise("Connect_Button_Text");
                Raise("Connect_Button_Icon");
                Raise("Connect_Button_Icon_Brush");
                Raise("Is_Not_Port_Open");
            }
            get { return _isPortOpen; }
        }

        public bool Is_Not_Port_Open { get { return !_isPortOpen; } }

        /// <summary>
        /// Uses ordinal string comparison, so a different letter case or a null selection gives
        /// false.
        /// </summary>
        public bool Is_Zaltazo_Comm { get { return _selectedCommunicationType == "ZALTAZO"; } }

        private bool _isConnected, _isPortOpen;
        private double _dfuProgressPercent;

        private string _deviceStatusText = "Device Status: Device Is Disconnected";
        public string Device_Status_Text
        { set { _deviceStatusText = value; Raise("Device_Status_Text"); } get { return _deviceStatusText; } }

        private string _deviceVersionText = "";
        public string Device_Version_Text
        { set { _deviceVersionText = value; Raise("Device_Version_Text"); } get { return _deviceVersionText; } }

        private bool _changeAllSensorTabsTogether = true;
        public bool Change_All_Sensor_Tabs_Together
        { set { _changeAllSensorTabsTogether = value; Raise("Change_All_Sensor_Tabs_Together"); } get { return _changeAllSensorTabsTogether; } }

        private bool _autoSync = true;
        public bool Auto_Sync
        { set { _autoSync = value; Raise("Auto_Sync"); } get { return _autoSync; } }

        private Brush _ledRxBrush = Brushes.DimGray;
        public Brush Led_RX_Brush { set { _ledRxBrush = value; Raise("Led_RX_Brush"); } get { return _ledRxBrush; } }

        private Brush _ledTxBrush = Brushes.DimGray;
        public Brush Led_TX_Brush { set { _ledTxBrush = value; Raise("Led_TX_Brush"); } get { return _ledTxBrush; } }

        private Visibility _dfuProgressVisibility = Visibility.Collapsed;
        public Visibility DFU_Progress_Visibility { set { _dfuProgressVisibility = value; Raise("DFU_Progress_Visibility"); } get { return _dfuProgressVisibility; } }

        public double DFU_Progress_Percent { set { _dfuProgressPercent = value; Raise("DFU_Progress_Percent"); } get { return _dfuProgressPercent; } }

        private ushort _advTimeInterval = 1000;
        public ushort Adv_Time_Interval { set { _advTimeInterval = value; Raise("Adv_Time_Interval"); } get { return _advTimeInterval; } }

        private byte _advTxPowerIndex = 1;
        public byte Adv_TX_Power_Index { set { _advTxPowerIndex = value; Raise("Adv_TX_Power_Index"); } get { return _advTxPowerIndex; } }

        private byte _deviceID = 0x40;
        public byte Device_ID { set { _deviceID = value; Raise("Device_ID"); } get { return _deviceID; } }

        private byte _settingsVersion = 1;
        public byte Settings_Version { set { _settingsVersion = value; Raise("Settings_Version"); } get { return _settingsVersion; } }

        private byte _totalRetriesBeforeDisconnected = 3;
        public byte Total_Retries_Before_Report_Disconnected { set { _totalRetriesBeforeDisconnected = value; Raise("Total_Retries_Before_Report_Disconnected"); } get { return _totalRetriesBeforeDisconnected; } }

        private ushort _sensorsPeriodicReportTimeInterval;
        public ushort Sensors_Periodic_Report_Time_Interval { set { _sensorsPeriodicReportTimeInterval = value; Raise("Sensors_Periodic_Report_Time_Interval"); } get { return _sensorsPeriodicReportTimeInterval; } }

        private decimal _batteryMinimalValueToSendEvent;
        public decimal Battery_Minimal_Value_To_Send_Event { set { _batteryMinimalValueToSendEvent = value; Raise("Battery_Minimal_Value_To_Send_Event"); } get { return _batteryMinimalValueToSendEvent; } }

        private ushort _totalTimeToStudy = 60;
        public ushort Total_Time_To_Study { set { _totalTimeToStudy = value; Raise("Total_Time_To_Study"); } get { return _totalTimeToStudy; } }

        private byte _totalSensorsToStudy = 1;
        public byte Total_Sensors_To_Study { set { _totalSensorsToStudy = value; Raise("Total_Sensors_To_Study"); } get { return _totalSensorsToStudy; } }

        private string _selectedCommunicationType = "ZALTAZO";
        /// <summary>
        /// Also raises Is_Zaltazo_Comm, because that property is computed from this field.
        /// </summary>
        public string Selected_Communication_Type
        { set { _selectedCommunicationType = value; Raise("Selected_Communication_Type"); Raise("Is_Zaltazo_Comm"); } get { return _selectedCommunicationType; } }

        public string Connect_Button_Text { get { if (!_isPortOpen) return "Connect To Device..."; else return "Disconnect From Device"; } }
        public string Connect_Button_Icon { get { if (!_isPortOpen) return "⏻"; else return "⏹"; } }

        public Brush Connect_Button_Icon_Brush
        { get { if (!_isPortOpen) return System.Windows.Media.Brushes.LimeGreen; else return System.Windows.Media.Brushes.OrangeRed; } }

        private string _selectedComPort;
        public string Selected_Com_Port { set { _selectedComPort = value; Raise("Selected_Com_Port"); } get { return _selectedComPort; } }

        private string _selectedVersion;
        public string Selected_Version { set { _selectedVersion = value; Raise("Selected_Version"); } get { return _selectedVersion; } }
        public Sensor_Data_View_Model SelectedSensor
        {
            get { return _selectedSensor; }
            set { _selectedSensor = value; Raise("SelectedSensor"); }
        }
        public ObservableCollection<string> Available_Com_Ports      { get; private set; }
        public ObservableCollection<string> Communication_Types      { get; private set; }
        public ObservableCollection<string> Available_Versions       { get; private set; }
        public ObservableCollection<Advertising_Data_View_Model> Advertising_Devices { get; private set; }
        public ObservableCollection<Toast_Item> Toasts { get; private set; }

        /// <summary>
        /// Returns a new object on each call, copying the two study fields as they are at that
        /// moment.
        /// </summary>
        public Auto_Study_Sensors_Obj Get_Auto_Study_Settings()
        {
            var Res = new Auto_Study_Sensors_Obj();
            Res.Total_Time = _totalTimeToStudy;
            Res.Total_Sensors = _totalSensorsToStudy;
            return Res;
        }

        /// <summary>
        /// Searches linearly, comparing Device_MAC with the case-sensitive ==. On no match it
        /// appends a new entry with this MAC and a fixed type text. Repeated calls with the same
        /// string reuse one entry, but the same address written in a different letter case adds a
        /// second entry.
        /// </summary>
        public Advertising_Data_View_Model Get_Or_Add_Advertising_Device(string MAC)
        {
            foreach (var Item in Advertising_Devices)
                if (Item.Device_MAC == MAC) return Item;
            var Res = new Advertising_Data_View_Model { Device_MAC = MAC, Device_Type = "Temperature Sensor" };
            Advertising_Devices.Add(Res);
            return Res;
        }

        /// <summary>
        /// Set while Sensor_PropertyChanged copies values. The PropertyChanged events that those
        /// copies raise in the other sensors are then ignored instead of starting another round of
        /// copying.
        /// </summary>
        private bool _isSyncingTabs;
        private void Sensor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Returns at once when mirroring is switched off or when this call comes from the
            // copying loop below.
            if (!_changeAllSensorTabsTogether || _isSyncingTabs) return;

            bool isTabChange = e.PropertyName == "Selected_Tab_Index";
            bool isGraphToggle = e.PropertyName == "Show_Temperature" || e.PropertyName == "Show_Humidity";
            // Any one of the three timing names triggers a copy of all three timing values, so the
            // other sensors follow the source as a group.
            bool isTimingChange = e.PropertyName == "Sensor_Periodic_Report_Time_Interval"
                               || e.PropertyName == "Sensor_ADV_Interval"
                               || e.PropertyName == "Sensor_ADV_TX_Power_Index";
            if (!isTabChange && !isGraphToggle && !isTimingChange) return;

            var Source = sender as Sensor_Data_View_Model;
            if (Source == null) return;

            // The guard is set before the loop and cleared in finally, so a setter that throws
            // partway does not leave mirroring blocked for good.
            _isSyncingTabs = true;
            try
            {
                foreach (var Other in Sensors)
                {
                    if (ReferenceEquals(Other, Source)) continue;
                    // Example: the user picks tab 2 on sensor 3. This sets Selected_Tab_Index to 2
                    // on sensors 1, 2, 4, 5 and 6, and each of them raises its own event, which
                    // returns early on the guard.
                    if (isTabChange)
                        Other.Selected_Tab_Index = Source.Selected_Tab_Index;
                    else if (isGraphToggle)
                    {
                        // Both flags are copied whichever one changed, since either could have
                        // been the trigger.
                        Other.Show_Temperature = Source.Show_Temperature;
                        Other.Show_Humidity = Source.Show_Humidity;
                    }
                    else // isTimingChange
                    {
                        Other.Sensor_Periodic_Report_Time_Interval = Source.Sensor_Periodic_Report_Time_Interval;
                        Other.Sensor_ADV_Interval = Source.Sensor_ADV_Interval;
                        Other.Sensor_ADV_TX_Power_Index = Source.Sensor_ADV_TX_Power_Index;
                    }
                }
            }
            finally { _isSyncingTabs = false; }
        }

        public Global_Settings_Object Get_Global_Settings()
        {
            var G = new Global_Settings_Object();
            G.Adv_Time_Interval = _advTimeInterval;
            G.Adv_TX_Power = _advTxPowerIndex;
            G.Device_ID = _deviceID;
            G.Settings_Version = _settingsVersion;
            G.Sensors_Periodic_Report_Time_Interval = _sensorsPeriodicReportTimeInterval;
            G.Total_Retries_Before_Report_Disconnected = _totalRetriesBeforeDisconnected;
            // Scaled to tenths for a byte field: 3.3 becomes 33. Convert.ToByte rounds a decimal
            // to the nearest whole number, with ties going to the even one. It throws
            // OverflowException when the result falls outside 0 to 255, for example for 25.6 or a
            // negative value.
            G.Battery_Minimal_Value_To_Send_Event = System.Convert.ToByte(_batteryMinimalValueToSendEvent * 10);

            // Sensor_n_Settings is filled from list position n-1, not matched by Sensor_ID, so the
            // order of Sensors decides which sensor lands in which slot.
            G.Sensor_1_Settings = Sensors[0].Get_Settings_Obj();
            G.Sensor_2_Settings = Sensors[1].Get_Settings_Obj();
            G.Sensor_3_Settings = Sensors[2].Get_Settings_Obj();
            G.Sensor_4_Settings = Sensors[3].Get_Settings_Obj();
            G.Sensor_5_Settings = Sensors[4].Get_Settings_Obj();
            G.Sensor_6_Settings = Sensors[5].Get_Settings_Obj();
            return G;
        }

        public void Apply_Global_Settings(Global_Settings_Object Value)
        {
            // A null object leaves every property unchanged.
            if (Value == null) return;

            // Assigns through the public setters rather than the fields, so each change raises
            // PropertyChanged for the bound view.
            Adv_Time_Interval = Value.Adv_Time_Interval;
            Adv_TX_Power_Index = Value.Adv_TX_Power;
            Device_ID = Value.Device_ID;
            Settings_Version = Value.Settings_Version;
            Sensors_Periodic_Report_Time_Interval = Value.Sensors_Periodic_Report_Time_Interval;
            Total_Retries_Before_Report_Disconnected = Value.Total_Retries_Before_Report_Disconnected;
            // Reverses the tenths scaling: a stored 33 becomes 33 / 10.0 = 3.3 as a double, then
            // as a decimal.
            Battery_Minimal_Value_To_Send_Event = System.Convert.ToDecimal(Value.Battery_Minimal_Value_To_Send_Event / 10.0);

            // While Change_All_Sensor_Tabs_Together is on, each timing setter inside
            // Set_From_Settings_Obj raises an event that copies that sensor's timing onto the
            // other five. As a result, the timing applied last, from the highest position with
            // non-null settings, ends up on all six sensors.
            Sensors[0].Set_From_Settings_Obj(Value.Sensor_1_Settings);
            Sensors[1].Set_From_Settings_Obj(Value.Sensor_2_Settings);
            Sensors[2].Set_From_Settings_Obj(Value.Sensor_3_Settings);
            Sensors[3].Set_From_Settings_Obj(Value.Sensor_4_Settings);
            Sensors[4].Set_From_Settings_Obj(Value.Sensor_5_Settings);
            Sensors[5].Set_From_Settings_Obj(Value.Sensor_6_Settings);
        }

        /// <summary>
        /// Compares against MAC_Text, the string that Global_Functions builds from the sensor's
        /// bytes, so the argument must be in that same format. The first match in list order wins,
        /// and null means no sensor has that text.
        /// </summary>
        public Sensor_Data_View_Model Get_Sensor_By_MAC(string MAC)
        {
            foreach (var Item in Sensors)
                if (Item.MAC_Text == MAC) return Item;
            return null;
        }
        /// <summary>
        /// Matches on Sensor_ID, which starts as 1 to 6 but has a public setter. Returns the first
        /// match, or null if none matches.
        /// </summary>
        public Sensor_Data_View_Model Get_Sensor_By_ID(byte Sensor_ID)
        {
            foreach (var Item in Sensors)
                if (Item.Sensor_ID == Sensor_ID) return Item;
            return null;
        }
    }
}

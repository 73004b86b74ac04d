/*
 * Holds one sensor's configuration and live readings for binding: its ID, a six-byte MAC,
 * advertising and report timing, graph and tab choices, calibration levels, an event list and an
 * error counter. Setters raise PropertyChanged for themselves and for computed texts or brushes
 * built from them, and Main_View_Model listens to these events to mirror tab, graph and timing
 * changes. Get_Settings_Obj and Set_From_Settings_Obj move the MAC and timing to and from a
 * Sensor_Settings_Obj. Try_To_Update_Errors_Counter counts irregular steps in incoming reference
 * numbers, and Get_Calibration_Object packs one calibration level, scaled by ten, with a copy of
 * the MAC.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using BLE_Temperature_Monitor;

namespace BLE_Temperature_Sensor_Monitor
{
    public class Sensor_Data_View_Model : INotifyPropertyChanged
    {
        private byte _sensorID;
        private byte _calibrationBitmask;
        private bool _isConnected;
        private bool _isConnectedToHub;

        public Sensor_Data_View_Model(byte SensorID)
        {
            _sensorID = SensorID;
            Events = new ObservableCollection<Sensor_Event_Object>();
        }

        private void Raise([CallerMemberName] string PropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<Sensor_Event_Object> Events { get; private set; }

        /// <summary>
        /// Also raises Status_Text, which is computed from this flag.
        /// </summary>
        public bool Is_Connected { set { _isConnected = value; Raise("Is_Connected"); Raise("Status_Text"); } get { return _isConnected; } }

        public bool Is_Connected_To_Hub { set { _isConnectedToHub = value; Raise("Is_Connected_To_Hub"); } get { return _isConnectedToHub; } }

        /// <summary>
        /// Also raises Display_Name and Group_Title, because both are built from the ID.
        /// </summary>
        public byte Sensor_ID { set { _sensorID = value; Raise("Sensor_ID"); Raise("Display_Name"); Raise("Group_Title"); } get { return _sensorID; } }

        public byte Calibration_Bitmask { set { _calibrationBitmask = value; Raise("Calibration_Bitmask"); } get { return _calibrationBitmask; } }

        private byte _advTxPowerIndex = 1;
        public byte Sensor_ADV_TX_Power_Index { set { _advTxPowerIndex = value; Raise("Sensor_ADV_TX_Power_Index"); } get { return _advTxPowerIndex; } }

        /// <summary>
        /// Always six bytes long: only Set_MAC assigns this field, and only with a six-byte array,
        /// while the MAC_Bn setters write into whichever array is current.
        /// </summary>
        private byte[] _mac = new byte[6];
        /// <summary>
        /// Each byte setter changes one element in place and raises MAC_Text, whose string is
        /// rebuilt from the whole array on every read.
        /// </summary>
        public byte MAC_B0 { set { _mac[0] = value; Raise("MAC_B0"); Raise("MAC_Text"); } get { return _mac[0]; } }
        public byte MAC_B1 { set { _mac[1] = value; Raise("MAC_B1"); Raise("MAC_Text"); } get { return _mac[1]; } }
        public byte MAC_B2 { set { _mac[2] = value; Raise("MAC_B2"); Raise("MAC_Text"); } get { return _mac[2]; } }
        public byte MAC_B3 { set { _mac[3] = value; Raise("MAC_B3"); Raise("MAC_Text"); } get { return _mac[3]; } }
        public byte MAC_B4 { set { _mac[4] = value; Raise("MAC_B4"); Raise("MAC_Text"); } get { return _mac[4]; } }
        public byte MAC_B5 { set { _mac[5] = value; Raise("MAC_B5"); Raise("MAC_Text"); } get { return _mac[5]; } }

        /// <summary>
        /// Returns the array itself, so a caller that writes into it changes this sensor's MAC
        /// without raising any PropertyChanged.
        /// </summary>
        public byte[] MAC { get { return _mac; } }

        private ushort _periodicReportTimeInterval = 300;
        public ushort Sensor_Periodic_Report_Time_Interval
        { set { _periodicReportTimeInterval = value; Raise("Sensor_Periodic_Report_Time_Interval"); } get { return _periodicReportTimeInterval; } }

        private ushort _advTimeInterval = 1000;
        public ushort Sensor_ADV_Interval { set { _advTimeInterval = value; Raise("Sensor_ADV_Interval"); } get { return _advTimeInterval; } }

        private bool _showTemperature = true;
        /// <summary>
        /// Show_Temperature, Show_Humidity and Selected_Tab_Index raise only on a real change. When
        /// Main_View_Model copies in a value the sensor already has, no event fires.
        /// </summary>
        public bool Show_Temperature { set { if (_showTemperature != value) { _showTemperature = value; Raise("Show_Temperature"); } } get { return _showTemperature; } }

        private bool _showHumidity = true;
        public bool Show_Humidity { set { if (_showHumidity != value) { _showHumidity = value; Raise("Show_Humidity"); } } get { return _showHumidity; } }

        private int _errorsCount;
        /// <summary>
        /// Also raises Errors_Text and Errors_Text_Brush, both of which are computed from the
        /// count.
        /// </summary>
        public int Errors_Count { set { _errorsCount = value; Raise("Errors_Count"); Raise("Errors_Text"); Raise("Errors_Text_Brush"); } get { return _errorsCount; } }

        private int _selectedTabIndex = 0;
        public int Selected_Tab_Index { set { if (_selectedTabIndex != value) { _selectedTabIndex = value; Raise("Selected_Tab_Index"); } } get { return _selectedTabIndex; } }

        public string MAC_Text { get { return Global_Functions.Get_MAC_As_String(_mac); } }
        public string Display_Name { get { return "Sensor #" + _sensorID.ToString(); } }
        public string Group_Title { get { return "Sensor # " + _sensorID.ToString() + " Settings"; } }

        private bool _autoScrollEvents = true;
        public bool Auto_Scroll_Events
        { set { _autoScrollEvents = value; Raise("Auto_Scroll_Events"); } get { return _autoScrollEvents; } }

        // ---------------------- Live data ----------------------
        private string _temperature = "";
        public string Temperature { set { _temperature = value; Raise("Temperature"); } get { return _temperature; } }

        private string _humidity = "";
        public string Humidity { set { _humidity = value; Raise("Humidity"); } get { return _humidity; } }

        private string _calibrationTimeStamp = "";
        public string Calibration_TimeStamp { set { _calibrationTimeStamp = value; Raise("Calibration_TimeStamp"); } get { return _calibrationTimeStamp; } }

        private string _batteryVoltage = "";
        public string Battery_Voltage { set { _batteryVoltage = value; Raise("Battery_Voltage"); } get { return _batteryVoltage; } }

        private string _rssi = "";
        public string RSSI { set { _rssi = value; Raise("RSSI"); } get { return _rssi; } }

        public string Status_Text { get { if (!_isConnected) return "Disconnected"; else return "Connected"; } }

        public string Errors_Text { get { return "Errors : " + _errorsCount.ToString(); } }

        private decimal _temperatureCalibrationLowest;
        public decimal Temperature_Calibration_Level_Lowest { set { _temperatureCalibrationLowest = value; Raise("Temperature_Calibration_Level_Lowest"); } get { return _temperatureCalibrationLowest; } }

        private decimal _temperatureCalibrationHigest;
        public decimal Temperature_Calibration_Level_Higest { set { _temperatureCalibrationHigest = value; Raise("Temperature_Calibration_Level_Higest"); } get { return _temperatureCalibrationHigest; } }

        private decimal _humidityCalibrationLowest;
        public decimal Humidity_Calibration_Level_Lowest { set { _humidityCalibrationLowest = value; Raise("Humidity_Calibration_Level_Lowest"); } get { return _humidityCalibrationLowest; } }

        private decimal _humidityCalibrationHigest;
        public decimal Humidity_Calibration_Level_Higest { set { _humidityCalibrationHigest = value; Raise("Humidity_Calibration_Level_Higest"); } get { return _humidityCalibrationHigest; } }

        public System.Windows.Media.Brush Errors_Text_Brush
        {
            get
            {
                // Zero errors shows lime; one or more shows red.
                if (_errorsCount <= 0) return System.Windows.Media.Brushes.Lime;
                else return System.Windows.Media.Brushes.Red;
            }
        }

        /// <summary>
        /// Parses the text through Global_Functions and replaces the whole array only when the
        /// result has six bytes. Any other result, including null, leaves the MAC unchanged and
        /// raises no error. All six byte names and MAC_Text are raised, since every byte may have
        /// changed.
        /// </summary>
        public void Set_MAC(string MAC_Str)
        {
            var M = Global_Functions.Get_Fixed_MAC_Addres_From_String(MAC_Str);
            if (M != null && M.Length == 6)
            {
                _mac = M;
                Raise("MAC_B0"); Raise("MAC_B1"); Raise("MAC_B2");
                Raise("MAC_B3"); Raise("MAC_B4"); Raise("MAC_B5");
                Raise("MAC_Text");
            }
        }

        public Sensor_Settings_Obj Get_Settings_Obj()
        {
            var S = new Sensor_Settings_Obj();
            // The settings object gets this same array, not a copy. Later MAC_Bn edits show
            // through it until Set_MAC swaps in a new array, whereas Get_Calibration_Object clones
            // the array instead.
            S.Sensor_MAC = _mac;
            S.Sensor_Periodic_Report_Time_Interval = _periodicReportTimeInterval;
            S.Sensor_ADV_Interval = _advTimeInterval;
            S.Sensor_ADV_TX_Power = _advTxPowerIndex;
            return S;
        }

        public void Set_From_Settings_Obj(Sensor_Settings_Obj Data)
        {
            if (Data == null) return;
            // The MAC goes through its text form, so it passes the same parsing and six-byte check
            // as Set_MAC input.
            Set_MAC(Global_Functions.Get_MAC_As_String(Data.Sensor_MAC));
            Sensor_Periodic_Report_Time_Interval = Data.Sensor_Periodic_Report_Time_Interval;
            Sensor_ADV_Interval = Data.Sensor_ADV_Interval;
            Sensor_ADV_TX_Power_Index = Data.Sensor_ADV_TX_Power;
        }

        /// <summary>
        /// 0xFFFF marks that no reference has been received yet; the counter skips its comparison
        /// in that state.
        /// </summary>
        private ushort _lastReceivedRefNumber = 0xFFFF;
        public void Reset_Live_Data()
        {
            Temperature = "";
            Humidity = "";
            Battery_Voltage = "";
            RSSI = "";
            Errors_Count = 0;
            // Returns to the marker, so the first reference after a reset is stored without being
            // compared to one from before it.
            _lastReceivedRefNumber = 0xFFFF;
            Events.Clear();
        }

        /// <summary>
        /// Compares each reference with the previous one. A drop, or a jump of more than one, adds
        /// a single error; a repeat or a step of one adds none; a step from 2999 to 0 is not
        /// counted. Examples: 5 then 6 is fine, while 5 then 8 and 5 then 3 each add one error.
        /// Text that fails to convert, including values over 65535, is swallowed and the previous
        /// reference is kept. A received 65535 equals the marker, so the reference after it is not
        /// checked.
        /// </summary>
        public void Try_To_Update_Errors_Counter(string Reference_Number)
        {
            try
            {
                var CurrentRef = System.Convert.ToUInt16(Reference_Number);
                if (_lastReceivedRefNumber != 0xFFFF)
                {
                    if (!((_lastReceivedRefNumber == 2999) && (CurrentRef == 0)))
                    {
                        if (CurrentRef < _lastReceivedRefNumber)
                            Errors_Count++;
                        else if ((CurrentRef - _lastReceivedRefNumber) > 1)
                            Errors_Count++;
                    }
                }
                _lastReceivedRefNumber = CurrentRef;
            }
            catch { }
        }

        /// <summary>
        /// Sample IDs 0 to 4 select reset, lowest temperature, highest temperature, lowest humidity
        /// and highest humidity. Levels go out in tenths: 21.37 becomes 213.7, which
        /// Convert.ToInt16 rounds to 214, with ties going to even. A level outside -3276.8 to
        /// 3276.7 throws OverflowException. An enum value not listed keeps ID 0 and value 0, the
        /// same as reset.
        /// </summary>
        public Sensor_Calibration_Sample_Obj Get_Calibration_Object(Calibration_Sample_Type_Enum Sample_Type)
        {
            byte SampleID = 0;
            short SampleValue = 0;
            switch (Sample_Type)
            {
                case Calibration_Sample_Type_Enum.Reset_Calibration:
                    SampleID = 0;
                    SampleValue = 0;
                    break;

                case Calibration_Sample_Type_Enum.Temperature_Lowest_Value:
                    SampleID = 1;
                    SampleValue = System.Convert.ToInt16(_temperatureCalibrationLowest * 10);
                    break;

                case Calibration_Sample_Type_Enum.Temperature_Higest_Value:
                    SampleID = 2;
                    SampleValue = System.Convert.ToInt16(_temperatureCalibrationHigest * 10);
                    break;

                case Calibration_Sample_Type_Enum.Humidity_Lowest_Value:
                    SampleID = 3;
                    SampleValue = System.Convert.ToInt16(_humidityCalibrationLowest * 10);
                    break;

                case Calibration_Sample_Type_Enum.Humidity_Higest_Value:
                    SampleID = 4;
                    SampleValue = System.Convert.ToInt16(_humidityCalibrationHigest * 10);
                    break;
            }
            // Cloned, so the returned object keeps the address as it is now even if this sensor's
            // bytes change later.
            return new Sensor_Calibration_Sample_Obj
            {
                MAC = (byte[])_mac.Clone(),
                Sample_ID = SampleID,
                Sample_Value_Mul_10 = SampleValue
            };
        }
    }
}

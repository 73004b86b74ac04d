/*
 * Plain data types for the monitor: commands to send with retries, auto-study and calibration
 * parameters, per-sensor and global device settings, and event rows for display. The settings
 * types write their fields as comma-separated text through ToString, and Global_Settings_Object
 * reads such text back by position in Update_Values_From_String, using the same field order.
 * Sensor_Event_Object keeps received values as strings and formats them only when read, through
 * Global_Functions helpers, falling back to the raw text when conversion fails. Its Row_Brush
 * property shares one frozen brush per event type through a static cache.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using BLE_Temperature_Sensor_Monitor;

namespace BLE_Temperature_Monitor
{
    /// <summary>
    /// A message paired with the brush it is drawn with.
    /// </summary>
    public class Toast_Item
    {
        public string Message { get; set; }
        public Brush Brush { get; set; }
    }
    /// <summary>
    /// Describes one outgoing command and how it should be sent: retry count, retry interval,
    /// whether a reply is awaited, and either text or binary payload.
    /// </summary>
    public class Command_Object
    {
        public string Command_Data;
        public int Total_Retries_To_Send_Command;
        public int Send_Retries_Time_Interval;
        public UInt16 Command_Parameter_ID;
        public Communication_Messages_Types_Enum Command_Type;
        public bool Is_Need_To_Wait_For_Command_Response;
        /// <summary>
        /// The initializer is always overwritten by the constructor, whose optional parameter also
        /// defaults to false.
        /// </summary>
        public bool Is_Binary_Command = false;
        public byte[] Binary_Cmd_Data;
        public Command_Object(string _Command_Data, int _Total_Retries_To_Send_Command, int _Send_Retries_Time_Interval, Communication_Messages_Types_Enum _Command_Type,
                              UInt16 _Command_Parameter_ID, bool _Is_Need_To_Wait_For_Command_Response, bool _Is_Binary_Command = false, byte[] _Binary_Cmd_Data = null)
        {
            Command_Data = _Command_Data;
            Total_Retries_To_Send_Command = _Total_Retries_To_Send_Command;
            Send_Retries_Time_Interval = _Send_Retries_Time_Interval;
            Command_Type = _Command_Type;
            Command_Parameter_ID = _Command_Parameter_ID;
            Is_Need_To_Wait_For_Command_Response = _Is_Need_To_Wait_For_Command_Response;
            Is_Binary_Command = _Is_Binary_Command;
            // The array is stored by reference, so later changes to the caller's buffer show
            // through here.
            Binary_Cmd_Data = _Binary_Cmd_Data;
        }
    }
    public class Auto_Study_Sensors_Obj
    {
        public ushort Total_Time;
        public byte Total_Sensors;
        /// <summary>
        /// With these defaults ToString yields "60,1".
        /// </summary>
        public Auto_Study_Sensors_Obj()
        {
            Total_Time = 60; // 60 sec
            Total_Sensors = 1;
        }
        public override string ToString()
        {

            return "" +
                Total_Time.ToString() + "," +
                Total_Sensors.ToString();

        }
    }

    /// <summary>
    /// One calibration sample for the sensor whose 6-byte address is in MAC.
    /// </summary>
    public class Sensor_Calibration_Sample_Obj
    {
        public byte[] MAC;
        public byte Sample_ID;
        public Int16 Sample_Value_Mul_10;
        public Sensor_Calibration_Sample_Obj()
        {
            // Six bytes so the array can be passed straight to Get_MAC_As_String.
            MAC = new byte[6];
            Sample_ID = 0;
            Sample_Value_Mul_10 = 0;
        }
        public override string ToString()
        {
            return "" +
               Global_Functions.Get_MAC_As_String(MAC) + "," +
                Sample_ID.ToString() + "," +
                Sample_Value_Mul_10.ToString();
        }
    }

    /// <summary>
    /// Per-sensor settings, written by ToString as MAC, report interval, advertising interval, TX
    /// power, in that order; Update_Values_From_String reads the same four fields in the same
    /// order.
    /// </summary>
    public class Sensor_Settings_Obj
    {
        public byte[] Sensor_MAC;
        public ushort Sensor_Periodic_Report_Time_Interval; // 5 min
        public ushort Sensor_ADV_Interval;
        public byte Sensor_ADV_TX_Power;

        public Sensor_Settings_Obj()
        {
            // A zeroed six-byte address until one is parsed or assigned.
            Sensor_MAC = new byte[6];
            Sensor_Periodic_Report_Time_Interval = 300; // 5 min
            Sensor_ADV_Interval = 1000;
            Sensor_ADV_TX_Power = 1;
        }
        public override string ToString()
        {
            return "" +
                Global_Functions.Get_MAC_As_String(Sensor_MAC) + "," +
               Sensor_Periodic_Report_Time_Interval.ToString() + "," +
                Sensor_ADV_Interval.ToString() + "," +
                Sensor_ADV_TX_Power.ToString();

        }
    }
    /// <summary>
    /// Device-wide settings plus six fixed sensor slots, kept as one comma-separated record for
    /// text exchange.
    /// </summary>
    public class Global_Settings_Object
    {
        public ushort Adv_Time_Interval;
        public byte Adv_TX_Power;

        public byte Device_ID;

        public byte Settings_Version;

        public ushort Sensors_Periodic_Report_Time_Interval;

        public byte Total_Retries_Before_Report_Disconnected;
        public byte Battery_Minimal_Value_To_Send_Event = 0;

        public Sensor_Settings_Obj Sensor_1_Settings;
        public Sensor_Settings_Obj Sensor_2_Settings;
        public Sensor_Settings_Obj Sensor_3_Settings;
        public Sensor_Settings_Obj Sensor_4_Settings;
        public Sensor_Settings_Obj Sensor_5_Settings;
        public Sensor_Settings_Obj Sensor_6_Settings;
        public Global_Settings_Object()
        {
            Adv_Time_Interval = 1000;
            Adv_TX_Power = 1;
            Device_ID = 0x40;
            Settings_Version = 1;
            Sensors_Periodic_Report_Time_Interval = 0;
            Total_Retries_Before_Report_Disconnected = 3;
            Battery_Minimal_Value_To_Send_Event = 0;

            // Each slot gets its own instance, so editing one sensor's settings never changes
            // another's.
            Sensor_1_Settings = new Sensor_Settings_Obj();
            Sensor_2_Settings = new Sensor_Settings_Obj();
            Sensor_3_Settings = new Sensor_Settings_Obj();
            Sensor_4_Settings = new Sensor_Settings_Obj();
            Sensor_5_Settings = new Sensor_Settings_Obj();
            Sensor_6_Settings = new Sensor_Settings_Obj();
        }
        /// <summary>
        /// Parses a comma-separated record into this object and returns true only if all 31 fields
        /// were read and converted.
        /// </summary>
        public bool Update_Values_From_String(string Value)
        {
            try
            {
                // Split always returns an array, so the null check below never fails. A null Value
                // throws here, and the catch turns that into false.
                string[] Parts = Value.Trim().Split(',');
                // Reading starts at index 1, so Parts[0] is skipped. ToString writes its first
                // field at position 0, so its output needs one field in front before it can be
                // parsed here.
                int index = 1;
                // 7 global fields plus 6 sensors times 4 fields is 31, read from indices 1 to 31,
                // so 32 parts are needed. Any parts after index 31 are ignored.
                if (Parts != null && Parts.Length >= 32)
                {
                    // Convert throws on text that is not a number or is out of range, for example
                    // "300" for a byte. Fields assigned before the failing one keep their new
                    // values, so a false result can leave the object partly updated.
                    Adv_Time_Interval = Convert.ToUInt16(Parts[index++]);
                    Adv_TX_Power = Convert.ToByte(Parts[index++]);
                    Device_ID = Convert.ToByte(Parts[index++]);
                    Settings_Version = Convert.ToByte(Parts[index++]);
                    Sensors_Periodic_Report_Time_Interval = Convert.ToUInt16(Parts[index++]);
                    Total_Retries_Before_Report_Disconnected = Convert.ToByte(Parts[index++]);
                    Battery_Minimal_Value_To_Send_Event = Convert.ToByte(Parts[index++]);

                    Sensor_1_Settings.Sensor_MAC = Global_Functions.Get_Fixed_MAC_Addres_From_String(Parts[index++]);
                    Sensor_1_Settings.Sensor_Periodic_Report_Time_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_1_Settings.Sensor_ADV_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_1_Settings.Sensor_ADV_TX_Power = Convert.ToByte(Parts[index++]);

                    Sensor_2_Settings.Sensor_MAC = Global_Functions.Get_Fixed_MAC_Addres_From_String(Parts[index++]);
                    Sensor_2_Settings.Sensor_Periodic_Report_Time_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_2_Settings.Sensor_ADV_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_2_Settings.Sensor_ADV_TX_Power = Convert.ToByte(Parts[index++]);

                    Sensor_3_Settings.Sensor_MAC = Global_Functions.Get_Fixed_MAC_Addres_From_String(Parts[index++]);
                    Sensor_3_Settings.Sensor_Periodic_Report_Time_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_3_Settings.Sensor_ADV_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_3_Settings.Sensor_ADV_TX_Power = Convert.ToByte(Parts[index++]);

                    Sensor_4_Settings.Sensor_MAC = Global_Functions.Get_Fixed_MAC_Addres_From_String(Parts[index++]);
                    Sensor_4_Settings.Sensor_Periodic_Report_Time_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_4_Settings.Sensor_ADV_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_4_Settings.Sensor_ADV_TX_Power = Convert.ToByte(Parts[index++]);

                    Sensor_5_Settings.Sensor_MAC = Global_Functions.Get_Fixed_MAC_Addres_From_String(Parts[index++]);
                    Sensor_5_Settings.Sensor_Periodic_Report_Time_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_5_Settings.Sensor_ADV_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_5_Settings.Sensor_ADV_TX_Power = Convert.ToByte(Parts[index++]);

                    Sensor_6_Settings.Sensor_MAC = Global_Functions.Get_Fixed_MAC_Addres_From_String(Parts[index++]);
                    Sensor_6_Settings.Sensor_Periodic_Report_Time_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_6_Settings.Sensor_ADV_Interval = Convert.ToUInt16(Parts[index++]);
                    Sensor_6_Settings.Sensor_ADV_TX_Power = Convert.ToByte(Parts[index++]);
                    return true;
                }

            }
            catch { }
            // Reached when fewer than 32 parts are present or when any conversion throws.
            return false;
        }
        /// <summary>
        /// With the defaults, the global part reads "1000,1,64,1,0,3,0", followed by the four
        /// fields of each sensor.
        /// </summary>
        public override string ToString()
        {
            return "" +
                Adv_Time_Interval.ToString() + "," +
                Adv_TX_Power.ToString() + "," +
                Device_ID.ToString() + "," +
                Settings_Version.ToString() + "," +
                Sensors_Periodic_Report_Time_Interval.ToString() + "," +
                Total_Retries_Before_Report_Disconnected.ToString() + "," +
                Battery_Minimal_Value_To_Send_Event.ToString() + "," +

                Sensor_1_Settings.ToString() + "," +
                Sensor_2_Settings.ToString() + "," +
                Sensor_3_Settings.ToString() + "," +
                Sensor_4_Settings.ToString() + "," +
                Sensor_5_Settings.ToString() + "," +
                Sensor_6_Settings.ToString();

        }
    }

    /// <summary>
    /// One received event shown as a row. The raw values stay as strings and are formatted by the
    /// read-only properties below.
    /// </summary>
    public class Sensor_Event_Object
    {
        public DateTime Event_DateTime { get; set; }
        public Communication_Messages_Types_Enum Event_Type { get; set; }
        public string MAC { get; set; }

        public string Temperature { get; set; }
        public string Humidity { get; set; }
        public string Battery_Voltage { get; set; }
        public string TimeStamp { get; set; }
        public string Refernce_Number { get; set; }
        public string Version { get; set; }
        public string RSSI { get; set; }
        /// <summary>
        /// Starts at 0xFF rather than 0.
        /// </summary>
        public byte Calibration_Status { get; set; }
        private static readonly Dictionary<Communication_Messages_Types_Enum, Brush> _rowBrushCache = new Dictionary<Communication_Messages_Types_Enum, Brush>();
        public Sensor_Event_Object()
        {
            // Uses local time at creation, not the time carried in TimeStamp.
            Event_DateTime = DateTime.Now;
            Event_Type = Communication_Messages_Types_Enum.INVALID_MESSAGE;
            MAC = "";
            Temperature = "";
            Humidity = "";
            Battery_Voltage = "";
            TimeStamp = "";
            Refernce_Number = "";
            Version = "";
            RSSI = "";
            Calibration_Status = 0xFF;
        }
        public string Description
        {
            get
            {
                return Global_Functions.Get_Event_Type_Description(Event_Type);
            }
        }
        public string Formatted_TimeStamp
        {
            get
            {
                try
                {
                    // An empty or non-numeric TimeStamp, such as the default "", makes Convert
                    // throw, and the raw text is shown instead.
                    return Global_Functions.Get_Date_Time_From_Seconds_Since_2010(Convert.ToUInt32(TimeStamp));
                }
                catch
                { return TimeStamp; }
            }
        }
        public string Formatted_Version
        {
            get
            {
                try
                {
                    // The version text must fit a UInt16; for example "70000" overflows and is
                    // returned unchanged.
                    return Global_Functions.Get_Device_Version_As_String(Convert.ToUInt16(Version));
                }
                catch
                { return Version; }
            }
        }
        /// <summary>
        /// Gives the row color for this event type, built once per type and then reused by every
        /// event of that type.
        /// </summary>
        public Brush Row_Brush
        {
            get
            {
                // The cache is static, so all instances share it.
                if (_rowBrushCache.TryGetValue(Event_Type, out var cached))
                    return cached;

                var brush = new SolidColorBrush(Global_Functions.Get_Event_Type_Fore_Color(Event_Type));
                // A frozen brush cannot be modified, so one instance can back many rows, and WPF
                // allows it to be used from any thread.
                brush.Freeze();
                _rowBrushCache[Event_Type] = brush;
                return brush;
            }
        }
    }
}

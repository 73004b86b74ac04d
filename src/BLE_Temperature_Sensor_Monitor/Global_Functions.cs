/*
 * Static helpers for the monitor. They trim serial port names and split received byte frames into
 * comma-separated fields. They convert MAC addresses between text and six-byte arrays, write
 * sensor events to a comma-separated row and read them back, and map event types to display colors
 * and captions. They also format timestamps and packed version numbers. Get_Sensor_Event_As_String
 * and Get_Sensor_Event_From_String are a pair: the writer's field order and its date text from
 * Get_DateTime_As_String are exactly what the reader expects. Several helpers catch exceptions and
 * return null, false or placeholder text instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media;
using BLE_Temperature_Monitor;

namespace BLE_Temperature_Sensor_Monitor
{
    /// <summary>
    /// Declares only static members and keeps no state between calls.
    /// </summary>
    public class Global_Functions
    {




        #region COM_PORT_FUNCTIONS



        /// <summary>
        /// Strips trailing non-digit characters until a digit is reached, then returns what is
        /// left; "COM12)" loses ")" and returns "COM12". If no digit is found at index 1 or later,
        /// the result is "". So a one-character name, an empty name or a digit-free name all yield
        /// "". Index 0 is never examined, and a null argument throws because there is no catch.
        /// </summary>
        public static String Get_Fixed_Port_Name(string Original_Port_Name)
        {


            for (int Char_index = Original_Port_Name.Length - 1; Char_index > 0; Char_index--)
            {
                if (Original_Port_Name[Char_index] >= '0' && Original_Port_Name[Char_index] <= '9')
                {
                    return Original_Port_Name;
                }
                // Removing at Char_index is valid because the loop counts down. After the removal
                // the string ends just before the next index the loop will test.
                Original_Port_Name = Original_Port_Name.Remove(Char_index, 1);
            }




            return "";
        }


        #endregion



        #region MESSAGE_FUNCTIONS

        public static List<String> Get_Fixed_Data_List(List<Byte> Data_List, Boolean Is_Zaltazo)
        {
            try
            {
                // Copies the list so the caller's buffer is not changed. A null list makes this
                // constructor throw, which is caught and gives a null result.
                List<Byte> Temp_List = new List<Byte>(Data_List);
                if (Temp_List.Count > 5)
                {
                    // The first five bytes are dropped and only the remainder is decoded. Frames
                    // of five bytes or fewer skip this branch and return null.
                    Temp_List.RemoveRange(0, 5);
                    // Encoding.Default is the runtime's default encoding, so bytes outside ASCII
                    // may decode differently between platforms. Digits and commas decode the same
                    // everywhere.
                    var Temp_Result = Encoding.Default.GetString(Temp_List.ToArray());
                    var Messages = Temp_Result.Trim().Split(new Char[] { ',' });
                    List<String> Result = new List<string>();
                    // With Is_Zaltazo true, the first field is skipped. Five header bytes followed
                    // by "3,17,ok" give ["3","17","ok"], or ["17","ok"] with the flag set.
                    int First_Item = Is_Zaltazo == true ? 1 : 0;
                    // An all-whitespace payload still splits into one empty field. The result is
                    // then a list holding one empty string, or an empty list when Is_Zaltazo skips
                    // it.
                    if (Messages != null && Messages.Length > 0)
                    {
                        for (int Index = First_Item; Index < Messages.Length; Index++)
                        {
                            Result.Add(Messages[Index]);
                        }
                        return Result;
                    }
                }
            }
            catch
            {

            }
            return null;
        }

        #endregion



        #region DEVICE_SETTINGS_FUNCTIONS


        /// <summary>
        /// Always returns a new six-byte array, never null. Only the first six colon-separated hex
        /// parts are used, so "AA:BB:CC:DD:EE:FF" gives {0xAA,0xBB,0xCC,0xDD,0xEE,0xFF}. Null,
        /// empty or fewer than six parts leave every byte 0. A bad hex part stops parsing at that
        /// point, keeping the bytes already filled and leaving the rest 0, with no error signalled.
        /// </summary>
        public static byte[] Get_Fixed_MAC_Addres_From_String(String Original_Data)
        {
            byte[] Result = new byte[6];
            if (Original_Data != null && Original_Data != "")
            {
                try
                {
                    var Temp = Original_Data.Trim().Split(new Char[] { ':' });
                    if (Temp != null && Temp.Length >= 6)
                    {
                        Result[0] = Convert.ToByte(Temp[0], 16);
                        Result[1] = Convert.ToByte(Temp[1], 16);
                        Result[2] = Convert.ToByte(Temp[2], 16);
                        Result[3] = Convert.ToByte(Temp[3], 16);
                        Result[4] = Convert.ToByte(Temp[4], 16);
                        Result[5] = Convert.ToByte(Temp[5], 16);

                    }
                }
                catch
                {

                }

            }

            return Result;
        }




        /// <summary>
        /// Writes into the caller's Result_Buffer, which must hold at least six bytes, and returns
        /// true only when six bytes were parsed. Two shapes are accepted. The first is parts
        /// separated by colons, spaces or commas in any mix, such as "AA BB,CC:DD EE FF". The
        /// second is exactly twelve hex digits with no separators. A false return can still leave
        /// the first bytes of the buffer overwritten when parsing fails partway.
        /// </summary>
        public static Boolean Get_Fixed_MAC_Addres_From_User_Input_String(String Original_Data, ref byte[] Result_Buffer)
        {


            if (Original_Data != null && Original_Data != "")
            {
                try
                {

                    Original_Data = Original_Data.Trim();

                    // This test runs after the trim, so only separators inside the address count.
                    // Two adjacent separators such as ", " produce an empty part, which
                    // Convert.ToByte rejects, and the method returns false.
                    if (Original_Data.Contains(" ") || Original_Data.Contains(":") || Original_Data.Contains(","))
                    {
                        var Temp = Original_Data.Trim().Split(new Char[] { ':', ' ', ',' });

                        if (Temp != null && Temp.Length >= 6)
                        {
                            Result_Buffer[0] = Convert.ToByte(Temp[0], 16);
                            Result_Buffer[1] = Convert.ToByte(Temp[1], 16);
                            Result_Buffer[2] = Convert.ToByte(Temp[2], 16);
                            Result_Buffer[3] = Convert.ToByte(Temp[3], 16);
                            Result_Buffer[4] = Convert.ToByte(Temp[4], 16);
                            Result_Buffer[5] = Convert.ToByte(Temp[5], 16);

                            return true;
                        }
                    }
                    else if (Original_Data.Length == 12)
                    {
                        // Each pass reads two adjacent characters as one hex byte, so
                        // "AABBCCDDEEFF" fills indexes 0 to 5 with AA, BB, CC, DD, EE and FF. The
                        // length is exactly 12, so Char_index + 1 never passes the end.
                        // Unseparated input of any other length returns false.
                        String Value = "";
                        int Bytes_Index = 0;
                        for (int Char_index = 0; Char_index < Original_Data.Length; Char_index += 2)
                        {
                            Value = "";
                            Value += Original_Data[Char_index].ToString();
                            Value += Original_Data[Char_index + 1].ToString();
                            Result_Buffer[Bytes_Index] = Convert.ToByte(Value, 16);
                            Bytes_Index++;

                        }
                        return true;
                    }


                }
                catch
                {

                }
            }
            return false;
        }





        public static string Get_MAC_As_String(Byte[] Mac)
        {
            if (Mac != null && Mac.Length >= 6)
            {
                // Writes the first six bytes as upper-case two-digit hex joined by colons, which
                // is the shape Get_Fixed_MAC_Addres_From_String parses; a first byte of 0x0A gives
                // "0A". Null or shorter arrays return the placeholder text below instead of
                // throwing.
                return string.Format("{0}:{1}:{2}:{3}:{4}:{5}", Mac[0].ToString("X2"), Mac[1].ToString("X2"), Mac[2].ToString("X2"), Mac[3].ToString("X2"), Mac[4].ToString("X2"), Mac[5].ToString("X2"));
            }
            return "00:00:00:00:00:00";
        }




        #endregion


        #region DEVICE_SENSORS_FUNCTIONS










        public static string Get_Sensor_Event_As_String(byte Sensor_ID, Sensor_Event_Object Event)
        {
            if (Event != null)
            {
                // Writes eleven fields in the order Get_Sensor_Event_From_String reads them. The
                // order is: sensor ID, date text, event type as a decimal byte, MAC, temperature,
                // humidity, battery voltage, timestamp, reference number, version, RSSI. Values
                // are not escaped, so a comma inside any of them would shift every later field
                // when read back. Null properties are written as empty fields.
                return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}",
                Sensor_ID.ToString(),
                    Get_DateTime_As_String(Event.Event_DateTime),
                    Convert.ToByte(Event.Event_Type).ToString(),
                    Event.MAC,
                    Event.Temperature,
                    Event.Humidity,
                    Event.Battery_Voltage,
                    Event.TimeStamp,
                    Event.Refernce_Number,
                    Event.Version,
                    Event.RSSI
                     );
            }
            return null;
        }





        /// <summary>
        /// Reads back a row written by Get_Sensor_Event_As_String. The row needs at least eleven
        /// fields, even for event types that use only the first four, and a sensor ID from 1 to 6;
        /// otherwise the method returns false. Event is created when null and reused otherwise.
        /// </summary>
        public static Boolean Get_Sensor_Event_From_String(String Row_Data, ref byte Sensor_ID, ref Sensor_Event_Object Event)
        {
            try
            {
                if (Row_Data != null && Row_Data != "")
                {
                    if (Event == null)
                    {
                        Event = new Sensor_Event_Object();
                    }

                    var Event_Arr = Row_Data.Trim().Split(new Char[] { ',' });
                    int Arr_Index = 0;
                    if (Event_Arr != null && Event_Arr.Length >= 11)
                    {
                        Sensor_ID = Convert.ToByte(Event_Arr[Arr_Index++]);
                        // Sensor_ID is written through the ref before this check, so a rejected
                        // row still changes the caller's variable.
                        if (Sensor_ID == 1 || Sensor_ID == 2 || Sensor_ID == 3 || Sensor_ID == 4 || Sensor_ID == 5 || Sensor_ID == 6)
                        {
                            // The exact pattern matches Get_DateTime_As_String, including the
                            // colon before the milliseconds, and InvariantCulture keeps '/' and
                            // ':' literal. Any other date text throws, so the method returns false
                            // with Event partly updated.
                            Event.Event_DateTime = DateTime.ParseExact(Event_Arr[Arr_Index++], "dd/MM/yyyy HH:mm:ss:fff", System.Globalization.CultureInfo.InvariantCulture);
                            Event.Event_Type = (Communication_Messages_Types_Enum)Convert.ToByte(Event_Arr[Arr_Index++]);
                            Event.MAC = Event_Arr[Arr_Index++];


                            // For every other event type the seven value fields are not read, so a
                            // reused Event keeps whatever values it held from an earlier row.
                            if (Event.Event_Type == Communication_Messages_Types_Enum.SENSOR_VALUES_PERIODIC_REPORT_MESSAGE || Event.Event_Type == Communication_Messages_Types_Enum.SENSOR_LOGGER_DATA_MESSAGE)
                            {
                                Event.Temperature = Event_Arr[Arr_Index++];
                                Event.Humidity = Event_Arr[Arr_Index++];
                                Event.Battery_Voltage = Event_Arr[Arr_Index++];
                                Event.TimeStamp = Event_Arr[Arr_Index++];
                                Event.Refernce_Number = Event_Arr[Arr_Index++];
                                Event.Version = Event_Arr[Arr_Index++];
                                Event.RSSI = Event_Arr[Arr_Index++];
                            }


                            return true;
                        }
                    }
                }

            }
            catch
            {

            }
            return false;
        }

        #endregion




        #region EVENTS_FUNCTIONS

        /// <summary>
        /// Maps twelve event types to display colors; any other type falls through to White.
        /// Get_Event_Type_Description lists the same twelve types, so a new type needs adding to
        /// both.
        /// </summary>
        public static System.Windows.Media.Color Get_Event_Type_Fore_Color(Communication_Messages_Types_Enum Event_Type)
        {
            try
            {
                switch (Event_Type)
                {
                    case Communication_Messages_Types_Enum.SENSOR_CONNECTED_EVENT_MESSAGE:
                        return System.Windows.Media.Colors.LimeGreen;
                    case Communication_Messages_Types_Enum.SENSOR_DISCONNECTED_EVENT_MESSAGE:
                        return System.Windows.Media.Colors.Red;
                    case Communication_Messages_Types_Enum.SENSOR_VALUES_PERIODIC_REPORT_MESSAGE:
                        return System.Windows.Media.Colors.Cornsilk;
                    case Communication_Messages_Types_Enum.SENSOR_LOGGER_DATA_MESSAGE:
                        return System.Windows.Media.Colors.Fuchsia;
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_UPDATE_SETTINGS_IN_SENSOR_MESSAGE:
                        return System.Windows.Media.Colors.Gold;
                    case Communication_Messages_Types_Enum.ERROR_UPDATE_SETTINGS_IN_SENSOR_MESSAGE:
                        return System.Windows.Media.Colors.HotPink;
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_UPDATE_CALIBRATION_SAMPLE_IN_SENSOR_MESSAGE:
                        return System.Windows.Media.Colors.Lavender;
                    case Communication_Messages_Types_Enum.ERROR_UPDATE_CALIBRATION_SAMPLE_IN_SENSOR_MESSAGE:
                        return System.Windows.Media.Colors.LemonChiffon;
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_START_BLINKING_IN_SENSOR_LED_MESSAGE:
                        return System.Windows.Media.Colors.YellowGreen;
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_DELETE_SENSOR_LOGGER_MESSAGE:
                        return System.Windows.Media.Colors.LightSkyBlue;
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_TURN_OFF_SENSOR_MESSAGE:
                        return System.Windows.Media.Colors.LightSteelBlue;
                    case Communication_Messages_Types_Enum.SENSOR_LOW_BATTERY_EVENT_MESSAGE:
                        return System.Windows.Media.Colors.Chartreuse;
                }
            }
            catch
            {

            }
            return System.Windows.Media.Colors.White;
        }




        /// <summary>
        /// Same twelve cases as the color mapping; any type not listed gets "Unknown Event Type".
        /// </summary>
        public static String Get_Event_Type_Description(Communication_Messages_Types_Enum Event_Type)
        {
            try
            {
                switch (Event_Type)
                {
                    case Communication_Messages_Types_Enum.SENSOR_CONNECTED_EVENT_MESSAGE:
                        return "Sensor Connected Event";
                    case Communication_Messages_Types_Enum.SENSOR_DISCONNECTED_EVENT_MESSAGE:
                        return "Sensor Disconnected Event";
                    case Communication_Messages_Types_Enum.SENSOR_VALUES_PERIODIC_REPORT_MESSAGE:
                        return "Sensor Periodic Report";
                    case Communication_Messages_Types_Enum.SENSOR_LOGGER_DATA_MESSAGE:
                        return "Sensor Logger Data Event Report";
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_UPDATE_SETTINGS_IN_SENSOR_MESSAGE:
                        return "Succsessfully Update Settings To Sensor";
                    case Communication_Messages_Types_Enum.ERROR_UPDATE_SETTINGS_IN_SENSOR_MESSAGE:
                        return "Error On Update Settings To Sensor";
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_UPDATE_CALIBRATION_SAMPLE_IN_SENSOR_MESSAGE:
                        return "Succsessfully Update Calibration Sample In Sensor";
                    case Communication_Messages_Types_Enum.ERROR_UPDATE_CALIBRATION_SAMPLE_IN_SENSOR_MESSAGE:
                        return "Error On Update Calibration Sample In Sensor";
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_START_BLINKING_IN_SENSOR_LED_MESSAGE:
                        return "Succsessfully Start Blinking In Sensor's LED";
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_DELETE_SENSOR_LOGGER_MESSAGE:
                        return "Succsessfully Delete Sensor's Logger";
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_TURN_OFF_SENSOR_MESSAGE:
                        return "Succsessfully Turn Off The Sensor";
                    case Communication_Messages_Types_Enum.SENSOR_LOW_BATTERY_EVENT_MESSAGE:
                        return "Sensor Low Battery Voltage Event";
                }
            }
            catch
            {

            }
            return "Unknown Event Type";
        }

        #endregion






        /// <summary>
        /// Counts whole seconds elapsed since the UTC epoch built below. The cast drops the
        /// fraction of TotalSeconds, so 90.7 seconds after the epoch gives 90.
        /// </summary>
        public static UInt32 Get_PC_Current_TimeStamp_In_Seconds()
        {
            DateTime start = new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (UInt32)(DateTime.UtcNow - start).TotalSeconds;
        }




        /// <summary>
        /// Reverses the count above: 3661 gives the epoch day at 01:01:01. The result is UTC, not
        /// local time, and carries no milliseconds.
        /// </summary>
        public static string Get_Date_Time_From_Seconds_Since_2010(uint Total_Seconds)
        {
            DateTime start = new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime dateTime = start.AddSeconds(Total_Seconds);
            // In a custom format '/' and ':' are replaced by the current culture's date and time
            // separators. The text can therefore differ from the fixed separators that
            // Get_DateTime_As_String writes.
            return dateTime.ToString("dd/MM/yyyy HH:mm:ss");
        }





        /// <summary>
        /// Unpacks four 4-bit fields from high to low: Master_Version, Slave_Version,
        /// Hardware_Version_Major, Hardware_Version_Minor. Both minor fields are padded to two
        /// digits. 0x1234 gives "SV:(1.02),HV:(3.04)", and 0xFFFF, the largest value, gives
        /// "SV:(15.15),HV:(15.15)".
        /// </summary>
        public static string Get_Device_Version_As_String(UInt16 Value)
        {
            try
            {
                byte Master_Version = (byte)((Value >> 12) & 0x0F);
                byte Slave_Version = (byte)((Value >> 8) & 0x0F);
                byte Hardware_Version_Major = (byte)((Value >> 4) & 0x0F);
                byte Hardware_Version_Minor = (byte)(Value & 0x0F);

                return string.Format("SV:({0}.{1}),HV:({2}.{3})",
                Master_Version.ToString(),
                Slave_Version.ToString("00"),
                Hardware_Version_Major.ToString(),
                Hardware_Version_Minor.ToString("00")
                );
            }
            catch
            {

            }
            return "NULL";
        }



        public static string Get_DateTime_As_String(DateTime Value)
        {
            try
            {
                // Uses literal separators, so the result does not depend on culture and parses
                // back through the ParseExact pattern in Get_Sensor_Event_From_String. Day 3,
                // month 4 at 09:05:07.042 gives "03/04/", the four-digit year, then "
                // 09:05:07:042".
                return string.Format("{0}/{1}/{2} {3}:{4}:{5}:{6}",
                Value.Day.ToString("00"),
                Value.Month.ToString("00"),
                Value.Year.ToString("0000"),
                Value.Hour.ToString("00"),
                Value.Minute.ToString("00"),
                Value.Second.ToString("00"),
                Value.Millisecond.ToString("000")
                );
            }
            catch
            {

            }
            return "NULL";
        }


        public static String Get_Current_Timestamp_As_String()
        {
            DateTime Time_Now = DateTime.Now;
            // Same layout as Get_DateTime_As_String, applied to the local clock rather than UTC.
            return string.Format("{0}/{1}/{2} {3}:{4}:{5}:{6}",
            Time_Now.Day.ToString("00"),
            Time_Now.Month.ToString("00"),
            Time_Now.Year.ToString("0000"),
            Time_Now.Hour.ToString("00"),
            Time_Now.Minute.ToString("00"),
            Time_Now.Second.ToString("00"),
            Time_Now.Millisecond.ToString("000")
            );
        }


    }
}

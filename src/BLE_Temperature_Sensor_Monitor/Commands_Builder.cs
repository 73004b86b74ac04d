/*
 * Builds the text commands sent to a temperature-sensor device and wraps each one in a
 * Command_Object. Each command has two methods. The message method joins the decimal device ID,
 * the message type's byte value and any payload with commas. The command method calls the message
 * method and passes that text, with the same message type, into the Command_Object constructor.
 * Command methods that take an object or MAC check it before building, and every method turns an
 * exception into a null return, so callers get either a built object or null.
 */
using System;
using BLE_Temperature_Monitor;

namespace BLE_Temperature_Sensor_Monitor
{
    /// <summary>
    /// Static factory with no state of its own. Every command method passes 3, 100 and 0 in the
    /// same positions and false, null in the last two. They differ only in the text, the message
    /// type and the sixth argument. That argument is false for the logger ACK, device reset and DFU
    /// commands and true for every other command.
    /// </summary>
    public static class Commands_Builder
    {



        #region READ_FUNCTIONS


        /// <summary>
        /// Returns null instead of throwing. A null means either the text could not be built or the
        /// Command_Object constructor threw, so callers must test the result before using it.
        /// </summary>
        public static Command_Object Get_Read_Version_Command(byte Device_ID)
        {
            try
            {
                // Reuses the public message method, so the text placed in the command is identical
                // to what a caller gets from Get_Read_Version_Message directly.
                var Command_As_String = Get_Read_Version_Message(Device_ID);

                // The message methods return either null or a string holding at least one comma,
                // so this test in effect screens out the null left by a caught exception.
                if (Command_As_String != null && Command_As_String != "")
                {
                    return new Command_Object(Command_As_String, 3, 100,
                        Communication_Messages_Types_Enum.READ_DEVICE_VERSION_MESSAGE, 0, true, false, null);
                }

            }
            catch
            {

            }
            return null;
        }
        public static String Get_Read_Version_Message(byte Device_ID)
        {
            try
            {
                // Produces "<device id>,<type byte>" with both numbers in decimal. For Device_ID 7
                // the result is "7," followed by READ_DEVICE_VERSION_MESSAGE cast to byte and
                // written in decimal.
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.READ_DEVICE_VERSION_MESSAGE).ToString();
            }
            catch
            {

            }
            return null;
        }




        /// <summary>
        /// Same two-field shape as the version request, differing only in the message type; no
        /// payload follows the type.
        /// </summary>
        public static Command_Object Get_Read_Device_Settings_Command(byte Device_ID)
        {
            try
            {
                var Command_As_String = Get_Read_Device_Settings_Message(Device_ID);

                if (Command_As_String != null && Command_As_String != "")
                {
                    return new Command_Object(Command_As_String, 3, 100,
                        Communication_Messages_Types_Enum.READ_DEVICE_SETTINGS_MESSAGE, 0, true, false, null);
                }

            }
            catch
            {

            }
            return null;
        }
        public static String Get_Read_Device_Settings_Message(byte Device_ID)
        {
            try
            {
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.READ_DEVICE_SETTINGS_MESSAGE).ToString();
            }
            catch
            {

            }
            return null;
        }




        /// <summary>
        /// Parameterless request built like the version request; its type is
        /// READ_CONNECTED_DEVICES_STATUS_MESSAGE.
        /// </summary>
        public static Command_Object Get_Read_Connected_Device_Status_Command(byte Device_ID)
        {
            try
            {
                var Command_As_String = Get_Read_Connected_Device_Status_Message(Device_ID);

                if (Command_As_String != null && Command_As_String != "")
                {
                    return new Command_Object(Command_As_String, 3, 100,
                        Communication_Messages_Types_Enum.READ_CONNECTED_DEVICES_STATUS_MESSAGE, 0, true, false, null);
                }

            }
            catch
            {

            }
            return null;
        }
        public static String Get_Read_Connected_Device_Status_Message(byte Device_ID)
        {
            try
            {
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.READ_CONNECTED_DEVICES_STATUS_MESSAGE).ToString();
            }
            catch
            {

            }
            return null;
        }


        #endregion






        #region SAVE_FUNCTIONS


        public static Command_Object Get_Save_Device_Settings_Command(byte Device_ID, Global_Settings_Object Value)
        {
            try
            {
                // A null Value is rejected here. Without this check the message method would hit
                // Value.ToString(), throw, catch and return null, so both paths end in a null
                // command.
                if (Value != null)
                {
                    var Command_As_String = Get_Save_Device_Settings_Message(Device_ID, Value);

                    if (Command_As_String != null && Command_As_String != "")
                    {
                        return new Command_Object(Command_As_String, 3, 100,
                            Communication_Messages_Types_Enum.SAVE_DEVICE_SETTINGS_MESSAGE, 0, true, false, null);
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        public static String Get_Save_Device_Settings_Message(byte Device_ID, Global_Settings_Object Value)
        {
            try
            {
                // The payload is whatever Global_Settings_Object.ToString() returns, appended
                // after the second comma; any commas inside it become further fields of the
                // message. Called directly with a null Value, the ToString call throws and the
                // method returns null.
                return Device_ID.ToString() + "," + 
                    ((byte)Communication_Messages_Types_Enum.SAVE_DEVICE_SETTINGS_MESSAGE).ToString() +","+ Value.ToString();
            }
            catch
            {

            }
            return null;
        }



        /// <summary>
        /// Same guard-then-build steps as the device settings save, applied to a
        /// Sensor_Settings_Obj.
        /// </summary>
        public static Command_Object Get_Save_Specific_Sensor_Settings_Command(byte Device_ID, Sensor_Settings_Obj Value)
        {
            try
            {
                if (Value != null)
                {
                    var Command_As_String = Get_Save_Specific_Sensor_Settings_Message(Device_ID, Value);

                    if (Command_As_String != null && Command_As_String != "")
                    {
                        return new Command_Object(Command_As_String, 3, 100, Communication_Messages_Types_Enum.SAVE_SPECIFIC_SENSOR_SETTINGS_MESSAGE, 0, true, false, null);
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        public static String Get_Save_Specific_Sensor_Settings_Message(byte Device_ID, Sensor_Settings_Obj Value)
        {
            try
            {
                // Layout is "<device id>,<type byte>,<Value.ToString()>"; no separate sensor or
                // MAC field is added by this method.
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.SAVE_SPECIFIC_SENSOR_SETTINGS_MESSAGE).ToString()
                    + "," + Value.ToString();
            }
            catch
            {

            }
            return null;
        }








        #endregion






        #region CHANGE_VALUES_FUNCTIONS






        /// <summary>
        /// Two-field message of type SET_SETTINGS_TO_DEFAULT_VALUES_MESSAGE. The builder asks for
        /// no confirmation and checks nothing beyond the text being built.
        /// </summary>
        public static Command_Object Get_Set_Settings_To_Default_Values_Command(byte Device_ID)
        {
            try
            {
                var Command_As_String = Get_Set_Settings_To_Default_Values_Message(Device_ID);

                if (Command_As_String != null && Command_As_String != "")
                {
                    return new Command_Object(Command_As_String, 3, 100,
                        Communication_Messages_Types_Enum.SET_SETTINGS_TO_DEFAULT_VALUES_MESSAGE, 0, true, false, null);
                }

            }
            catch
            {

            }
            return null;
        }
        public static String Get_Set_Settings_To_Default_Values_Message(byte Device_ID)
        {
            try
            {
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.SET_SETTINGS_TO_DEFAULT_VALUES_MESSAGE).ToString();
            }
            catch
            {

            }
            return null;
        }




        /// <summary>
        /// Two-field message of type START_BLUETOOTH_SCAN_MESSAGE with no payload.
        /// </summary>
        public static Command_Object Get_Start_Bluetooth_Scan_Command(byte Device_ID)
        {
            try
            {
                var Command_As_String = Get_Start_Bluetooth_Scan_Message(Device_ID);

                if (Command_As_String != null && Command_As_String != "")
                {
                    return new Command_Object(Command_As_String, 3, 100,
                        Communication_Messages_Types_Enum.START_BLUETOOTH_SCAN_MESSAGE, 0, true, false, null);
                }

            }
            catch
            {

            }
            return null;
        }
        public static String Get_Start_Bluetooth_Scan_Message(byte Device_ID)
        {
            try
            {
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.START_BLUETOOTH_SCAN_MESSAGE).ToString();
            }
            catch
            {

            }
            return null;
        }






        public static Command_Object Get_Start_Auto_Study_Sensors_Command(byte Device_ID, Auto_Study_Sensors_Obj Value)
        {
            try
            {
                // Null Value is refused before the message method can throw on Value.ToString().
                if (Value != null)
                {
                    var Command_As_String = Get_Start_Auto_Study_Sensors_Message(Device_ID, Value);

                    if (Command_As_String != null && Command_As_String != "")
                    {
                        return new Command_Object(Command_As_String, 3, 100,
                            Communication_Messages_Types_Enum.START_AUTOMATIC_SENSORS_STUDY_MESSAGE, 0, true, false, null);
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        public static String Get_Start_Auto_Study_Sensors_Message(byte Device_ID, Auto_Study_Sensors_Obj Value)
        {
            try
            {
                // Layout is "<device id>,<type byte>,<Value.ToString()>", with the payload text
                // taken unchanged from the Auto_Study_Sensors_Obj.
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.START_AUTOMATIC_SENSORS_STUDY_MESSAGE).ToString()
                    + "," + Value.ToString();
            }
            catch
            {

            }
            return null;
        }





        public static Command_Object Get_Logger_ACK_Command(byte Device_ID, string MAC, UInt16 Refernce_Number, UInt32 TimeStamp)
        {
            try
            {

                // Unlike the MAC-based commands further down, MAC is not checked here.
                // Concatenating a null string yields "", so a null MAC still builds a message with
                // an empty third field and a command is returned.
                var Command_As_String = Get_Logger_ACK_Message(Device_ID, MAC, Refernce_Number, TimeStamp);

                if (Command_As_String != null && Command_As_String != "")
                {
                    return new Command_Object(Command_As_String, 3, 100,
                        Communication_Messages_Types_Enum.SEND_LOGGER_ACK_MESSAGE, 0, false, false, null);
                }
            }
            catch
            {

            }
            return null;
        }
        public static String Get_Logger_ACK_Message(byte Device_ID, string MAC, UInt16 Refernce_Number, UInt32 TimeStamp)
        {
            try
            {
                // Five fields: "<device id>,<type byte>,<MAC>,<reference number>,<timestamp>",
                // with the numbers in decimal. Device_ID 2, MAC "AA:BB:CC:DD:EE:FF",
                // Refernce_Number 15 and TimeStamp 4000 give "2,<type>,AA:BB:CC:DD:EE:FF,15,4000".
                return Device_ID.ToString() + "," +
                    ((byte)Communication_Messages_Types_Enum.SEND_LOGGER_ACK_MESSAGE).ToString() + "," +
                    MAC + "," + Refernce_Number.ToString() + "," + TimeStamp.ToString();
            }
            catch
            {

            }
            return null;
        }






        public static Command_Object Get_Calibrate_Sensor_Command(byte Device_ID, Sensor_Calibration_Sample_Obj Value)
        {
            try
            {
                // Null Value is refused up front; the message method would otherwise throw on
                // Value.ToString() and return null.
                if (Value != null)
                {
                    var Command_As_String = Get_Calibrate_Sensor_Message(Device_ID, Value);

                    if (Command_As_String != null && Command_As_String != "")
                    {
                        return new Command_Object(Command_As_String, 3, 100, Communication_Messages_Types_Enum.CALIBRATE_SENSOR_MESSAGE, 0, true, false, null);
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        public static String Get_Calibrate_Sensor_Message(byte Device_ID, Sensor_Calibration_Sample_Obj Value)
        {
            try
            {
                // Layout is "<device id>,<type byte>,<Value.ToString()>", so the calibration
                // sample is encoded by Sensor_Calibration_Sample_Obj's own ToString.
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.CALIBRATE_SENSOR_MESSAGE).ToString()
                    + "," + Value.ToString();
            }
            catch
            {

            }
            return null;
        }





        public static Command_Object Get_Turn_Off_The_Sensor_Command(byte Device_ID, String MAC)
        {
            try
            {
                // A null or empty MAC is refused here. The message method alone would accept it
                // and emit an empty trailing field.
                if (MAC != null && MAC != "")
                {
                    var Command_As_String = Get_Turn_Off_The_Sensor_Message(Device_ID, MAC);

                    if (Command_As_String != null && Command_As_String != "")
                    {
                        return new Command_Object(Command_As_String, 3, 100,
                            Communication_Messages_Types_Enum.TURN_OFF_SENSOR_MESSAGE, 0, true, false, null);
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        public static String Get_Turn_Off_The_Sensor_Message(byte Device_ID, String MAC)
        {
            try
            {
                // The MAC text is passed through as given. Nothing here reformats or validates it,
                // so its separators and letter case reach the device unchanged.
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.TURN_OFF_SENSOR_MESSAGE).ToString()
                    + "," + MAC;
            }
            catch
            {

            }
            return null;
        }








        public static Command_Object Get_Read_Sensor_Calibration_Values_Command(byte Device_ID, String MAC)
        {
            try
            {
                // Same MAC guard as the turn-off command; only the message type differs.
                if (MAC != null && MAC != "")
                {
                    var Command_As_String = Get_Read_Sensor_Calibration_Values_Message(Device_ID, MAC);

                    if (Command_As_String != null && Command_As_String != "")
                    {
                        return new Command_Object(Command_As_String, 3, 100,
                            Communication_Messages_Types_Enum.READ_SENSOR_CALIBRATION_VALUES_MESSAGE, 0, true, false, null);
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        public static String Get_Read_Sensor_Calibration_Values_Message(byte Device_ID, String MAC)
        {
            try
            {
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.READ_SENSOR_CALIBRATION_VALUES_MESSAGE).ToString()
                    + "," + MAC;
            }
            catch
            {

            }
            return null;
        }




        public static Command_Object Get_Blink_Sensor_LED_Command(byte Device_ID, String MAC)
        {
            try
            {
                // Same MAC guard; the message is "<device id>,<type byte>,<MAC>".
                if (MAC != null && MAC != "")
                {
                    var Command_As_String = Get_Blink_Sensor_LED_Message(Device_ID, MAC);

                    if (Command_As_String != null && Command_As_String != "")
                    {
                        return new Command_Object(Command_As_String, 3, 100,
                            Communication_Messages_Types_Enum.BLINK_SENSOR_LED_MESSAGE, 0, true, false, null);
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        public static String Get_Blink_Sensor_LED_Message(byte Device_ID, String MAC)
        {
            try
            {
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.BLINK_SENSOR_LED_MESSAGE).ToString()
                    + "," + MAC;
            }
            catch
            {

            }
            return null;
        }




        public static Command_Object Get_Delete_Sensor_Logger_Command(byte Device_ID, String MAC)
        {
            try
            {
                // Same MAC guard; the message is "<device id>,<type byte>,<MAC>".
                if (MAC != null && MAC != "")
                {
                    var Command_As_String = Get_Delete_Sensor_Logger_Message(Device_ID, MAC);

                    if (Command_As_String != null && Command_As_String != "")
                    {
                        return new Command_Object(Command_As_String, 3, 100,
                            Communication_Messages_Types_Enum.DELETE_SENSOR_LOGGER_MESSAGE, 0, true, false, null);
                    }
                }
            }
            catch
            {

            }
            return null;
        }
        public static String Get_Delete_Sensor_Logger_Message(byte Device_ID, String MAC)
        {
            try
            {
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.DELETE_SENSOR_LOGGER_MESSAGE).ToString()
                    + "," + MAC;
            }
            catch
            {

            }
            return null;
        }






        public static Command_Object Get_Prefrom_Reset_To_Device_Command(byte Device_ID)
        {
            try
            {
                // Two-field message of type PREFROM_RESET_TO_DEVICE_MESSAGE. Nothing in the
                // builder checks device state before the reset command is created.
                var Command_As_String = Get_Prefrom_Reset_To_Device_Message(Device_ID);

                if (Command_As_String != null && Command_As_String != "")
                {
                    return new Command_Object(Command_As_String, 3, 100,
                        Communication_Messages_Types_Enum.PREFROM_RESET_TO_DEVICE_MESSAGE, 0, false, false, null);
                }

            }
            catch
            {

            }
            return null;
        }
        public static String Get_Prefrom_Reset_To_Device_Message(byte Device_ID)
        {
            try
            {
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.PREFROM_RESET_TO_DEVICE_MESSAGE).ToString();
            }
            catch
            {

            }
            return null;
        }



        public static Command_Object Get_Start_DFU_Command(byte Device_ID)
        {
            try
            {
                // Two-field message whose type is START_DFU_COMMAND; no payload is added.
                var Command_As_String = Get_Start_DFU_Message(Device_ID);

                if (Command_As_String != null && Command_As_String != "")
                {
                    return new Command_Object(Command_As_String, 3, 100,
                        Communication_Messages_Types_Enum.START_DFU_COMMAND, 0, false, false, null);
                }

            }
            catch
            {

            }
            return null;
        }
        public static String Get_Start_DFU_Message(byte Device_ID)
        {
            try
            {
                return Device_ID.ToString() + "," + ((byte)Communication_Messages_Types_Enum.START_DFU_COMMAND).ToString();
            }
            catch
            {

            }
            return null;
        }



        #endregion






    }
}

/*
 * Checks each gateway command builder with device ID 65. It tests the text each builder produces,
 * which starts with the device ID and the command code, and the command's message type. It also
 * checks whether the command waits for a reply and that it is a text command, not a binary one.
 * Builders given null settings must return null.
 */
using BLE_Temperature_Monitor;
using BLE_Temperature_Sensor_Monitor;
using Xunit;

public class Gateway_Commands_Tests
{
    [Fact]
    public void Gateway_Commands_Text_Type_And_Wait_Flag()
    {
        // Total_Time and Total_Sensors follow the code in that order, giving 65,17,90,3.
        var Study = new Auto_Study_Sensors_Obj { Total_Time = 90, Total_Sensors = 3 };
        var Cases = new (Command_Object Cmd, string Text, Communication_Messages_Types_Enum Type, bool Waits)[]
        {
            (Commands_Builder.Get_Read_Version_Command(65), "65,10", Communication_Messages_Types_Enum.READ_DEVICE_VERSION_MESSAGE, true),
            (Commands_Builder.Get_Read_Device_Settings_Command(65), "65,11", Communication_Messages_Types_Enum.READ_DEVICE_SETTINGS_MESSAGE, true),
            (Commands_Builder.Get_Read_Connected_Device_Status_Command(65), "65,12", Communication_Messages_Types_Enum.READ_CONNECTED_DEVICES_STATUS_MESSAGE, true),
            (Commands_Builder.Get_Save_Device_Settings_Command(65, new Global_Settings_Object()), "65,13," + new Global_Settings_Object(), Communication_Messages_Types_Enum.SAVE_DEVICE_SETTINGS_MESSAGE, true),
            (Commands_Builder.Get_Set_Settings_To_Default_Values_Command(65), "65,15", Communication_Messages_Types_Enum.SET_SETTINGS_TO_DEFAULT_VALUES_MESSAGE, true),
            (Commands_Builder.Get_Start_Bluetooth_Scan_Command(65), "65,16", Communication_Messages_Types_Enum.START_BLUETOOTH_SCAN_MESSAGE, true),
            (Commands_Builder.Get_Start_Auto_Study_Sensors_Command(65, Study), "65,17,90,3", Communication_Messages_Types_Enum.START_AUTOMATIC_SENSORS_STUDY_MESSAGE, true),
            (Commands_Builder.Get_Prefrom_Reset_To_Device_Command(65), "65,18", Communication_Messages_Types_Enum.PREFROM_RESET_TO_DEVICE_MESSAGE, false),
        };
        foreach (var C in Cases)
        {
            Assert.Equal(C.Text, C.Cmd.Command_Data);
            Assert.Equal(C.Type, C.Cmd.Command_Type);
            Assert.Equal(C.Waits, C.Cmd.Is_Need_To_Wait_For_Command_Response);
            Assert.False(C.Cmd.Is_Binary_Command);
        }
        // A null command like these is dropped by Send_Command in MainWindow.
        Assert.Null(Commands_Builder.Get_Save_Device_Settings_Command(65, null));
        Assert.Null(Commands_Builder.Get_Start_Auto_Study_Sensors_Command(65, null));
    }
}

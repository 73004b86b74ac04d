/*
 * Checks the sensor view model and the text helpers the program uses with its gateway. It covers
 * the reference-number error counter, calibration samples and the comma-separated commands built
 * by Commands_Builder. It also covers the event log line that Global_Functions writes and reads
 * back, and the parser for MAC addresses a user types or pastes.
 */
using System;
using BLE_Temperature_Monitor;
using BLE_Temperature_Sensor_Monitor;
using Xunit;

public class Sensors_Tests
{
    const string MAC = "A1:B2:C3:D4:E5:F6";

    /// <summary>
    /// Feeds references one at a time and checks the running count after each one, so every rule is
    /// seen on its own. The count rises only on a gap or a step back, and 2999 followed by 0 is
    /// taken as a step of one.
    /// </summary>
    [Fact]
    public void Errors_Counter_Rules()
    {
        var Sensor = new Sensor_Data_View_Model(1);
        (string Reference, int Errors)[] Steps =
        {
            ("10", 0),      // the first reference counts nothing
            ("11", 0),      // a step of one
            ("14", 1),      // a gap
            ("12", 2),      // a step back
            ("2999", 3),    // a gap
            ("0", 3),       // 2999 then 0 wraps
            ("abc", 3),     // not a number
            ("1", 3),
        };
        foreach (var Step in Steps)
        {
            Sensor.Try_To_Update_Errors_Counter(Step.Reference);
            Assert.Equal(Step.Errors, Sensor.Errors_Count);
        }

        // After Reset_Live_Data the count is zero and the last reference is forgotten too. Going
        // from 1 to 500 would be a gap, yet 500 counts nothing because it is treated as the first
        // reference after the reset.
        Sensor.Reset_Live_Data();
        Assert.Equal(0, Sensor.Errors_Count);
        Sensor.Try_To_Update_Errors_Counter("500");
        Assert.Equal(0, Sensor.Errors_Count);
    }

    [Fact]
    public void Calibration_Sample_For_Each_Level_And_Its_Command()
    {
        // The levels are decimals with one place, and the samples carry them as shorts times ten:
        // -39.3 becomes -393, 84.7 becomes 847 and 0.1 becomes 1.
        var Sensor = new Sensor_Data_View_Model(2)
        {
            Temperature_Calibration_Level_Lowest = -39.3M, Temperature_Calibration_Level_Higest = 84.7M,
            Humidity_Calibration_Level_Lowest = 0.1M, Humidity_Calibration_Level_Higest = 98.3M
        };
        Sensor.Set_MAC(MAC);
        (Calibration_Sample_Type_Enum Level, byte Id, short Value)[] Levels =
        {
            (Calibration_Sample_Type_Enum.Reset_Calibration, 0, 0),
            (Calibration_Sample_Type_Enum.Temperature_Lowest_Value, 1, -393),
            (Calibration_Sample_Type_Enum.Temperature_Higest_Value, 2, 847),
            (Calibration_Sample_Type_Enum.Humidity_Lowest_Value, 3, 1),
            (Calibration_Sample_Type_Enum.Humidity_Higest_Value, 4, 983),
        };
        foreach (var L in Levels)
        {
            var Sample = Sensor.Get_Calibration_Object(L.Level);
            Assert.Equal(L.Id, Sample.Sample_ID);
            Assert.Equal(L.Value, Sample.Sample_Value_Mul_10);
            Assert.Equal(Sensor.MAC, Sample.MAC);
            // Each sample holds its own copy of the MAC: the bytes are equal but the array is a
            // different object from the sensor's.
            Assert.NotSame(Sensor.MAC, Sample.MAC);
        }

        // The command text is the first argument in decimal, code 20, the MAC as colon-separated
        // hex, the sample ID and the value times ten. A reset sample sends ID 0 and value 0.
        var Cmd = Commands_Builder.Get_Calibrate_Sensor_Command(64, Sensor.Get_Calibration_Object(Calibration_Sample_Type_Enum.Temperature_Lowest_Value));
        Assert.Equal("64,20," + MAC + ",1,-393", Cmd.Command_Data);
        Assert.Equal(Communication_Messages_Types_Enum.CALIBRATE_SENSOR_MESSAGE, Cmd.Command_Type);
        Assert.True(Cmd.Is_Need_To_Wait_For_Command_Response);
        Assert.Equal("64,20," + MAC + ",0,0", Commands_Builder.Get_Calibrate_Sensor_Command(64, Sensor.Get_Calibration_Object(Calibration_Sample_Type_Enum.Reset_Calibration)).Command_Data);
    }

    [Fact]
    public void Sensor_Commands_Text_Type_And_Wait_Flag()
    {
        var Sensor = new Sensor_Data_View_Model(3) { Sensor_Periodic_Report_Time_Interval = 60, Sensor_ADV_Interval = 250, Sensor_ADV_TX_Power_Index = 4 };
        Sensor.Set_MAC(MAC);
        // Each case pairs a builder with the code it writes after 64, from 21 to 24. All four
        // builders take only the MAC text.
        var Cases = new (Func<string, Command_Object> Build, string Text, Communication_Messages_Types_Enum Type)[]
        {
            (M => Commands_Builder.Get_Turn_Off_The_Sensor_Command(64, M), "64,21,", Communication_Messages_Types_Enum.TURN_OFF_SENSOR_MESSAGE),
            (M => Commands_Builder.Get_Read_Sensor_Calibration_Values_Command(64, M), "64,22,", Communication_Messages_Types_Enum.READ_SENSOR_CALIBRATION_VALUES_MESSAGE),
            (M => Commands_Builder.Get_Blink_Sensor_LED_Command(64, M), "64,23,", Communication_Messages_Types_Enum.BLINK_SENSOR_LED_MESSAGE),
            (M => Commands_Builder.Get_Delete_Sensor_Logger_Command(64, M), "64,24,", Communication_Messages_Types_Enum.DELETE_SENSOR_LOGGER_MESSAGE),
        };
        foreach (var C in Cases)
        {
            var Cmd = C.Build(Sensor.MAC_Text);
            Assert.Equal(C.Text + MAC, Cmd.Command_Data);
            Assert.Equal(C.Type, Cmd.Command_Type);
            Assert.True(Cmd.Is_Need_To_Wait_For_Command_Response);
            // An empty or null MAC gives no command at all, not a command with an empty field.
            Assert.Null(C.Build(""));
            Assert.Null(C.Build(null));
        }

        // The settings command, code 14, carries the sensor's report interval, advertising
        // interval and TX power index, in that order.
        var Settings = Commands_Builder.Get_Save_Specific_Sensor_Settings_Command(64, Sensor.Get_Settings_Obj());
        Assert.Equal("64,14," + MAC + ",60,250,4", Settings.Command_Data);
        Assert.Equal(Communication_Messages_Types_Enum.SAVE_SPECIFIC_SENSOR_SETTINGS_MESSAGE, Settings.Command_Type);
        Assert.True(Settings.Is_Need_To_Wait_For_Command_Response);

        // The logger ACK, code 19, carries a reference and a time stamp. It is the only command in
        // this test that does not wait for a response.
        var Ack = Commands_Builder.Get_Logger_ACK_Command(64, MAC, 17, 534000000);
        Assert.Equal("64,19," + MAC + ",17,534000000", Ack.Command_Data);
        Assert.Equal(Communication_Messages_Types_Enum.SEND_LOGGER_ACK_MESSAGE, Ack.Command_Type);
        Assert.False(Ack.Is_Need_To_Wait_For_Command_Response);
    }

    [Fact]
    public void Event_Log_Line()
    {
        var Report = new Sensor_Event_Object
        {
            Event_DateTime = new DateTime(2026, 12, 18, 10, 20, 30, 456), Event_Type = Communication_Messages_Types_Enum.SENSOR_VALUES_PERIODIC_REPORT_MESSAGE,
            MAC = MAC, Temperature = "23.5", Humidity = "41.2", Battery_Voltage = "3.01", TimeStamp = "534000000",
            Refernce_Number = "17", Version = "4660", RSSI = "-61"
        };
        // The line holds the sensor ID, then the time as day/month/year
        // hours:minutes:seconds:milliseconds, then the event type as its number (73 here). After
        // that come the MAC and the seven values as given.
        string Line = Global_Functions.Get_Sensor_Event_As_String(5, Report);
        Assert.Equal("5,18/12/2026 10:20:30:456,73," + MAC + ",23.5,41.2,3.01,534000000,17,4660,-61", Line);

        byte Sensor_ID = 0;
        Sensor_Event_Object Read = null;
        Assert.True(Global_Functions.Get_Sensor_Event_From_String(Line, ref Sensor_ID, ref Read));
        Assert.Equal(5, Sensor_ID);
        Assert.Equal(Report.Event_DateTime, Read.Event_DateTime);
        // Writing out what was read gives the identical line, so no field is lost or reformatted
        // on the way through.
        Assert.Equal(Line, Global_Functions.Get_Sensor_Event_As_String(Sensor_ID, Read));

        var Culture = System.Globalization.CultureInfo.CurrentCulture;
        // This culture's default calendar numbers years 543 higher, yet reading must still give
        // the same time. So the parsing must not follow the current culture's calendar.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("th-TH"); // Thai Buddhist calendar
        try
        {
            Read = null;
            Assert.True(Global_Functions.Get_Sensor_Event_From_String(Line, ref Sensor_ID, ref Read));
            Assert.Equal(Report.Event_DateTime, Read.Event_DateTime);
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = Culture;
        }

        var Connected = new Sensor_Event_Object { Event_Type = Communication_Messages_Types_Enum.SENSOR_CONNECTED_EVENT_MESSAGE, MAC = MAC };
        Read = null;
        // An event with only its type and MAC set still round-trips. Its empty value fields come
        // back as empty strings, not null.
        Assert.True(Global_Functions.Get_Sensor_Event_From_String(Global_Functions.Get_Sensor_Event_As_String(2, Connected), ref Sensor_ID, ref Read));
        Assert.Equal(2, Sensor_ID);
        Assert.Equal(Communication_Messages_Types_Enum.SENSOR_CONNECTED_EVENT_MESSAGE, Read.Event_Type);
        Assert.Equal(MAC, Read.MAC);
        Assert.Equal("", Read.Temperature);

        Read = null;
        // Sensor IDs 0 and 7 are refused, and so is a line that is one field short.
        Assert.False(Global_Functions.Get_Sensor_Event_From_String(Line.Replace("5,18/", "7,18/"), ref Sensor_ID, ref Read));
        Assert.False(Global_Functions.Get_Sensor_Event_From_String(Line.Replace("5,18/", "0,18/"), ref Sensor_ID, ref Read));
        Assert.False(Global_Functions.Get_Sensor_Event_From_String(Line.Substring(0, Line.LastIndexOf(',')), ref Sensor_ID, ref Read));
    }

    [Fact]
    public void MAC_Paste_Parser()
    {
        byte[] Expected = { 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6 };
        // Colons, spaces with padding and lower case, commas, and no separators at all must each
        // give the same six bytes.
        foreach (var Text in new[] { "A1:B2:C3:D4:E5:F6", " a1 b2 c3 d4 e5 f6 ", "A1,B2,C3,D4,E5,F6", "A1B2C3D4E5F6" })
        {
            var Buffer = new byte[6];
            Assert.True(Global_Functions.Get_Fixed_MAC_Addres_From_User_Input_String(Text, ref Buffer), Text);
            Assert.Equal(Expected, Buffer);
        }
        // Refused inputs are five bytes, ten digits, a non-hex digit in the first or last byte,
        // and empty text. The text is passed as the assertion message so a failure names its case.
        foreach (var Text in new[] { "A1:B2:C3:D4:E5", "A1B2C3D4E5", "G1B2C3D4E5F6", "A1:B2:C3:D4:E5:ZZ", "" })
        {
            var Buffer = new byte[6];
            Assert.False(Global_Functions.Get_Fixed_MAC_Addres_From_User_Input_String(Text, ref Buffer), Text);
        }
    }
}

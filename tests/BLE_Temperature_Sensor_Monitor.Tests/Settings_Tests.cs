/*
 * Checks that the device settings object writes itself as one comma-separated line and that the
 * save command wraps that line. Reading the line back must restore every value, while a short line
 * must leave the object unchanged.
 */
using BLE_Temperature_Monitor;
using BLE_Temperature_Sensor_Monitor;
using Xunit;

public class Settings_Tests
{
    static Global_Settings_Object Make_Settings()
    {
        var G = new Global_Settings_Object
        {
            Adv_Time_Interval = 2500, Adv_TX_Power = 4, Device_ID = 0x41, Settings_Version = 7,
            Sensors_Periodic_Report_Time_Interval = 120, Total_Retries_Before_Report_Disconnected = 9,
            Battery_Minimal_Value_To_Send_Event = 28
        };
        // Each sensor gets values offset by its index, so a sensor written in the wrong place
        // shows in the text. The MACs also hold 0x3C, 0x10 and 0x3E, which must come out as plain
        // hex.
        var All = new[] { G.Sensor_1_Settings, G.Sensor_2_Settings, G.Sensor_3_Settings, G.Sensor_4_Settings, G.Sensor_5_Settings, G.Sensor_6_Settings };
        for (int i = 0; i < 6; i++)
        {
            All[i].Sensor_MAC = new byte[] { 0xA0, 0x1B, 0x3C, 0x10, 0x3E, (byte)(0xF0 + i) };
            All[i].Sensor_Periodic_Report_Time_Interval = (ushort)(60 + i);
            All[i].Sensor_ADV_Interval = (ushort)(500 + i);
            All[i].Sensor_ADV_TX_Power = (byte)(2 + i);
        }
        return G;
    }

    [Fact]
    public void Device_Settings_Text_Goes_Out_And_Comes_Back()
    {
        var G = Make_Settings();
        string Settings_Text = G.ToString();
        // Device_ID 0x41 is written as 65. The seven device values are followed by six groups of
        // MAC, report interval, advertising interval and TX power.
        Assert.Equal("2500,4,65,7,120,9,28,A0:1B:3C:10:3E:F0,60,500,2,A0:1B:3C:10:3E:F1,61,501,3,A0:1B:3C:10:3E:F2,62,502,4,"
            + "A0:1B:3C:10:3E:F3,63,503,5,A0:1B:3C:10:3E:F4,64,504,6,A0:1B:3C:10:3E:F5,65,505,7", Settings_Text);

        var Cmd = Commands_Builder.Get_Save_Device_Settings_Command(0x40, G);
        Assert.Equal("64,13," + Settings_Text, Cmd.Command_Data);

        var Read = new Global_Settings_Object();
        // The string being read has one leading field, here 41, before the settings; ToString does
        // not write that field.
        Assert.True(Read.Update_Values_From_String("41," + Settings_Text));
        Assert.Equal(Settings_Text, Read.ToString());

        var Short = new Global_Settings_Object();
        string Before = Short.ToString();
        // A line with only three values and a line missing just its last field are both refused.
        // Before shows that neither failed read changed any value.
        Assert.False(Short.Update_Values_From_String("41,2500,4,65"));
        Assert.False(Short.Update_Values_From_String("41," + Settings_Text.Substring(0, Settings_Text.LastIndexOf(','))));
        Assert.Equal(Before, Short.ToString());
    }
}

/*
 * Drives Enet3_Manager over a Pty_Pair: it writes from the program side and reads or writes raw
 * bytes on the device side. One test sends a settings read and decodes a settings reply in both
 * communication modes. The other checks escaping, that the program's own frame coming back is
 * dropped, that a bad checksum is dropped, and that ACK and NCK are told apart.
 */
using System.Linq;
using System.Text;
using BLE_Temperature_Monitor;
using BLE_Temperature_Sensor_Monitor;
using Xunit;

// Enet3_Manager is static: every test that uses it is in this collection, so they run one at a time.
[Collection("Enet3_Manager")]
public class Link_Tests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Read_Settings_End_To_End(bool Is_Zaltazo)
    {
        using var Pair = new Pty_Pair();
        // Device ID 0x40 appears as 64 in the command text.
        var Cmd = Commands_Builder.Get_Read_Device_Settings_Command(0x40);
        Assert.True(Enet3_Manager.Send_Enet3_Command(Pair.Program_Side, Cmd.Command_Data, Is_Zaltazo));

        var Sent = Pair.Read_At_Device();
        byte[] Mode = Is_Zaltazo ? new byte[] { 0x2C, 0xF2 } : new byte[] { 0x30, 0x03 };
        // Expected payload: a zero byte, two mode bytes that differ between the modes, another
        // zero byte, then the command text.
        var Payload = new byte[] { 0x00 }.Concat(Mode).Concat(new byte[] { 0x00 }).Concat(Encoding.ASCII.GetBytes("64,11")).ToArray();
        Assert.Equal(Pty_Pair.Frame(Payload), Sent);

        var Settings = new Global_Settings_Object { Adv_Time_Interval = 750, Device_ID = 0x42, Total_Retries_Before_Report_Disconnected = 5 };
        Settings.Sensor_4_Settings.Sensor_MAC = new byte[] { 1, 2, 3, 4, 5, 6 };
        // In Zaltazo mode the reply text carries a 64, prefix, yet Get_Fixed_Data_List returns the
        // message type 41 first in both modes.
        string Text = (Is_Zaltazo ? "64," : "") + "41," + Settings.ToString();
        Pair.Write_From_Device(Pty_Pair.Message(Is_Zaltazo, 0x40, Text));

        Assert.True(Pair.Wait_For_Message());
        var Fields = Global_Functions.Get_Fixed_Data_List(Enet3_Manager.Incoming_Data_Buffer, Is_Zaltazo);
        Assert.Equal("41", Fields[0]);
        Assert.Equal(32, Fields.Count);
        var Read = new Global_Settings_Object();
        Assert.True(Read.Update_Values_From_String(string.Join(",", Fields)));
        // A round trip: the parsed settings must print exactly like the ones sent.
        Assert.Equal(Settings.ToString(), Read.ToString());
    }

    [Fact]
    public void Link_Rules_Escaping_Checksum_Echo_Ack_And_Nck()
    {
        using var Pair = new Pty_Pair();

        // 3C, 3E and 10 in the payload travel escaped, and come back restored.
        Assert.True(Enet3_Manager.Send_Enet3_Binary_Command(Pair.Program_Side, 0x3C, new byte[] { 0x3E, 0x10, 0x41 }, 0x40, false));
        var Sent = Pair.Read_At_Device();
        // Traced: the type byte 3C goes out as 10 01, the data bytes 3E and 10 as 10 02 and 10 10,
        // and 41 unchanged.
        Assert.Equal(new byte[] { 0x3C, 0x00, 0x30, 0x10, 0x01, 0x40, 0x10, 0x02, 0x10, 0x10, 0x41, 0x3B, 0x3E }, Sent);

        // Our own frame coming back is dropped; the next frame is taken.
        Pair.Write_From_Device(Sent);
        Assert.False(Pair.Wait_For_Message(300));
        var Payload = new byte[] { 0x00, 0x30, 0x03, 0x00, 0x40, 0x3C, 0x10, 0x3E, 0x31 };
        Pair.Write_From_Device(Pty_Pair.Frame(Payload));
        Assert.True(Pair.Wait_For_Message());
        Assert.Equal(Payload, Enet3_Manager.Incoming_Data_Buffer);

        // A frame with a wrong checksum is dropped.
        var Bad = Pty_Pair.Message(false, 0x40, "40,4660");
        // Raises the byte just before the closing 3E, which here is the checksum.
        Bad[^2]++;
        Pair.Write_From_Device(Bad);
        Assert.False(Pair.Wait_For_Message(300));

        // ACK and NCK.
        Pair.Write_From_Device(new byte[] { 0x3C, 0xFF, 0xFF, 0xFF, 0x3E });
        Assert.True(Pair.Wait_For_Message());
        Assert.True(Enet3_Manager.Is_Message_Is_ACK_Message());
        Assert.False(Enet3_Manager.Is_Message_Is_NCK_Message());
        Pair.Write_From_Device(new byte[] { 0x3C, 0x00, 0x00, 0x00, 0x3E });
        Assert.True(Pair.Wait_For_Message());
        Assert.True(Enet3_Manager.Is_Message_Is_NCK_Message());
        Assert.False(Enet3_Manager.Is_Message_Is_ACK_Message());
    }
}

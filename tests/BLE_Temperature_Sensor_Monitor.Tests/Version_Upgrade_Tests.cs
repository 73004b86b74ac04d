/*
 * Checks the version-file reader for plain .ini text and DES-encrypted .ncr files. It covers their
 * section names, the framed blocks built from a section's numbered lines and the progress
 * percentage. The last test runs a block request and its answer over a socat pty pair through
 * Enet3_Manager. Enet3_Manager is static, so the named collection keeps these tests from running
 * in parallel with others in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BLE_Temperature_Sensor_Monitor;
using Xunit;

[Collection("Enet3_Manager")]
public class Version_Upgrade_Tests
{
    /// <summary>
    /// The text mixes a comment line, spaces around '=', a blank line and section names that differ
    /// in case. Block 1's bytes include 3C, 3E, 10 and FF.
    /// </summary>
    const string Version_Text =
        "; version file\r\n" +
        "[Release_1]\r\n" +
        "Blocks = 0003\r\n" +
        "CRC=ABCD\r\n" +
        "HardwareID=4660\r\n" +
        "0=00112233\r\n" +
        "1 = 3C3E10FF\r\n" +
        "2=AABB\r\n" +
        "\r\n" +
        "[release_2]\r\n" +
        "Blocks=0002\r\n" +
        "10=0102\r\n" +
        "11=0304\r\n";

    static string Write_File(string Extension, byte[] Data)
    {
        string Path_Name = Path.Combine(Directory.CreateTempSubdirectory("version").FullName, "version" + Extension);
        File.WriteAllBytes(Path_Name, Data);
        return Path_Name;
    }

    /// <summary>
    /// Builds the block the tests expect: 7B, the ID as two big-endian bytes, the data length, the
    /// data, the low byte of the sum of ID, length and data, then 7D. For example, Block(11, 03,
    /// 04) sums 00+0B+02+03+04 to the checksum 0x14.
    /// </summary>
    static byte[] Block(int Block_ID, params byte[] Data)
    {
        var Inner = new byte[] { (byte)(Block_ID >> 8), (byte)Block_ID, (byte)Data.Length }.Concat(Data).ToArray();
        return new byte[] { 0x7B }.Concat(Inner).Concat(new[] { (byte)Inner.Sum(b => b), (byte)0x7D }).ToArray();
    }

    [Fact]
    public void Version_File_Sections_Blocks_And_Progress()
    {
        var Manager = new Version_Upgrade_Manager(Write_File(".ini", Encoding.ASCII.GetBytes(Version_Text)));
        Assert.True(Manager.Is_File_Valid);
        Assert.Equal(new[] { "Release_1", "release_2" }, Manager.Get_Sections_Names_List());

        // The block holds 3C, 3E and 10 raw, with none of the escaping that Pty_Pair.Frame
        // applies.
        Assert.Equal(Block(1, 0x3C, 0x3E, 0x10, 0xFF), Manager.Get_Block_Data(1, "Release_1"));
        Assert.Equal(Block(11, 0x03, 0x04), Manager.Get_Block_Data(11, "release_2"));
        // Block 65533 holds the section's Blocks, CRC and HardwareID values as two bytes each:
        // 0003, ABCD, and 4660 as 0x1234. release_2 has only a Blocks line, so only its count
        // appears.
        Assert.Equal(Block(65533, 0x00, 0x03, 0xAB, 0xCD, 0x12, 0x34), Manager.Get_Block_Data(65533, "Release_1"));
        Assert.Equal(Block(65533, 0x00, 0x02), Manager.Get_Block_Data(65533, "release_2"));
        Assert.Equal(new byte[] { 0x01 }, Manager.Get_Block_Data(65535, "Release_1"));

        // A block with no line in the section is 262 bytes long. It is 7B, ID 00 07, a length byte
        // of 00, 256 bytes of FF, then a checksum and 7D. The checksum is 07 + 256 × FF, whose low
        // byte is 07.
        var Absent = Manager.Get_Block_Data(7, "Release_1");
        Assert.Equal(262, Absent.Length);
        Assert.Equal(new byte[] { 0x7B, 0x00, 0x07, 0x00 }, Absent.Take(4));
        Assert.All(Absent.Skip(4).Take(256), b => Assert.Equal(0xFF, b));
        Assert.Equal(new byte[] { 0x07, 0x7D }, Absent.Skip(260));

        // With three blocks, progress is 0 at block 2, 50 at block 1 and 100 at block 0, so it
        // rises as the requested ID falls toward 0.
        Assert.Equal(0f, Manager.Calculate_Progress_Percentage(2, "Release_1"));
        Assert.Equal(50f, Manager.Calculate_Progress_Percentage(1, "Release_1"));
        Assert.Equal(100f, Manager.Calculate_Progress_Percentage(0, "Release_1"));
    }

    [Fact]
    public void Encrypted_Version_File_Gives_The_Same_Sections()
    {
        // Encrypts the same text with DES, using one value as both key and IV. The manager must
        // read the .ncr file to the same sections and blocks as the plain file.
        using var Des = DES.Create();
        Des.Key = Des.IV = Encoding.ASCII.GetBytes("CHANGEME");
        byte[] Encrypted = Des.CreateEncryptor().TransformFinalBlock(Encoding.ASCII.GetBytes(Version_Text), 0, Version_Text.Length);

        var Manager = new Version_Upgrade_Manager(Write_File(".ncr", Encrypted));
        Assert.True(Manager.Is_File_Valid);
        Assert.Equal(new[] { "Release_1", "release_2" }, Manager.Get_Sections_Names_List());
        Assert.Equal(Block(2, 0xAA, 0xBB), Manager.Get_Block_Data(2, "Release_1"));
    }

    [Fact]
    public void Not_Valid_Version_Files()
    {
        // A file whose sections have no Blocks line and a path that does not exist both leave
        // Is_File_Valid false, and the constructor does not throw.
        Assert.False(new Version_Upgrade_Manager(Write_File(".ini", Encoding.ASCII.GetBytes("[A]\n0=0011\n[B]\n5=22\n"))).Is_File_Valid);
        Assert.False(new Version_Upgrade_Manager("/no/such/folder/version.ini").Is_File_Valid);
    }

    [Fact]
    public void Upgrade_Exchange_Over_The_Port()
    {
        using var Pair = new Pty_Pair();
        var Manager = new Version_Upgrade_Manager(Write_File(".ini", Encoding.ASCII.GetBytes(Version_Text)));
        // Called after Pty_Pair has started the manager and before any bytes arrive from the
        // device side.
        Enet3_Manager.Start_Version_Upgrade();

        // The device sends 55 before the request, yet the buffer afterwards holds only 7B 00 05
        // 7D, so the byte before 7B is not kept.
        Pair.Write_From_Device(new byte[] { 0x55, 0x7B, 0x00, 0x05, 0x7D });
        Assert.True(Pair.Wait_For_Message());
        Assert.Equal(new byte[] { 0x7B, 0x00, 0x05, 0x7D }, Enet3_Manager.Incoming_Data_Buffer);

        var Answer = Manager.Get_Block_Data(5, "Release_1");
        Assert.True(Enet3_Manager.Send_Version_Upgrade_Array(Answer, Pair.Program_Side));
        // Block 5 has no line, so the answer is the 262-byte filler block. Reading a fixed count
        // is needed because the answer ends in 7D, and without a count Read_At_Device waits for a
        // 3E.
        Assert.Equal(Answer, Pair.Read_At_Device(Answer.Length));
        Enet3_Manager.Stop_Version_Upgrade();
    }
}

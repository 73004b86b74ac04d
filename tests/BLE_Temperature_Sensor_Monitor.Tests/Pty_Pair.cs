using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using BLE_Temperature_Sensor_Monitor;

// A socat pty pair: Program_Side is the program's COM port, the test plays the gateway on Device_Side.
sealed class Pty_Pair : IDisposable
{
    readonly Process Socat;
    readonly string Folder;
    public readonly SerialPort Program_Side, Device_Side;

    public Pty_Pair()
    {
        Folder = Directory.CreateTempSubdirectory("pty").FullName;
        Socat = Process.Start(new ProcessStartInfo("socat",
            $"pty,raw,echo=0,link={Folder}/program pty,raw,echo=0,link={Folder}/device") { RedirectStandardError = true });
        for (int i = 0; i < 200 && !(File.Exists(Folder + "/program") && File.Exists(Folder + "/device")); i++)
            Thread.Sleep(25);
        Program_Side = new SerialPort(Folder + "/program", 115200);
        Device_Side = new SerialPort(Folder + "/device", 115200) { ReadTimeout = 3000 };
        Program_Side.Open();
        Device_Side.Open();
        Enet3_Manager.Start_Enet3_Manager();
    }

    // What the gateway's side reads: bytes up to and including the first 0x3E, or Count bytes.
    public byte[] Read_At_Device(int Count = int.MaxValue)
    {
        var Result = new List<byte>();
        while (Result.Count < Count)
        {
            Result.Add((byte)Device_Side.ReadByte());
            if (Count == int.MaxValue && Result[^1] == 0x3E) break;
        }
        return Result.ToArray();
    }

    public void Write_From_Device(byte[] Data) => Device_Side.Write(Data, 0, Data.Length);

    // Calls Process_Enet_Manager as the program's timer does, until it gives a message or time runs out.
    public bool Wait_For_Message(int Milliseconds = 1000)
    {
        var Watch = Stopwatch.StartNew();
        while (Watch.ElapsedMilliseconds < Milliseconds)
        {
            if (Enet3_Manager.Process_Enet_Manager(Program_Side)) return true;
            Thread.Sleep(5);
        }
        return false;
    }

    // The gateway's frame: 3C, the payload and its byte sum escaped, 3E.
    public static byte[] Frame(IEnumerable<byte> Payload)
    {
        var Result = new List<byte> { 0x3C };
        byte Sum = 0;
        var Body = new List<byte>(Payload);
        for (int i = Body[0] == 0xFF ? 1 : 0; i < Body.Count; i++) Sum += Body[i];
        Body.Add(Sum);
        foreach (var B in Body)
        {
            if (B == 0x3C) Result.AddRange(new byte[] { 0x10, 0x01 });
            else if (B == 0x3E) Result.AddRange(new byte[] { 0x10, 0x02 });
            else if (B == 0x10) Result.AddRange(new byte[] { 0x10, 0x10 });
            else Result.Add(B);
        }
        Result.Add(0x3E);
        return Result.ToArray();
    }

    // A text message from the gateway: header 00, the two mode bytes, 00, Device_ID, then the text.
    public static byte[] Message(bool Is_Zaltazo, byte Device_ID, string Text)
    {
        var Payload = new List<byte> { 0x00 };
        Payload.AddRange(Is_Zaltazo ? new byte[] { 0x2C, 0xF2 } : new byte[] { 0x30, 0x03 });
        Payload.AddRange(new byte[] { 0x00, Device_ID });
        Payload.AddRange(System.Text.Encoding.ASCII.GetBytes(Text));
        return Frame(Payload);
    }

    public void Dispose()
    {
        Program_Side.Dispose();
        Device_Side.Dispose();
        try { Socat.Kill(); Socat.WaitForExit(); } catch { }
        try { Directory.Delete(Folder, true); } catch { }
    }
}

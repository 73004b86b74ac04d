/*
 * Frames, escapes, checksums and sends commands over a serial port, and parses incoming frames one
 * byte at a time, with all state kept in static fields shared by every caller. Outgoing frames
 * start with 0x3C and end with 0x3E. The bytes between them are escaped by Insert_Byte_Into_Array
 * and unescaped by Process_Communication_Data_Byte, and both sides sum the raw bytes into a
 * one-byte checksum. Each send records a CRC of the sent bytes so that Process_Enet_Manager can
 * drop a frame that is an echo of it. Start_Enet3_Manager must run first, because later calls use
 * Incoming_Data_Buffer without a null check.
 */
using System;
using System.Collections.Generic;

namespace BLE_Temperature_Sensor_Monitor
{
    class Enet3_Manager
    {
        /// <summary>
        /// Holds the unescaped payload of the frame being received. When a frame completes, its
        /// checksum byte is removed and the rest stays here until the next start byte or
        /// Reset_Communication.
        /// </summary>
        public static List<byte> Incoming_Data_Buffer;
        /// <summary>
        /// True from a start byte onward. It is not cleared when a frame completes, so bytes that
        /// arrive before the next start byte are appended to the buffer.
        /// </summary>
        public static bool Is_Recieving_Data;
        /// <summary>
        /// Set after an 0x10 escape byte so that the next byte is decoded as 0x01, 0x02 or 0x10.
        /// </summary>
        public static bool Is_Expecting_For_Pad_Byte;
        /// <summary>
        /// When true, incoming bytes go to Process_Version_Upgrade_Data_Byte instead of the framed
        /// parser, and no echo check is made.
        /// </summary>
        public static bool Process_Version_Upgrade_Protocol;
        /// <summary>
        /// Set to 5 when a frame is received (RX) or data is written (TX).
        /// </summary>
        public static int LED_RX_ON_TIMER;
        public static int LED_TX_ON_TIMER;

        /// <summary>
        /// Space-separated uppercase hex logs of the last bytes sent and of the bytes received
        /// since the last reset; Reset_Communication clears both.
        /// </summary>
        public static string Last_Data_Sent_Str;
        public static string Last_Data_Recieved_Str;
        /// <summary>
        /// CRC of the last bytes written. It is compared with Current_In_Message_CRC, the running
        /// CRC of every byte read since either value was last zeroed, to recognise an echoed copy
        /// of our own message.
        /// </summary>
        private static UInt16 Last_Message_Sent_CRC;
        private static UInt16 Current_In_Message_CRC;

        /// <summary>
        /// Creates or empties the buffer and zeroes all state, including the two CRCs that
        /// Reset_Communication leaves alone.
        /// </summary>
        public static void Start_Enet3_Manager()
        {
            if(Incoming_Data_Buffer == null)
            {
                Incoming_Data_Buffer = new List<byte>();
            }
            else
            {
                Incoming_Data_Buffer.Clear();
            }

            Is_Recieving_Data = false;
            Is_Expecting_For_Pad_Byte = false;
            Process_Version_Upgrade_Protocol = false;
            LED_RX_ON_TIMER = 0;
            LED_TX_ON_TIMER = 0;
            Last_Message_Sent_CRC = 0;
            Current_In_Message_CRC = 0;

            Last_Data_Sent_Str = "";
            Last_Data_Recieved_Str = "";
        }

        /// <summary>
        /// Reset_Communication drops any partly parsed frame, so bytes gathered under one mode are
        /// not read under the other mode's rules.
        /// </summary>
        public static void Start_Version_Upgrade()
        {
            Reset_Communication();
            Process_Version_Upgrade_Protocol = true;
        }

        public static void Stop_Version_Upgrade()
        {
            Reset_Communication();
            Process_Version_Upgrade_Protocol = false;
        }

        /// <summary>
        /// Reads bytes one at a time and returns true as soon as one complete message is found,
        /// leaving later bytes in the port for the next call. False means nothing is complete yet,
        /// there is no port, or an exception occurred, which the empty catch hides.
        /// </summary>
        public static bool Process_Enet_Manager(System.IO.Ports.SerialPort Port_Connection)
        {
            try
            {
                if (Port_Connection != null && Port_Connection.BytesToRead > 0)
                {
                    while (Port_Connection.BytesToRead > 0)
                    {
                        byte[] buffer1Byte = new byte[1];
                        Port_Connection.Read(buffer1Byte, 0, 1);

                        // The running CRC is updated before the byte is parsed and covers every
                        // byte since it was last zeroed, including any bytes before the start
                        // byte. An echo therefore matches only if nothing else arrived after the
                        // send.
                        Current_In_Message_CRC = Calculate_CRC(Current_In_Message_CRC, buffer1Byte[0]);

                        if (!Process_Version_Upgrade_Protocol)
                        {
                            if (Process_Communication_Data_Byte(buffer1Byte[0], Port_Connection))
                            {
                                if (Current_In_Message_CRC == Last_Message_Sent_CRC)
                                {
                                    //We recieved our own data. ignoring this message
                                    Reset_Communication();
                                    // Zeroing the sent CRC lets this echo be dropped only once;
                                    // later frames are compared against 0.
                                    Last_Message_Sent_CRC = 0;
                                    Current_In_Message_CRC = 0;
                                    continue;
                                }

                                // Only the incoming CRC is reset for a real frame. The sent CRC is
                                // kept, so an echo that arrives afterwards is still recognised
                                // from a fresh incoming CRC.
                                Current_In_Message_CRC = 0;
                                LED_RX_ON_TIMER = 5;

                                return true;
                            }
                            else 
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // In upgrade mode no echo check is made, and both CRCs are zeroed on
                            // each match.
                            if (Process_Version_Upgrade_Data_Byte(buffer1Byte[0]))
                            {
                                Last_Message_Sent_CRC = 0;
                                Current_In_Message_CRC = 0;

                                LED_RX_ON_TIMER = 5;

                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Decodes one byte of a framed message. Returns true only when an end byte closes a frame
        /// whose checksum is correct; the buffer then holds the payload without the checksum. A
        /// start byte always restarts the frame, even in the middle of one. An end byte or any
        /// other byte outside a frame causes a reset.
        /// </summary>
        private static bool Process_Communication_Data_Byte(byte RcvdByte, System.IO.Ports.SerialPort Port_Connection)
        {
            byte calc_checksum = 0;

            // The byte is logged before any check. A reset below clears the log, and a start byte
            // restarts it with just "3C ".
            Last_Data_Recieved_Str += RcvdByte.ToString("X2") + " ";

            if (RcvdByte == 0x3C) 
            {
                Reset_Communication();
                Is_Recieving_Data = true;
                Last_Data_Recieved_Str = "3C ";
            }
            else if (Is_Recieving_Data == true && RcvdByte == 0x3E)
            {
                // At least two payload bytes plus the checksum are required; shorter frames are
                // dropped.
                if (Incoming_Data_Buffer.Count > 2)
                {
                    //Calculate CheckSum
                    if (Incoming_Data_Buffer[0] == 0xFF)
                    {
                        // A leading 0xFF is left out of the sum, because
                        // Send_Enet3_Binary_Command_Response adds its 0xFF without summing it. For
                        // the ACK frame 3C FF FF FF 3E the buffer is FF FF FF; the sum over index
                        // 1 is 0xFF, which matches the last byte, so the buffer becomes FF FF.
                        for (int i = 1; i < Incoming_Data_Buffer.Count - 1; i++)
                        {
                            calc_checksum = (byte)(calc_checksum + Incoming_Data_Buffer[i]);
                        }
                    }
                    else
                    {
                        // Every byte before the checksum is summed modulo 256 through the byte
                        // cast. The NCK frame 3C 00 00 00 3E sums to 0x00 and leaves 00 00.
                        for (int i = 0; i < Incoming_Data_Buffer.Count - 1; i++)
                        {
                            calc_checksum = (byte)(calc_checksum + Incoming_Data_Buffer[i]);
                        }
                    }

                    if (calc_checksum == Incoming_Data_Buffer[Incoming_Data_Buffer.Count - 1])
                    {
                        //Valid Check sum
                        Incoming_Data_Buffer.RemoveAt(Incoming_Data_Buffer.Count - 1);
                        return true;
                    }
                    else 
                    {
                        Reset_Communication();
                        return false;
                    }
                }
                else
                {
                    Reset_Communication();
                }
            }
            else if(Is_Recieving_Data == true)
            {
                if (Is_Expecting_For_Pad_Byte == true)
                {
                    Is_Expecting_For_Pad_Byte = false;

                    // 0x01 stands for 0x3C, 0x02 for 0x3E and 0x10 for itself; any other byte
                    // after an escape drops the whole frame.
                    if (RcvdByte == 0x01)
                    {
                        Incoming_Data_Buffer.Add(0x3C);
                    }
                    else if (RcvdByte == 0x02)
                    {
                        Incoming_Data_Buffer.Add(0x3E);
                    }
                    else if (RcvdByte == 0x10)
                    {
                        Incoming_Data_Buffer.Add(0x10);
                    }
                    else
                    {
                        Reset_Communication();
                    }
                }
                else if(RcvdByte == 0x10)
                {
                    // The escape byte itself is not stored; only the decoded byte that follows it
                    // is.
                    Is_Expecting_For_Pad_Byte = true;
                }
                else 
                {
                    Incoming_Data_Buffer.Add(RcvdByte);
                }
            }
            else
            {
                Reset_Communication();
            }

            return false;
        }

        /// <summary>
        /// Keeps a sliding window of the last four bytes and returns true when it starts with '{'
        /// and ends with '}', for example after '{', 0x01, 0x02, '}' arrive. The buffer then holds
        /// those four bytes. Fewer than four bytes never match.
        /// </summary>
        private static bool Process_Version_Upgrade_Data_Byte(byte RcvdByte)
        {
            Incoming_Data_Buffer.Add(RcvdByte);

            if(Incoming_Data_Buffer.Count > 4)
            {
                Incoming_Data_Buffer.RemoveAt(0);
            }

            if(Incoming_Data_Buffer.Count < 4)
            {
                return false;
            }

            if (Incoming_Data_Buffer[0] == (byte)'{' && Incoming_Data_Buffer[3] == (byte)'}')
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a frame of the start byte, then 0x00, a byte chosen by Is_Zaltazo, Cmd_Type,
        /// Device_ID, Cmd_Data and a checksum, then the end byte; everything between the delimiters
        /// is escaped. The checksum is the byte sum of the unescaped header and data. For example,
        /// 0x00 + 0x30 + Cmd_Type 0x01 + Device_ID 0x02 with no data gives 0x33, so the bytes are
        /// 3C 00 30 01 02 33 3E.
        /// </summary>
        public static bool Send_Enet3_Binary_Command(System.IO.Ports.SerialPort Port_Connection, byte Cmd_Type, byte[] Cmd_Data, byte Device_ID, bool Is_Zaltazo)
        {
            try
            {
                List<byte> Data_To_Send = new List<byte>();
                byte[] SendByteArray = null;

                byte calc_checksum = 0;

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x3C, false, false);

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x00, true, true);

                if (Is_Zaltazo)
                {
                    Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x2C, true, true);
                }
                else
                {
                    Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x30, true, true);
                }

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, Cmd_Type, true, true);

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, Device_ID, true, true);

                if (Cmd_Data != null && Cmd_Data.Length > 0)
                {
                    for (int i = 0; i < Cmd_Data.Length; i++)
                    {
                        Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, Cmd_Data[i], true, true);
                    }
                }

                // The checksum is escaped like data but not added to itself. It is passed by
                // value, so it is the total as it stood before this call.
                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, calc_checksum, true, false);

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x3E, false, false);

                SendByteArray = Data_To_Send.ToArray();

                // The sent CRC is recorded before Write, so it is already in place for echo
                // matching. It stays recorded even if Write then throws.
                Update_Last_Message_Sent_CRC(SendByteArray);

                Port_Connection.Write(SendByteArray, 0, SendByteArray.Length);

                LED_TX_ON_TIMER = 5;

                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Frames a response as the start byte, 0xFF, the escaped data, the checksum and the end
        /// byte. The 0xFF is neither escaped nor summed, which matches the receiver's rule for
        /// frames that begin with 0xFF.
        /// </summary>
        public static bool Send_Enet3_Binary_Command_Response(System.IO.Ports.SerialPort Port_Connection, byte[] Reponse_Data)
        {
            try
            {
                List<byte> Data_To_Send = new List<byte>();
                byte[] SendByteArray = null;

                byte calc_checksum = 0;

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x3C, false, false);

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0xFF, false, false);

                if (Reponse_Data != null && Reponse_Data.Length > 0)
                {
                    for (int i = 0; i < Reponse_Data.Length; i++)
                    {
                        Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, Reponse_Data[i], true, true);
                    }
                }

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, calc_checksum, true, false);

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x3E, false, false);

                SendByteArray = Data_To_Send.ToArray();

                Update_Last_Message_Sent_CRC(SendByteArray);

                Port_Connection.Write(SendByteArray, 0, SendByteArray.Length);

                LED_TX_ON_TIMER = 5;

                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Sends a text command: the start byte, 0x00, a two-byte pair chosen by Is_Zaltazo, 0x00,
        /// one byte per character, the checksum and the end byte. Convert.ToByte throws for
        /// characters above 255, and a null Data also throws; the catch turns both into false
        /// before anything is written.
        /// </summary>
        public static bool Send_Enet3_Command(System.IO.Ports.SerialPort Port_Connection, string Data, bool Is_Zaltazo)
        {
            try
            {
                List<byte> Data_To_Send = new List<byte>();
                byte[] SendByteArray = null;

                byte calc_checksum = 0;

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x3C, false, false);
                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x00, true, true);

                if (Is_Zaltazo)
                {
                    Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x2C, true, true);
                    Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0xF2, true, true);
                }
                else
                {
                    Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x30, true, true);
                    Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x03, true, true);
                }

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x00, true, true);

                for (int i = 0; i < Data.Length; i++)
                {
                    Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, Convert.ToByte(Data[i]), true, true);
                }

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, calc_checksum, true, false);

                Insert_Byte_Into_Array(ref Data_To_Send, ref calc_checksum, 0x3E, false, false);


                SendByteArray = Data_To_Send.ToArray();


                Update_Last_Message_Sent_CRC(SendByteArray);

                Port_Connection.Write(SendByteArray, 0, SendByteArray.Length);

                LED_TX_ON_TIMER = 5;

                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Writes Data_Array unchanged, with no framing or escaping, but still records its CRC and
        /// hex log.
        /// </summary>
        public static bool Send_Version_Upgrade_Array(byte[] Data_Array, System.IO.Ports.SerialPort Port_Connection)
        {
            try
            {
                Update_Last_Message_Sent_CRC(Data_Array);

                Port_Connection.Write(Data_Array, 0, Data_Array.Length);

                LED_TX_ON_TIMER = 5;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Appends one byte, first adding its unescaped value to the checksum when asked. With
        /// padding on, 0x3C, 0x3E and 0x10 become 0x10 followed by 0x01, 0x02 or 0x10, so
        /// delimiters never appear inside a frame. The checksum is passed by ref so that the
        /// caller's total advances.
        /// </summary>
        private static void Insert_Byte_Into_Array(ref List<byte> Data_List, ref byte Check_Sum, byte Data_Byte, bool Pad_If_Need_To, bool Add_To_CheckSum)
        {
            if (Add_To_CheckSum == true)
            {
                Check_Sum = (byte)(Check_Sum + Data_Byte);
            }

            if (Pad_If_Need_To == false)
            {
                Data_List.Add(Data_Byte);
            }
            else
            {
                if (Data_Byte == 0x3C)
                {
                    Data_List.Add(0x10);
                    Data_List.Add(0x01);
                }
                else if (Data_Byte == 0x3E)
                {
                    Data_List.Add(0x10);
                    Data_List.Add(0x02);
                }
                else if (Data_Byte == 0x10)
                {
                    Data_List.Add(0x10);
                    Data_List.Add(0x10);
                }
                else
                {
                    Data_List.Add(Data_Byte);
                }
            }
        }

        /// <summary>
        /// Sends fixed five-byte frames. Their middle bytes pass the receiver's checksum rule and
        /// leave FF FF or 00 00, which Is_Message_Is_ACK_Message and Is_Message_Is_NCK_Message test
        /// for.
        /// </summary>
        public static bool Send_Ack_Or_Nck(System.IO.Ports.SerialPort Port_Connection, bool ACK)
        {
            try
            {
                byte[] Data_To_Send;

                if (ACK)
                {
                    Data_To_Send = new byte[] { 0x3C, 0xFF, 0xFF, 0xFF, 0x3E };
                }
                else
                {
                    Data_To_Send = new byte[] { 0x3C, 0x00, 0x00, 0x00, 0x3E };
                }

                Update_Last_Message_Sent_CRC(Data_To_Send);

                Port_Connection.Write(Data_To_Send, 0, Data_To_Send.Length);

                LED_TX_ON_TIMER = 5;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Meaningful right after Process_Enet_Manager returns true, when the buffer holds the
        /// payload with its checksum removed.
        /// </summary>
        public static bool Is_Message_Is_ACK_Message()
        {
            if (Incoming_Data_Buffer.Count == 2 && Incoming_Data_Buffer[0] == 0xFF && Incoming_Data_Buffer[1] == 0xFF)
            {
                return true;
            }

            return false;
        }

        public static bool Is_Message_Is_NCK_Message()
        {
            if (Incoming_Data_Buffer.Count == 2 && Incoming_Data_Buffer[0] == 0x00 && Incoming_Data_Buffer[1] == 0x00)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears the parsing state and both hex logs but leaves the CRCs and the upgrade mode
        /// untouched. Throws if Start_Enet3_Manager has not yet created the buffer.
        /// </summary>
        public static void Reset_Communication()
        {
            Incoming_Data_Buffer.Clear();
            Is_Recieving_Data = false;
            Is_Expecting_For_Pad_Byte = false;

            Last_Data_Sent_Str = "";
            Last_Data_Recieved_Str = "";
        }

        /// <summary>
        /// Zeroes the incoming CRC along with the sent one, so echo comparison starts from the
        /// moment of sending. It then runs every byte through the CRC in order and rebuilds the
        /// sent-data log; a null or empty array leaves the CRC at 0.
        /// </summary>
        private static void Update_Last_Message_Sent_CRC(byte[] Data_To_Send_Array)
        {
            Last_Message_Sent_CRC = 0;
            Current_In_Message_CRC = 0;
            Last_Data_Sent_Str = "";
            if(Data_To_Send_Array != null && Data_To_Send_Array.Length > 0)
            {
                for (int i = 0; i < Data_To_Send_Array.Length; i++)
                {
                    Last_Message_Sent_CRC = Calculate_CRC(Last_Message_Sent_CRC, Data_To_Send_Array[i]);

                    Last_Data_Sent_Str += Data_To_Send_Array[i].ToString("X2") + " ";
                }
            }
        }

        /// <summary>
        /// Folds the eight bits of Value into the 16-bit CRC, lowest bit first, shifting right and
        /// XORing with 0x1021 whenever the CRC's low bit differs from the data bit. Starting from 0
        /// with Value 0x01, the first pass gives 0x1021.
        /// </summary>
        private static UInt16 Calculate_CRC(UInt16 Old_CRC, byte Value)
        {
            for (int i = 0; i < 8; i++)
            {
                if (((Old_CRC ^ Value) & 1) > 0)
                {
                    Old_CRC = (UInt16)((Old_CRC >> 1) ^ 0x1021);
                }
                else
                {
                    Old_CRC = (UInt16)(Old_CRC >> 1);
                }
                Value = (byte)(Value >> 1);
            }
            return Old_CRC;
        }
    }
}

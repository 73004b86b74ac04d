/*
 * Loads a version-upgrade INI file and turns each section into a list of framed data blocks; when
 * the extension is .ncr, the file is first DES-decrypted to a temporary copy. All loading runs in
 * the constructor. The Win32 profile functions list the sections and keys, and each numeric key
 * becomes a block whose hex value ConvertToDataArray frames with its ID, length and checksum. An
 * extra block 65533 carries the section's Blocks, CRC and HardwareID values. Callers then fetch
 * frames with Get_Block_Data and track position with Calculate_Progress_Percentage; blocks that
 * are missing are served as 256 bytes of 0xFF.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;

namespace BLE_Temperature_Sensor_Monitor
{
    /// <summary>
    /// Keeps one block both as its hex text and as the frame built from that text.
    /// </summary>
    public class Block_Data_Object
    {
        public UInt16 Block_ID;
        public String Block_Data;
        public byte[] Block_Data_Array;

        public Block_Data_Object(UInt16 _Block_ID, String _Block_Data, byte[] _Block_Data_Array)
        {
            Block_ID = _Block_ID;
            Block_Data = _Block_Data;
            Block_Data_Array = _Block_Data_Array;
        }
    }

    /// <summary>
    /// Minimal_Value and Maximal_Value span only the numeric block IDs, not the 65533 information
    /// block.
    /// </summary>
    public class Section_Data_Object
    {
        public String Section_Name;
        public UInt16 Minimal_Value;
        public UInt16 Maximal_Value;
        public List<Block_Data_Object> Data_Blocks_List;

        public Section_Data_Object(String _Section_Name)
        {
            Section_Name = _Section_Name;
            Minimal_Value = 0;
            Maximal_Value = 0;
            Data_Blocks_List = new List<Block_Data_Object>();
        }

        /// <summary>
        /// Clamps BlockID into the range and returns 100 at Minimal_Value, falling to 0 at
        /// Maximal_Value; for example, a range of 0 to 200 with BlockID 50 gives 75. Equal bounds
        /// divide zero by zero and give NaN.
        /// </summary>
        public float Calculate_Progress_Percentage(int BlockID)
        {
            if (BlockID < Minimal_Value)
            {
                BlockID = Minimal_Value;
            }
            if (BlockID > Maximal_Value)
            {
                BlockID = Maximal_Value;
            }

            return ((float)(Maximal_Value - BlockID) * 100) / ((float)(Maximal_Value - Minimal_Value));
        }
    }

    public class Version_Upgrade_Manager
    {
        /// <summary>
        /// Is_File_Valid becomes true only if at least one section loads. It stays false on any
        /// failure, since the constructor swallows its exceptions.
        /// </summary>
        public List<Section_Data_Object> Sections_Data_List;
        public bool Is_File_Valid;

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(string lpAppName,
        string lpKeyName, string lpDefault, StringBuilder lpReturnedString,
        int nSize, string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName,
        string lpString, string lpFileName);

        /// <summary>
        /// The ANSI entry point fills a byte buffer with NUL-separated names followed by an extra
        /// NUL, which Get_Sections_List decodes with Encoding.Default.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSectionNamesA")]
        static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer,
        int nSize, string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileInt")]
        static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName,
        int nDefault, string lpFileName);

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSection")]
        static extern int GetPrivateProfileSection(string lpAppName, byte[] lpReturnString,
        int nSize, string lpFileName);

        /// <summary>
        /// An encrypted file is decrypted to a temporary file, which is deleted after parsing. If
        /// decryption fails, the empty path fails File.Exists and nothing loads.
        /// </summary>
        public Version_Upgrade_Manager(string Original_File_Path)
        {
            string WorkingIniPath = "";
            bool DeleteTempFile = false;

            Sections_Data_List = new List<Section_Data_Object>();

            try
            {
                if (Check_If_File_Is_Encrypted(Original_File_Path))
                {
                    WorkingIniPath = Decrypt_File(Original_File_Path);
                    DeleteTempFile = true;
                }
                else
                {
                    WorkingIniPath = Original_File_Path;
                    DeleteTempFile = false;
                }

                if (File.Exists(WorkingIniPath))
                {
                    if (Update_Object_Data(WorkingIniPath))
                    {
                        Is_File_Valid = true;
                    }
                    if (DeleteTempFile)
                    {
                        File.Delete(WorkingIniPath);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Within the named section, ID 65535 returns the single byte 0x01 and any other ID returns
        /// the stored frame. An unknown section or ID gets a frame of 256 bytes of 0xFF that
        /// carries the requested ID.
        /// </summary>
        public byte[] Get_Block_Data(UInt16 BlockID, String Section_Name)
        {
            for (int i = 0; i < Sections_Data_List.Count; i++)
            {
                if (Sections_Data_List[i].Section_Name == Section_Name)
                {
                    if (BlockID == 65535)
                    {
                        return (new byte[] { 0x01 });
                    }
                    else
                    {
                        for (int j = 0; j < Sections_Data_List[i].Data_Blocks_List.Count; j++)
                        {
                            if (BlockID == Sections_Data_List[i].Data_Blocks_List[j].Block_ID)
                            {
                                return Sections_Data_List[i].Data_Blocks_List[j].Block_Data_Array;
                            }
                        }
                    }
                }
            }

            // The empty data is 512 hex characters, so the frame is 262 bytes: 0x7B, the ID, a
            // length byte of 0 (256 mod 256), 256 bytes of 0xFF, the checksum and 0x7D.
            return ConvertToDataArray(BlockID, Get_Empty_Block_Data());
        }

        /// <summary>
        /// Returns null rather than an empty list when no section has loaded.
        /// </summary>
        public List<String> Get_Sections_Names_List()
        {
            try
            {
                List<String> User_Sections_List = new List<string>();

                for (int i = 0; i < Sections_Data_List.Count; i++)
                {
                    User_Sections_List.Add(Sections_Data_List[i].Section_Name);
                }

                if (User_Sections_List.Count > 0)
                {
                    return User_Sections_List;
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Uses the same clamp and formula as Section_Data_Object.Calculate_Progress_Percentage; an
        /// unknown section gives 0.
        /// </summary>
        public float Calculate_Progress_Percentage(UInt16 BlockID, String Section_Name)
        {
            for (int i = 0; i < Sections_Data_List.Count; i++)
            {
                if (Sections_Data_List[i].Section_Name == Section_Name)
                {
                    if (BlockID < Sections_Data_List[i].Minimal_Value)
                    {
                        BlockID = Sections_Data_List[i].Minimal_Value;
                    }
                    if (BlockID > Sections_Data_List[i].Maximal_Value)
                    {
                        BlockID = Sections_Data_List[i].Maximal_Value;
                    }

                    return ((float)(Sections_Data_List[i].Maximal_Value - BlockID) * 100) / ((float)(Sections_Data_List[i].Maximal_Value - Sections_Data_List[i].Minimal_Value));
                }
            }

            return 0;
        }

        /// <summary>
        /// Adds every section that Get_Section_Data accepts and reports success if any were added.
        /// An exception stops the loop and returns false, even if some sections were already added.
        /// </summary>
        private bool Update_Object_Data(String Original_File_Path)
        {
            try
            {
                List<String> Sections_List = Get_Sections_List(Original_File_Path);

                if (Sections_List != null && Sections_List.Count > 0)
                {
                    for (int i = 0; i < Sections_List.Count; i++)
                    {
                        Section_Data_Object User_Section_Data = Get_Section_Data(Original_File_Path, Sections_List[i]);

                        if (User_Section_Data != null)
                        {
                            Sections_Data_List.Add(User_Section_Data);
                        }
                    }

                    if (Sections_Data_List.Count > 0)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns null when the section has no keys, or has fewer than two distinct numeric key
        /// values, because Minimal_Value must differ from Maximal_Value.
        /// </summary>
        private Section_Data_Object Get_Section_Data(String INI_Path, String Section_Name)
        {
            Section_Data_Object Temp_Section_Data = new Section_Data_Object(Section_Name);

            List<String> Keys_List = Get_Section_Keys(INI_Path, Section_Name);
            bool Minimal_Value_Set = false;
            String sTemp;
            UInt16 Block_Value;

            if (Keys_List != null && Keys_List.Count > 0)
            {
                // The information block is added before the numbered blocks. An exception here is
                // not caught in this method, so it ends loading in Update_Object_Data.
                Block_Value = 65533; // Prepere_Block_Information

                sTemp = Prepere_Block_Information_Data(Section_Name, INI_Path);

                Temp_Section_Data.Data_Blocks_List.Add(new Block_Data_Object(Block_Value, sTemp, ConvertToDataArray(Block_Value, sTemp)));

                for (int i = 0; i < Keys_List.Count; i++)
                {
                    try
                    {
                        // Non-numeric keys such as Blocks, CRC and HardwareID throw here and are
                        // skipped by the catch below, so only numbered keys become blocks and set
                        // the range. A value that is not valid hex makes ConvertToDataArray throw,
                        // which drops that block too.
                        Block_Value = Convert.ToUInt16(Keys_List[i]);

                        sTemp = IniReadValue(INI_Path, Section_Name, Keys_List[i], "");

                        Temp_Section_Data.Data_Blocks_List.Add(new Block_Data_Object(Block_Value, sTemp, ConvertToDataArray(Block_Value, sTemp)));

                        if (!Minimal_Value_Set)
                        {
                            Temp_Section_Data.Minimal_Value = Block_Value;
                            Temp_Section_Data.Maximal_Value = Block_Value;

                            Minimal_Value_Set = true;
                        }
                        else
                        {
                            if (Block_Value < Temp_Section_Data.Minimal_Value)
                            {
                                Temp_Section_Data.Minimal_Value = Block_Value;
                            }

                            if (Block_Value > Temp_Section_Data.Maximal_Value)
                            {
                                Temp_Section_Data.Maximal_Value = Block_Value;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                if (Temp_Section_Data.Data_Blocks_List.Count > 0 && Temp_Section_Data.Minimal_Value != Temp_Section_Data.Maximal_Value)
                {
                    Temp_Section_Data.Section_Name = Section_Name;

                    return Temp_Section_Data;
                }
            }

            return null;
        }

        /// <summary>
        /// Concatenates the section's Blocks text (up to 4999 characters), its CRC text (up to 9)
        /// and a positive HardwareID written as four hex digits, so 1 becomes 0001; missing entries
        /// add nothing. The result is used as hex data: an odd digit count loses its last digit,
        /// and a non-hex character makes the conversion throw.
        /// </summary>
        private String Prepere_Block_Information_Data(String Section_Name, String IniPath)
        {
            String sTemp = "";
            int Buff_Size = 5000;
            int Buff_Size_CRC = 10;

            StringBuilder temp = new StringBuilder(Buff_Size);
            StringBuilder tempCRC = new StringBuilder(Buff_Size_CRC);

            if (GetPrivateProfileString(Section_Name, "Blocks", "", temp, Buff_Size, IniPath) != 0)
            {
                sTemp += temp.ToString();
            }

            if (GetPrivateProfileString(Section_Name, "CRC", "", tempCRC, Buff_Size_CRC, IniPath) != 0)
            {
                sTemp += tempCRC.ToString();
            }

            int iTemp = GetPrivateProfileInt(Section_Name, "HardwareID", 0, IniPath);

            if (iTemp > 0)
            {
                sTemp += iTemp.ToString("X4");
            }

            return sTemp;
        }

        /// <summary>
        /// The buffer is sized to the file length, which is enough because every name comes from
        /// the file. Names are split on NUL, and the empty strings left by the terminators are
        /// dropped. Returns null when there are no names or on any error.
        /// </summary>
        private List<String> Get_Sections_List(String iniFile)
        {
            try
            {
                List<string> result = new List<string>();

                FileInfo oFileInfo = new FileInfo(iniFile);

                long fileSize = oFileInfo.Length;
                byte[] buffer = new byte[fileSize];

                int bytesRead = GetPrivateProfileSectionNames(buffer, (int)fileSize, iniFile);
                string[] names = System.Text.Encoding.Default.GetString(buffer, 0, bytesRead).Split('\0');

                for (int i = 0; i < names.Length; i++)
                {
                    if (names[i] != "")
                    {
                        result.Add(names[i]);
                    }
                }

                if (result.Count > 0)
                {
                    return result;
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Takes the text before '=' in each key=value entry. An entry without '=' makes Substring
        /// throw, and the whole section then comes back null.
        /// </summary>
        private List<String> Get_Section_Keys(String iniFile, String Section)
        {
            try
            {
                FileInfo oFileInfo = new FileInfo(iniFile);

                long MAX_BUFFER = oFileInfo.Length;
                List<string> result = new List<string>();

                byte[] bytesReturned = new byte[MAX_BUFFER];

                int nSize = GetPrivateProfileSection(Section, bytesReturned, (int)MAX_BUFFER, iniFile);

                string[] temp = System.Text.Encoding.Default.GetString(bytesReturned, 0, nSize).Split('\0');

                for (int i = 0; i < temp.Length; i++)
                {
                    if (temp[i] != "")
                    {
                        result.Add(temp[i].Substring(0, temp[i].IndexOf("=")));
                    }
                }

                if (result.Count > 0)
                {
                    return result;
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Compares only the first four characters of the extension, which include the dot,
        /// ignoring case, so .NCR also counts.
        /// </summary>
        private Boolean Check_If_File_Is_Encrypted(String Original_File_Path)
        {
            if (String.Compare(Path.GetExtension(Original_File_Path), 0, ".ncr", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Decrypts with DES using the same ASCII bytes as both key and IV, writes the text to
        /// TempVersion.INI in the temp folder, and returns that path, or an empty string on any
        /// failure.
        /// </summary>
        private String Decrypt_File(String Original_File_Path)
        {
            try
            {
                string OutputFilename = Path.GetTempPath() + "\\TempVersion.INI";
                string password = "CHANGEME";

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                des.Key = System.Text.Encoding.ASCII.GetBytes(password);
                des.IV = System.Text.Encoding.ASCII.GetBytes(password);

                using FileStream fsread = new FileStream(Original_File_Path, FileMode.Open, FileAccess.Read);
                ICryptoTransform desdecrypt = des.CreateDecryptor();
                using CryptoStream cryptostreamDecr = new CryptoStream(fsread, desdecrypt, CryptoStreamMode.Read);

                using StreamWriter fsDecrypted = new StreamWriter(OutputFilename);
                StreamReader srDecrypted = new StreamReader(cryptostreamDecr);

                fsDecrypted.Write(srDecrypted.ReadToEnd());
                fsDecrypted.Flush();
                fsDecrypted.Close();
                fsread.Close();
                cryptostreamDecr.Close();

                return OutputFilename;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Builds a frame of 0x7B, the block ID as two big-endian bytes, the data length modulo
        /// 256, the data bytes, the sum modulo 256 of every byte after 0x7B, and 0x7D. Block 1 with
        /// "0A0B" gives Total "0001020A0B" and the bytes 7B 00 01 02 0A 0B 18 7D, because 0 + 1 + 2
        /// + 10 + 11 is 0x18.
        /// </summary>
        public byte[] ConvertToDataArray(int Block, String HexData)
        {
            byte[] result = new byte[(HexData.Length / 2) + 6];

            int Position = 0;
            int hex;
            int Sum = 0;
            int Length = HexData.Length / 2;

            String tmp;
            String Lengthh;
            String Total;

            tmp = IntToHex(Block, 4);
            Lengthh = IntToHex(Length % 256, 2);
            Total = tmp + Lengthh + HexData;

            result[0] = 0x7B;

            // Length + 3 counts the two ID bytes and the length byte ahead of the data. An odd
            // trailing hex digit is never read, and a pair that is not hex throws FormatException.
            for (; Position < Length + 3; Position++)
            {
                hex = Convert.ToInt16(Total.Substring(Position * 2, 2), 16);
                result[Position + 1] = (byte)hex;
                Sum = Sum + hex;
            }

            result[Length + 4] = (byte)(Sum % 256);
            result[Length + 5] = 0x7D;

            return result;
        }

        /// <summary>
        /// Produces uppercase hex left-padded with zeros to Digits, so 10 with 4 digits gives 000A;
        /// longer values are not cut.
        /// </summary>
        public String IntToHex(int Value, int Digits)
        {
            String tmp;

            tmp = Value.ToString("X");

            while (tmp.Length < Digits)
            {
                tmp = "0" + tmp;
            }

            return tmp;
        }

        /// <summary>
        /// A missing or empty value, for which the API returns 0, is replaced by the 256-byte block
        /// of 0xFF. Values longer than 599 characters are cut by the 600-character buffer.
        /// </summary>
        private String IniReadValue(String Original_File_Path, String Section, String Key, String Default)
        {
            String sTemp = "";
            StringBuilder temp = new StringBuilder(600);

            int i = GetPrivateProfileString(Section, Key, Default, temp, 600, Original_File_Path);

            if (i != 0)
            {
                sTemp = temp.ToString();
            }
            else
            {
                sTemp = Get_Empty_Block_Data();
            }

            return sTemp;
        }

        /// <summary>
        /// Produces 512 F characters, which ConvertToDataArray turns into 256 bytes of 0xFF.
        /// </summary>
        private String Get_Empty_Block_Data()
        {
            String sTemp = "";

            for (int i = 0; i < 256; i++)
            {
                sTemp = sTemp + "FF";
            }

            return sTemp;
        }
    }
}

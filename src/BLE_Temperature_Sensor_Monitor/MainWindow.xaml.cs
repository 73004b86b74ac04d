/*
 * Runs the window that talks to the gateway over a serial port. A 50 ms dispatcher timer takes the
 * received frames from Enet3_Manager. It passes each one to the message handlers or, during a
 * version upgrade, to the block-request handler, and then writes at most one queued command.
 * Button and sensor-view handlers only build commands and queue them through Send_Command, which
 * drops them while the port is closed. Pending_Command holds the one command waiting for its
 * reply, and the queue moves on only after an ACK, the matching reply type or its last try clears
 * it. Replies update Main_View_Model, whose sensor events can be saved to and loaded from a text
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using BLE_Temperature_Monitor;

namespace BLE_Temperature_Sensor_Monitor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the COM port link to the gateway, its commands queue and
    /// the messages that come back.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Used with 8 data bits, no parity and one stop bit when Connect_Button_Click opens the
        /// port.
        /// </summary>
        private const int Port_Baud_Rate = 115200;
        /// <summary>
        /// This is also the unit of the LED countdowns: each tick takes one off LED_RX_ON_TIMER and
        /// LED_TX_ON_TIMER.
        /// </summary>
        private const int Main_Timer_Interval = 50;                 // ms
        /// <summary>
        /// Compared on every tick with the time since Last_Message_Time. Once no frame has come for
        /// this long, the status turns to not active even though the port is still open.
        /// </summary>
        private const int Communication_Not_Active_Time = 3000;     // ms without messages
        private const int Toast_Show_Time = 4000;                   // ms

        // The reply that ends each command that waits for one; the others end with an ACK frame.
        private static readonly Dictionary<Communication_Messages_Types_Enum, Communication_Messages_Types_Enum> Command_Response_Types =
            new Dictionary<Communication_Messages_Types_Enum, Communication_Messages_Types_Enum>
        {
            { Communication_Messages_Types_Enum.READ_DEVICE_VERSION_MESSAGE, Communication_Messages_Types_Enum.READ_DEVICE_VERSION_MESSAGE_RESPONSE },
            { Communication_Messages_Types_Enum.READ_DEVICE_SETTINGS_MESSAGE, Communication_Messages_Types_Enum.READ_DEVICE_SETTINGS_MESSAGE_RESPONSE },
            { Communication_Messages_Types_Enum.READ_CONNECTED_DEVICES_STATUS_MESSAGE, Communication_Messages_Types_Enum.READ_CONNECTED_DEVICES_STATUS_MESSAGE_RESPONSE },
            { Communication_Messages_Types_Enum.SAVE_DEVICE_SETTINGS_MESSAGE, Communication_Messages_Types_Enum.SAVE_DEVICE_SETTINGS_MESSAGE_RESPONSE },
            { Communication_Messages_Types_Enum.SAVE_SPECIFIC_SENSOR_SETTINGS_MESSAGE, Communication_Messages_Types_Enum.SAVE_SPECIFIC_SENSOR_SETTINGS_MESSAGE_RESPONSE },
            { Communication_Messages_Types_Enum.START_BLUETOOTH_SCAN_MESSAGE, Communication_Messages_Types_Enum.START_BLUETOOTH_SCAN_MESSAGE_RESPONSE },
            { Communication_Messages_Types_Enum.START_AUTOMATIC_SENSORS_STUDY_MESSAGE, Communication_Messages_Types_Enum.START_AUTOMATIC_SENSORS_STUDY_MESSAGE_RESPONSE },
            { Communication_Messages_Types_Enum.CALIBRATE_SENSOR_MESSAGE, Communication_Messages_Types_Enum.CALIBRATE_SENSOR_MESSAGE_RSEPONSE },
            { Communication_Messages_Types_Enum.TURN_OFF_SENSOR_MESSAGE, Communication_Messages_Types_Enum.TURN_OFF_SENSOR_MESSAGE_RSEPONSE },
            { Communication_Messages_Types_Enum.READ_SENSOR_CALIBRATION_VALUES_MESSAGE, Communication_Messages_Types_Enum.READ_SENSOR_CALIBRATION_VALUES_MESSAGE_RSEPONSE },
            { Communication_Messages_Types_Enum.BLINK_SENSOR_LED_MESSAGE, Communication_Messages_Types_Enum.BLINK_SENSOR_LED_MESSAGE_RSEPONSE },
            { Communication_Messages_Types_Enum.DELETE_SENSOR_LOGGER_MESSAGE, Communication_Messages_Types_Enum.DELETE_SENSOR_LOGGER_MESSAGE_RSEPONSE }
        };

        private readonly Main_View_Model View_Model;
        private readonly DispatcherTimer Main_Timer;
        /// <summary>
        /// Send_Command fills it and Process_Commands_Queue takes at most one entry per tick. It is
        /// cleared on connect and on close, so no command from an earlier session is ever sent.
        /// </summary>
        private readonly Queue<Command_Object> Commands_Queue = new Queue<Command_Object>();
        private SerialPort Port_Connection;
        private Version_Upgrade_Manager Upgrade_Manager;
        /// <summary>
        /// The last sent command that waits for a reply. While it is not null, no queued command is
        /// sent; null means the link is free.
        /// </summary>
        private Command_Object Pending_Command;
        /// <summary>
        /// Counts the writes of the current command, the first one included. Process_Commands_Queue
        /// sets it to 0 and Write_Command adds one on each send.
        /// </summary>
        private int Pending_Command_Tries;
        private DateTime Pending_Command_Last_Sent;
        /// <summary>
        /// Time of the last received frame of any kind. It is set to DateTime.MinValue on connect,
        /// so the status reads not active until the first frame arrives.
        /// </summary>
        private DateTime Last_Message_Time;
        /// <summary>
        /// Kept so that the timer calls Set_GUI only when the status changes, not on every tick.
        /// </summary>
        private Set_GUI_Options_Enum Current_GUI_Option;

        public MainWindow()
        {
            InitializeComponent();

            View_Model = new Main_View_Model();
            DataContext = View_Model;

            // Only names that Get_Fixed_Port_Name turns into a non-empty string are offered. The
            // first of them is preselected; if there are none, the selection stays unset.
            foreach (var Port_Name in SerialPort.GetPortNames())
            {
                var Fixed_Port_Name = Global_Functions.Get_Fixed_Port_Name(Port_Name);
                if (Fixed_Port_Name != "")
                {
                    View_Model.Available_Com_Ports.Add(Fixed_Port_Name);
                }
            }
            if (View_Model.Available_Com_Ports.Count > 0)
            {
                View_Model.Selected_Com_Port = View_Model.Available_Com_Ports[0];
            }

            Set_GUI(Set_GUI_Options_Enum.Set_GUI_While_Apllication_Is_Not_Connected_To_Device);

            // The timer runs from construction until the window closes, whether or not a port is
            // open, so the LED indicators keep counting down. A DispatcherTimer ticks on the UI
            // thread, so its handler never runs at the same time as the click handlers, and they
            // share the fields above without locks.
            Main_Timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Main_Timer_Interval) };
            Main_Timer.Tick += Main_Timer_Tick;
            Main_Timer.Start();
        }

        #region GUI_FUNCTIONS

        public void Set_GUI(Set_GUI_Options_Enum Option)
        {
            Current_GUI_Option = Option;
            // Is_Connected is true only in the communication-active state; an open but silent port
            // counts as not connected.
            switch (Option)
            {
                case Set_GUI_Options_Enum.Set_GUI_While_Apllication_Is_Not_Connected_To_Device:
                    View_Model.Is_Connected = false;
                    View_Model.Device_Status_Text = "Device Status: Device Is Disconnected";
                    break;
                case Set_GUI_Options_Enum.Set_GUI_While_Apllication_Is_Connected_To_Device_Communication_Is_Active:
                    View_Model.Is_Connected = true;
                    View_Model.Device_Status_Text = "Device Status: Device Is Connected";
                    break;
                case Set_GUI_Options_Enum.Set_GUI_While_Apllication_Is_Connected_To_Device_Communication_Is_Not_Active:
                    View_Model.Is_Connected = false;
                    View_Model.Device_Status_Text = "Device Status: Port Is Open, No Communication";
                    break;
            }
        }

        private void Show_Toast(string Message, Brush Toast_Brush)
        {
            // Each toast gets its own one-shot timer, whose tick stops it and removes exactly this
            // Item. Toasts shown close together therefore disappear independently, each after
            // Toast_Show_Time.
            var Item = new Toast_Item { Message = Message, Brush = Toast_Brush };
            View_Model.Toasts.Add(Item);

            var Toast_Timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Toast_Show_Time) };
            Toast_Timer.Tick += (s, e) =>
            {
                Toast_Timer.Stop();
                View_Model.Toasts.Remove(Item);
            };
            Toast_Timer.Start();
        }

        #endregion

        #region PORT_FUNCTIONS

        private void Connect_Button_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles: when the port is already open, a click closes it.
            if (View_Model.Is_Port_Open)
            {
                Close_Port();
                return;
            }

            try
            {
                // If opening fails for any reason, Port_Connection is left null and no other state
                // changes, so the window stays disconnected.
                Port_Connection = new SerialPort(View_Model.Selected_Com_Port, Port_Baud_Rate, Parity.None, 8, StopBits.One);
                Port_Connection.Open();
            }
            catch
            {
                Port_Connection = null;
                Show_Toast("Unable To Open Port " + View_Model.Selected_Com_Port, Brushes.OrangeRed);
                return;
            }

            // Starts a new session: the frame engine restarts, leftover commands and any pending
            // wait are dropped, and the live sensor values are reset.
            Enet3_Manager.Start_Enet3_Manager();
            Commands_Queue.Clear();
            Pending_Command = null;
            Last_Message_Time = DateTime.MinValue;
            // Must be set before the Auto_Sync commands below, because Send_Command ignores
            // commands while Is_Port_Open is false.
            View_Model.Is_Port_Open = true;
            foreach (var Sensor in View_Model.Sensors)
            {
                Sensor.Reset_Live_Data();
            }
            Set_GUI(Set_GUI_Options_Enum.Set_GUI_While_Apllication_Is_Connected_To_Device_Communication_Is_Not_Active);

            // All three reads wait for replies. They go out one after another, each only once the
            // previous one is answered or runs out of tries.
            if (View_Model.Auto_Sync)
            {
                Send_Command(Commands_Builder.Get_Read_Version_Command(View_Model.Device_ID));
                Send_Command(Commands_Builder.Get_Read_Device_Settings_Command(View_Model.Device_ID));
                Send_Command(Commands_Builder.Get_Read_Connected_Device_Status_Command(View_Model.Device_ID));
            }
        }

        private void Close_Port()
        {
            try
            {
                // Errors while closing are swallowed, so the state reset below always runs.
                Port_Connection?.Close();
            }
            catch
            {
            }
            Port_Connection = null;
            Commands_Queue.Clear();
            Pending_Command = null;
            // A closed port also ends an upgrade in progress and hides its progress bar.
            if (Enet3_Manager.Process_Version_Upgrade_Protocol)
            {
                Enet3_Manager.Stop_Version_Upgrade();
                View_Model.DFU_Progress_Visibility = Visibility.Collapsed;
            }
            View_Model.Is_Port_Open = false;
            Set_GUI(Set_GUI_Options_Enum.Set_GUI_While_Apllication_Is_Not_Connected_To_Device);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The timer stops first, then the port closes, so no later tick reads from or writes
            // to the link.
            Main_Timer.Stop();
            Close_Port();
        }

        #endregion

        #region COMMUNICATION_FUNCTIONS

        private void Main_Timer_Tick(object sender, EventArgs e)
        {
            // The LED stays lit while its countdown is above zero, and each 50 ms tick takes one
            // off. For example, a countdown of 4 keeps it lit for about 200 ms. This part runs
            // even with the port closed, so the LEDs go dark.
            if (Enet3_Manager.LED_RX_ON_TIMER > 0) Enet3_Manager.LED_RX_ON_TIMER--;
            if (Enet3_Manager.LED_TX_ON_TIMER > 0) Enet3_Manager.LED_TX_ON_TIMER--;
            View_Model.Led_RX_Brush = Enet3_Manager.LED_RX_ON_TIMER > 0 ? Brushes.LimeGreen : Brushes.DimGray;
            View_Model.Led_TX_Brush = Enet3_Manager.LED_TX_ON_TIMER > 0 ? Brushes.OrangeRed : Brushes.DimGray;

            if (!View_Model.Is_Port_Open)
            {
                return;
            }

            // Takes every complete frame available this tick, one per call that returns true. Each
            // frame, ACK and NCK included, counts as activity. In upgrade mode the frames are
            // block requests; otherwise they are replies or events.
            while (Enet3_Manager.Process_Enet_Manager(Port_Connection))
            {
                Last_Message_Time = DateTime.Now;
                if (Enet3_Manager.Process_Version_Upgrade_Protocol)
                {
                    Handle_Block_Request();
                }
                else
                {
                    Handle_Incoming_Message();
                }
            }

            // Runs after the receive loop. A reply received in this tick frees Pending_Command
            // before the queue is checked, so the next command can go out in the same tick.
            Process_Commands_Queue();

            // Example: with the last frame 2.9 s ago the status stays active; at 3.1 s it turns to
            // port open, no communication.
            var Option = (DateTime.Now - Last_Message_Time).TotalMilliseconds < Communication_Not_Active_Time
                ? Set_GUI_Options_Enum.Set_GUI_While_Apllication_Is_Connected_To_Device_Communication_Is_Active
                : Set_GUI_Options_Enum.Set_GUI_While_Apllication_Is_Connected_To_Device_Communication_Is_Not_Active;
            if (Option != Current_GUI_Option)
            {
                Set_GUI(Option);
            }
        }

        private void Send_Command(Command_Object Command)
        {
            // Null commands, which the builders return for null settings, are dropped silently,
            // and so is any command given while the port is closed.
            if (Command != null && View_Model.Is_Port_Open)
            {
                Commands_Queue.Enqueue(Command);
            }
        }

        private void Write_Command(Command_Object Command)
        {
            // Binary commands are framed here with their type byte and View_Model.Device_ID. Text
            // commands already start with the device ID in Command_Data, as in 65,10 for device
            // 65.
            if (Command.Is_Binary_Command)
            {
                Enet3_Manager.Send_Enet3_Binary_Command(Port_Connection, (byte)Command.Command_Type, Command.Binary_Cmd_Data, View_Model.Device_ID, View_Model.Is_Zaltazo_Comm);
            }
            else
            {
                Enet3_Manager.Send_Enet3_Command(Port_Connection, Command.Command_Data, View_Model.Is_Zaltazo_Comm);
            }
            // Counted on every write, the first one included, so the retry check in
            // Process_Commands_Queue compares total sends.
            Pending_Command_Tries++;
            Pending_Command_Last_Sent = DateTime.Now;
        }

        // One command at a time: one that waits for its reply is sent again every Send_Retries_Time_Interval
        // ms, up to Total_Retries_To_Send_Command times, and the commands behind it wait.
        private void Process_Commands_Queue()
        {
            // Example with Total_Retries_To_Send_Command 3 and an interval of 1000 ms: sends at 0,
            // 1000 and 2000 ms raise the tries to 3. At 3000 ms the retry check fails and the
            // toast is shown. The next queued command is then sent in that same tick.
            if (Pending_Command != null)
            {
                if ((DateTime.Now - Pending_Command_Last_Sent).TotalMilliseconds < Pending_Command.Send_Retries_Time_Interval)
                {
                    return;
                }
                if (Pending_Command_Tries < Pending_Command.Total_Retries_To_Send_Command)
                {
                    Write_Command(Pending_Command);
                    return;
                }
                Show_Toast("No Response From Device To " + Pending_Command.Command_Type.ToString(), Brushes.OrangeRed);
                Pending_Command = null;
            }

            // A command that does not wait for a reply is written once and never becomes pending,
            // so the next queued command follows on the next tick.
            if (Commands_Queue.Count > 0)
            {
                var Command = Commands_Queue.Dequeue();
                Pending_Command_Tries = 0;
                Write_Command(Command);
                if (Command.Is_Need_To_Wait_For_Command_Response)
                {
                    Pending_Command = Command;
                }
            }
        }

        private void Handle_Incoming_Message()
        {
            // An ACK clears whatever command is pending, whichever command it answers.
            if (Enet3_Manager.Is_Message_Is_ACK_Message())
            {
                Pending_Command = null;
                return;
            }
            if (Enet3_Manager.Is_Message_Is_NCK_Message())
            {
                // A failed try: the next tick sends the command again, or drops it after its last try.
                Pending_Command_Last_Sent = DateTime.MinValue;
                return;
            }

            // Splits the received data into text fields, with the message type number in
            // Fields[0].
            var Fields = Global_Functions.Get_Fixed_Data_List(Enet3_Manager.Incoming_Data_Buffer, View_Model.Is_Zaltazo_Comm);
            if (Fields == null || Fields.Count == 0)
            {
                return;
            }

            // Any parse below may throw: a non-numeric field, a type above 255 or too few fields.
            // The empty catch drops only that message, and the receive loop goes on with the next
            // one.
            try
            {
                var Message_Type = (Communication_Messages_Types_Enum)Convert.ToByte(Fields[0]);

                // The pending command is cleared as soon as its mapped reply type arrives, before
                // the reply is parsed, so it is not sent again even if parsing fails. A waiting
                // command with no entry in Command_Response_Types, such as the set-to-defaults
                // command, is cleared only by an ACK or by its last try.
                if (Pending_Command != null && Command_Response_Types.TryGetValue(Pending_Command.Command_Type, out var Response_Type) && Response_Type == Message_Type)
                {
                    Pending_Command = null;
                }

                switch (Message_Type)
                {
                    case Communication_Messages_Types_Enum.READ_DEVICE_VERSION_MESSAGE_RESPONSE:
                        View_Model.Device_Version_Text = Global_Functions.Get_Device_Version_As_String(Convert.ToUInt16(Fields[1]));
                        break;

                    case Communication_Messages_Types_Enum.READ_DEVICE_SETTINGS_MESSAGE_RESPONSE:
                        var Settings = new Global_Settings_Object();
                        // The fields, type field included, are joined back into one
                        // comma-separated line for the parser. The settings are applied only when
                        // the parser accepts them.
                        if (Settings.Update_Values_From_String(string.Join(",", Fields)))
                        {
                            View_Model.Apply_Global_Settings(Settings);
                        }
                        break;

                    case Communication_Messages_Types_Enum.READ_CONNECTED_DEVICES_STATUS_MESSAGE_RESPONSE:
                        // Field i + 1 holds the state of sensor i, and only a trimmed 1 counts as
                        // connected. With three fields, sensors 0 and 1 take fields 1 and 2, any
                        // later sensors keep their value, and extra fields are ignored.
                        for (int i = 0; i < View_Model.Sensors.Count && i + 1 < Fields.Count; i++)
                        {
                            View_Model.Sensors[i].Is_Connected_To_Hub = Fields[i + 1].Trim() == "1";
                        }
                        break;

                    case Communication_Messages_Types_Enum.AVDERTISING_DATA_MESSAGE:
                        // Advertising devices are keyed by the field 1 text. A new key adds an
                        // entry; a known key is updated in place with name, RSSI and time of
                        // receipt.
                        var Device = View_Model.Get_Or_Add_Advertising_Device(Fields[1]);
                        Device.Device_Name = Fields[2];
                        Device.RSSI = Fields[3];
                        Device.Last_ADV_Timestamp = Global_Functions.Get_Current_Timestamp_As_String();
                        break;

                    case Communication_Messages_Types_Enum.FINISH_SENSORS_AUTOMATIC_STUDY_EVENT:
                        Show_Toast("Automatic Sensors Study Finished", Brushes.LimeGreen);
                        // Queues a settings read so the view shows what the device holds after the
                        // study.
                        Send_Command(Commands_Builder.Get_Read_Device_Settings_Command(View_Model.Device_ID));
                        break;

                    case Communication_Messages_Types_Enum.SENSOR_CONNECTED_EVENT_MESSAGE:
                    case Communication_Messages_Types_Enum.SENSOR_DISCONNECTED_EVENT_MESSAGE:
                    case Communication_Messages_Types_Enum.SENSOR_VALUES_PERIODIC_REPORT_MESSAGE:
                    case Communication_Messages_Types_Enum.SENSOR_LOGGER_DATA_MESSAGE:
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_UPDATE_SETTINGS_IN_SENSOR_MESSAGE:
                    case Communication_Messages_Types_Enum.ERROR_UPDATE_SETTINGS_IN_SENSOR_MESSAGE:
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_UPDATE_CALIBRATION_SAMPLE_IN_SENSOR_MESSAGE:
                    case Communication_Messages_Types_Enum.ERROR_UPDATE_CALIBRATION_SAMPLE_IN_SENSOR_MESSAGE:
                    case Communication_Messages_Types_Enum.SENSOR_CALIBRATION_VALUES_MESSAGE:
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_START_BLINKING_IN_SENSOR_LED_MESSAGE:
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_DELETE_SENSOR_LOGGER_MESSAGE:
                    case Communication_Messages_Types_Enum.SUCCSESSFULLY_TURN_OFF_SENSOR_MESSAGE:
                    case Communication_Messages_Types_Enum.SENSOR_LOW_BATTERY_EVENT_MESSAGE:
                        // All of these carry the sensor MAC in field 1 and are handled per sensor.
                        Handle_Sensor_Message(Message_Type, Fields);
                        break;
                }
            }
            catch
            {
            }
        }

        // Each sensor message adds a row to the Events of the sensor that holds its MAC; a MAC that no
        // sensor holds drops the message.
        private void Handle_Sensor_Message(Communication_Messages_Types_Enum Message_Type, List<string> Fields)
        {
            var Sensor = View_Model.Get_Sensor_By_MAC(Fields[1]);
            if (Sensor == null)
            {
                return;
            }

            // If the switch below throws, for example on a short field list or a non-numeric
            // field, the event is left out because the Add at the end is skipped.
            var Event = new Sensor_Event_Object { Event_Type = Message_Type, MAC = Fields[1] };
            switch (Message_Type)
            {
                case Communication_Messages_Types_Enum.SENSOR_VALUES_PERIODIC_REPORT_MESSAGE:
                case Communication_Messages_Types_Enum.SENSOR_LOGGER_DATA_MESSAGE:
                    Event.Temperature = Fields[2];
                    Event.Humidity = Fields[3];
                    Event.Battery_Voltage = Fields[4];
                    Event.TimeStamp = Fields[5];
                    Event.Refernce_Number = Fields[6];
                    Event.Version = Fields[7];
                    Event.RSSI = Fields[8];
                    // Only periodic reports change the live values. Each logger record is instead
                    // answered with a logger ACK command that carries its reference number and
                    // timestamp.
                    if (Message_Type == Communication_Messages_Types_Enum.SENSOR_VALUES_PERIODIC_REPORT_MESSAGE)
                    {
                        Sensor.Temperature = Event.Temperature;
                        Sensor.Humidity = Event.Humidity;
                        Sensor.Battery_Voltage = Event.Battery_Voltage;
                        Sensor.RSSI = Event.RSSI;
                        Sensor.Try_To_Update_Errors_Counter(Event.Refernce_Number);
                    }
                    else
                    {
                        Send_Command(Commands_Builder.Get_Logger_ACK_Command(View_Model.Device_ID, Event.MAC,
                            Convert.ToUInt16(Event.Refernce_Number), Convert.ToUInt32(Event.TimeStamp)));
                    }
                    break;

                case Communication_Messages_Types_Enum.SENSOR_CONNECTED_EVENT_MESSAGE:
                    Sensor.Is_Connected = true;
                    break;

                case Communication_Messages_Types_Enum.SENSOR_DISCONNECTED_EVENT_MESSAGE:
                    Sensor.Is_Connected = false;
                    break;

                case Communication_Messages_Types_Enum.SENSOR_CALIBRATION_VALUES_MESSAGE:
                    // The four levels arrive in tenths: a field of 255 becomes 25.5.
                    Sensor.Calibration_Bitmask = Convert.ToByte(Fields[2]);
                    Sensor.Calibration_TimeStamp = Global_Functions.Get_Date_Time_From_Seconds_Since_2010(Convert.ToUInt32(Fields[3]));
                    Sensor.Temperature_Calibration_Level_Lowest = Convert.ToDecimal(Fields[4]) / 10;
                    Sensor.Temperature_Calibration_Level_Higest = Convert.ToDecimal(Fields[5]) / 10;
                    Sensor.Humidity_Calibration_Level_Lowest = Convert.ToDecimal(Fields[6]) / 10;
                    Sensor.Humidity_Calibration_Level_Higest = Convert.ToDecimal(Fields[7]) / 10;
                    Event.Calibration_Status = Sensor.Calibration_Bitmask;
                    break;
            }
            Sensor.Events.Add(Event);
        }

        #endregion

        #region SENSORS_COMMANDS

        /// <summary>
        /// Sensor detail views raise these handlers; each one only queues the matching command
        /// built from the sensor's settings or MAC.
        /// </summary>
        private void Sensor_Detail_Need_To_Send_Sensor_Settings(object sender, Sensor_Data_View_Model Sensor)
        {
            Send_Command(Commands_Builder.Get_Save_Specific_Sensor_Settings_Command(View_Model.Device_ID, Sensor.Get_Settings_Obj()));
        }

        private void Sensor_Detail_Need_To_Turn_Off_Sensor(object sender, Sensor_Data_View_Model Sensor)
        {
            Send_Command(Commands_Builder.Get_Turn_Off_The_Sensor_Command(View_Model.Device_ID, Sensor.MAC_Text));
        }

        private void Sensor_Detail_Need_To_Read_Sensor_Calibration_Values(object sender, Sensor_Data_View_Model Sensor)
        {
            Send_Command(Commands_Builder.Get_Read_Sensor_Calibration_Values_Command(View_Model.Device_ID, Sensor.MAC_Text));
        }

        private void Sensor_Detail_Need_To_Blink_Sensor_LED(object sender, Sensor_Data_View_Model Sensor)
        {
            Send_Command(Commands_Builder.Get_Blink_Sensor_LED_Command(View_Model.Device_ID, Sensor.MAC_Text));
        }

        private void Sensor_Detail_Need_To_Delete_Sensor_Logger(object sender, Sensor_Data_View_Model Sensor)
        {
            Send_Command(Commands_Builder.Get_Delete_Sensor_Logger_Command(View_Model.Device_ID, Sensor.MAC_Text));
        }

        private void Sensor_Detail_Need_To_Calibrate_Sensor(object sender, Tuple<Sensor_Data_View_Model, Calibration_Sample_Type_Enum> Request)
        {
            // Item2, a Calibration_Sample_Type_Enum, is passed on to build the calibration object
            // of the Item1 sensor.
            Send_Command(Commands_Builder.Get_Calibrate_Sensor_Command(View_Model.Device_ID, Request.Item1.Get_Calibration_Object(Request.Item2)));
        }

        #endregion

        #region EVENTS_LOG

        private void Save_Events_Log_Click(object sender, RoutedEventArgs e)
        {
            var Dialog = new Microsoft.Win32.SaveFileDialog { Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*" };
            if (Dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // Writes one line per event, sensor by sensor in View_Model.Sensors order. Each
                // line is tagged with the sensor ID that Load_Events_Log_Click uses to put the
                // event back.
                var Lines = new List<string>();
                foreach (var Sensor in View_Model.Sensors)
                {
                    foreach (var Event in Sensor.Events)
                    {
                        Lines.Add(Global_Functions.Get_Sensor_Event_As_String(Sensor.Sensor_ID, Event));
                    }
                }
                File.WriteAllLines(Dialog.FileName, Lines);
            }
            catch
            {
                // A failure anywhere in building or writing the lines ends in this toast.
                Show_Toast("Unable To Save " + Dialog.FileName, Brushes.OrangeRed);
            }
        }

        private void Load_Events_Log_Click(object sender, RoutedEventArgs e)
        {
            var Dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*" };
            if (Dialog.ShowDialog(this) != true)
            {
                return;
            }

            try
            {
                // Loaded events are added after each sensor's existing ones. Lines that do not
                // parse, and IDs that match no known sensor, are skipped. An exception stops the
                // load, but events added before it stay.
                foreach (var Line in File.ReadAllLines(Dialog.FileName))
                {
                    byte Sensor_ID = 0;
                    Sensor_Event_Object Event = null;
                    if (Global_Functions.Get_Sensor_Event_From_String(Line, ref Sensor_ID, ref Event))
                    {
                        View_Model.Get_Sensor_By_ID(Sensor_ID)?.Events.Add(Event);
                    }
                }
            }
            catch
            {
                Show_Toast("Unable To Load " + Dialog.FileName, Brushes.OrangeRed);
            }
        }

        #endregion

        #region VERSION_UPGRADE

        private void Open_Version_File_Click(object sender, RoutedEventArgs e)
        {
            var Dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Version Files (*.ini;*.ncr)|*.ini;*.ncr" };
            if (Dialog.ShowDialog(this) != true)
            {
                return;
            }

            // The current Upgrade_Manager and version list are replaced only when the new file is
            // valid.
            var Manager = new Version_Upgrade_Manager(Dialog.FileName);
            if (!Manager.Is_File_Valid)
            {
                Show_Toast("Version File Is Not Valid", Brushes.OrangeRed);
                return;
            }

            Upgrade_Manager = Manager;
            View_Model.Available_Versions.Clear();
            foreach (var Section_Name in Manager.Get_Sections_Names_List())
            {
                View_Model.Available_Versions.Add(Section_Name);
            }
            // The first section of the file is preselected.
            View_Model.Selected_Version = View_Model.Available_Versions[0];
        }

        private void Start_Upgrade_Click(object sender, RoutedEventArgs e)
        {
            // Needs an open port, a loaded version file and a chosen version; if any of these is
            // missing, the same toast is shown.
            if (!View_Model.Is_Port_Open || Upgrade_Manager == null || string.IsNullOrEmpty(View_Model.Selected_Version))
            {
                Show_Toast("Open A Version File And Choose A Version", Brushes.OrangeRed);
                return;
            }

            // The start command is only queued, but upgrade mode switches on at once. From the
            // next tick, every received frame goes to Handle_Block_Request instead of
            // Handle_Incoming_Message.
            Send_Command(Commands_Builder.Get_Start_DFU_Command(View_Model.Device_ID));
            Enet3_Manager.Start_Version_Upgrade();
            View_Model.DFU_Progress_Percent = 0;
            View_Model.DFU_Progress_Visibility = Visibility.Visible;
        }

        // In upgrade mode each message is the device's block request '{' BlockID-high BlockID-low '}'.
        private void Handle_Block_Request()
        {
            var Request = Enet3_Manager.Incoming_Data_Buffer;
            // The block number is big-endian: bytes 0x01 and 0x02 give 1 * 256 + 2 = 258.
            UInt16 Block_ID = (UInt16)(Request[1] * 256 + Request[2]);

            // The requested block's data is sent first; then progress is updated and the link
            // state is reset for the next request.
            Enet3_Manager.Send_Version_Upgrade_Array(Upgrade_Manager.Get_Block_Data(Block_ID, View_Model.Selected_Version), Port_Connection);
            View_Model.DFU_Progress_Percent = Upgrade_Manager.Calculate_Progress_Percentage(Block_ID, View_Model.Selected_Version);
            Enet3_Manager.Reset_Communication();

            // Block 65535 is still answered with its data above, and after that it ends upgrade
            // mode.
            if (Block_ID == 65535)
            {
                Enet3_Manager.Stop_Version_Upgrade();
                View_Model.DFU_Progress_Visibility = Visibility.Collapsed;
                Show_Toast("Version Upgrade Finished", Brushes.LimeGreen);
            }
        }

        #endregion

        #region GATEWAY_COMMANDS

        private void Read_Version_Click(object sender, RoutedEventArgs e)
        {
            Send_Command(Commands_Builder.Get_Read_Version_Command(View_Model.Device_ID));
        }

        private void Read_Settings_Click(object sender, RoutedEventArgs e)
        {
            Send_Command(Commands_Builder.Get_Read_Device_Settings_Command(View_Model.Device_ID));
        }

        private void Save_Settings_Click(object sender, RoutedEventArgs e)
        {
            Send_Command(Commands_Builder.Get_Save_Device_Settings_Command(View_Model.Device_ID, View_Model.Get_Global_Settings()));
        }

        private void Set_Defaults_Click(object sender, RoutedEventArgs e)
        {
            // The read is queued behind the reset to defaults, so it runs once that command is
            // answered or runs out of tries, and shows the new values.
            Send_Command(Commands_Builder.Get_Set_Settings_To_Default_Values_Command(View_Model.Device_ID));
            Send_Command(Commands_Builder.Get_Read_Device_Settings_Command(View_Model.Device_ID));
        }

        private void Read_Connected_Status_Click(object sender, RoutedEventArgs e)
        {
            Send_Command(Commands_Builder.Get_Read_Connected_Device_Status_Command(View_Model.Device_ID));
        }

        private void Start_Bluetooth_Scan_Click(object sender, RoutedEventArgs e)
        {
            Send_Command(Commands_Builder.Get_Start_Bluetooth_Scan_Command(View_Model.Device_ID));
        }

        private void Start_Auto_Study_Click(object sender, RoutedEventArgs e)
        {
            Send_Command(Commands_Builder.Get_Start_Auto_Study_Sensors_Command(View_Model.Device_ID, View_Model.Get_Auto_Study_Settings()));
        }

        private void Reset_Device_Click(object sender, RoutedEventArgs e)
        {
            // This command does not wait for a reply, so the queue moves on right after it is
            // written.
            Send_Command(Commands_Builder.Get_Prefrom_Reset_To_Device_Command(View_Model.Device_ID));
        }

        #endregion
    }
}

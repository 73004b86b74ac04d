/*
 * Shows the sensor held in DataContext and keeps the event grid and trend chart following that
 * sensor's Events collection. The buttons do no device work: each handler raises one of the public
 * events with the sensor for the owner to act on, and calibration events also carry a level. When
 * DataContext changes, the collection handler moves from the old sensor to the new one, so only
 * the shown sensor's changes reach the chart and grid.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BLE_Temperature_Monitor;

namespace BLE_Temperature_Sensor_Monitor.Views
{
    //The selected-sensor detail panel: status row, send/read commands, and the action log.
    public partial class SensorDetailControl : UserControl
    {
        //Commands for the selected sensor - handled by whoever owns this panel.
        public event EventHandler<Sensor_Data_View_Model>? Need_To_Send_Sensor_Settings;
        public event EventHandler<Sensor_Data_View_Model>? Need_To_Turn_Off_Sensor;
        public event EventHandler<Sensor_Data_View_Model>? Need_To_Read_Sensor_Calibration_Values;
        public event EventHandler<Sensor_Data_View_Model>? Need_To_Blink_Sensor_LED;
        public event EventHandler<Sensor_Data_View_Model>? Need_To_Delete_Sensor_Logger;

        /// <summary>
        /// Item1 is the sensor and Item2 the level: Reset_Calibration from Reset
        /// ALL, or the byte held in a Save button's Tag.
        /// </summary>
        public event EventHandler<Tuple<Sensor_Data_View_Model, Calibration_Sample_Type_Enum>>? Need_To_Calibrate_Sensor;

        //The sensor shown by this panel.
        private Sensor_Data_View_Model? Current_Sensor => this.DataContext as Sensor_Data_View_Model;

        public SensorDetailControl()
        {
            InitializeComponent();

            //Live-update the action log as new events arrive for whichever sensor is selected.
            this.DataContextChanged += ( _, _ ) =>
            {
                // Unhooking first keeps the old sensor's Events from holding this panel and
                // redrawing its chart. If DataContext becomes null or is not a sensor, only the
                // unhook runs and the chart keeps its last content.
                if( _subscribedSensor != null )
                    _subscribedSensor.Events.CollectionChanged -= this.Events_CollectionChanged;

                _subscribedSensor = this.DataContext as Sensor_Data_View_Model;

                if( _subscribedSensor != null )
                    _subscribedSensor.Events.CollectionChanged += this.Events_CollectionChanged;

                // Redraws at once for the newly shown sensor, without waiting for its next event.
                if( this.Trend_Chart != null && _subscribedSensor != null )
                    this.Trend_Chart.Update_Chart(_subscribedSensor.Events);
            };
        }

        //Which sensor's Events collection we are currently subscribed to (for the unhook above).
        Sensor_Data_View_Model? _subscribedSensor;


        /// <summary>
        /// Each add, remove or reset queues its own redraw over the whole collection, so a burst of
        /// ten events queues ten Update_Chart calls. The lambda reads _subscribedSensor when it
        /// runs, so it draws whichever sensor is shown by then.
        /// </summary>
        private void Events_CollectionChanged( object? sender, NotifyCollectionChangedEventArgs e )
        {
            //Defer at Background priority so the UI thread processes any queued input
            //before re-rendering the chart.
            Dispatcher.BeginInvoke( () =>
            {
                if( this.Trend_Chart != null && _subscribedSensor != null )
                    this.Trend_Chart.Update_Chart(_subscribedSensor.Events);

                this.Scroll_Events_To_End_If_Enabled();
            }, DispatcherPriority.Background );
        }


        //Jumps to the newest entry (only if "Auto Scroll" is on).
        private void Events_Grid_IsVisibleChanged( object? sender, DependencyPropertyChangedEventArgs e )
        {
            // NewValue is the new IsVisible value, so this scrolls only when the grid becomes
            // visible and not when it is hidden.
            if( (bool) e.NewValue )
                this.Scroll_Events_To_End_If_Enabled();
        }

        private void Scroll_Events_To_End_If_Enabled()
        {
            // Current_Sensor and _subscribedSensor both follow DataContext and are normally the
            // same object. An empty log has no last row, because Count - 1 would be -1.
            if( this.Current_Sensor == null || ! this.Current_Sensor.Auto_Scroll_Events || this.Events_Grid == null
                || _subscribedSensor == null || _subscribedSensor.Events.Count == 0 )
                return;

            Dispatcher.BeginInvoke( () =>
            {
                // Count is read when the queued call runs, so a row added after queuing is the one
                // scrolled to.
                try { this.Events_Grid.ScrollIntoView( _subscribedSensor.Events[ _subscribedSensor.Events.Count - 1 ] ); }
                catch { }   //Sensor changed or the collection shrank - harmless, just don't scroll
            }, DispatcherPriority.Background );
        }

        /// <summary>
        /// Only Checked is wired, so turning Auto Scroll on jumps to the newest entry, while
        /// turning it off leaves the grid where it is.
        /// </summary>
        private void Auto_Scroll_Checked( object sender, RoutedEventArgs e )
        {
            this.Scroll_Events_To_End_If_Enabled();
        }


        /// <summary>
        /// This handler and the four after it raise their event only when DataContext is a
        /// Sensor_Data_View_Model. With no subscriber, a click has no effect.
        /// </summary>
        private void Send_Sensor_Settings_Click( object sender, RoutedEventArgs e )
        {
            if( this.Current_Sensor != null )
                this.Need_To_Send_Sensor_Settings?.Invoke( this, this.Current_Sensor );
        }

        private void Turn_Off_Sensor_Click( object sender, RoutedEventArgs e )
        {
            if( this.Current_Sensor != null )
                this.Need_To_Turn_Off_Sensor?.Invoke( this, this.Current_Sensor );
        }

        private void Read_Calibration_Click( object sender, RoutedEventArgs e )
        {
            if( this.Current_Sensor != null )
                this.Need_To_Read_Sensor_Calibration_Values?.Invoke( this, this.Current_Sensor );
        }

        private void Blink_LED_Click( object sender, RoutedEventArgs e )
        {
            if( this.Current_Sensor != null )
                this.Need_To_Blink_Sensor_LED?.Invoke( this, this.Current_Sensor );
        }

        private void Delete_Logger_Click( object sender, RoutedEventArgs e )
        {
            if( this.Current_Sensor != null )
                this.Need_To_Delete_Sensor_Logger?.Invoke( this, this.Current_Sensor );
        }



        //"Reset ALL" = calibrate level 0 = erase every calibration value on this sensor.
        private void Reset_Calibration_Click( object sender, RoutedEventArgs e )
        {
            if( this.Current_Sensor != null )
                this.Need_To_Calibrate_Sensor?.Invoke(this, new Tuple<Sensor_Data_View_Model, Calibration_Sample_Type_Enum>( this.Current_Sensor, Calibration_Sample_Type_Enum.Reset_Calibration ) );
        }

        //Each calibration level's "Save" button: Tag holds the level -> that sensor's calibration command.
        private void Save_Calibration_Level_Click( object sender, RoutedEventArgs e )
        {
            if( this.Current_Sensor == null )
                return;

            // The XAML Tags are the strings 1 to 4, so the Save beside
            // Temperature_Calibration_Level_Higest sends level 2. Convert.ToByte turns a null Tag
            // into 0 and throws on text that is not a number from 0 to 255.
            Calibration_Sample_Type_Enum Level = (Calibration_Sample_Type_Enum) Convert.ToByte( (sender as Button)?.Tag );
            this.Need_To_Calibrate_Sensor?.Invoke( this, new Tuple<Sensor_Data_View_Model, Calibration_Sample_Type_Enum>( this.Current_Sensor, Level ) );
        }



        //Double-click the status widget to toggle the calibration levels between preset values and zero.
        private void Calibration_Status_Widget_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // The first click of a pair is ignored, and so is a triple click, whose ClickCount is
            // 3.
            if( e.ClickCount != 2 || this.Current_Sensor == null )
                return;

            // Only the lowest temperature level picks the direction, whatever the other three
            // hold. For example, levels 0, 84.7, 0, 0 become the preset set, while levels 5, 0, 0,
            // 0 all become 0.
            if( this.Current_Sensor.Temperature_Calibration_Level_Lowest == 0 )
            {
                this.Current_Sensor.Temperature_Calibration_Level_Lowest = -39.3M;
                this.Current_Sensor.Temperature_Calibration_Level_Higest =  84.7M;
                this.Current_Sensor.Humidity_Calibration_Level_Higest    = 98.3M;
                this.Current_Sensor.Humidity_Calibration_Level_Lowest    = 0.1M;
            }
            else
            {
                this.Current_Sensor.Temperature_Calibration_Level_Lowest = 0;
                this.Current_Sensor.Temperature_Calibration_Level_Higest = 0;
                this.Current_Sensor.Humidity_Calibration_Level_Higest    = 0;
                this.Current_Sensor.Humidity_Calibration_Level_Lowest    = 0;
            }
        }



        //MAC byte boxes: Ctrl+V with an address on the clipboard fills all 6 boxes.
        private void MAC_Byte_PreviewKeyDown( object sender, KeyEventArgs e )
        {
            // The modifiers are masked with Control alone, so Ctrl+Shift+V also triggers this
            // paste.
            if( e.Key != Key.V || ( Keyboard.Modifiers & ModifierKeys.Control ) != ModifierKeys.Control )
                return;

            if( this.Current_Sensor == null )
                return;

            try
            {
                // Clipboard.GetText can throw while another process has the clipboard open. The
                // catch below then returns with the key unhandled.
                String? Captured_Clipboard_Text = Clipboard.GetText();
                if( String.IsNullOrEmpty( Captured_Clipboard_Text ) )
                    return;

                Byte[] parsed = new Byte[ 6 ];
                // The result is used only when the parser returns true, so a failed parse leaves
                // all six MAC bytes as they were.
                if( Global_Functions.Get_Fixed_MAC_Addres_From_User_Input_String( Captured_Clipboard_Text, ref parsed ) )
                {
                    this.Current_Sensor.MAC_B0 = parsed[ 0 ];
                    this.Current_Sensor.MAC_B1 = parsed[ 1 ];
                    this.Current_Sensor.MAC_B2 = parsed[ 2 ];
                    this.Current_Sensor.MAC_B3 = parsed[ 3 ];
                    this.Current_Sensor.MAC_B4 = parsed[ 4 ];
                    this.Current_Sensor.MAC_B5 = parsed[ 5 ];
                    // Handling the key only after a full parse stops the focused box from also
                    // pasting the raw text into itself. When parsing fails, the TextBox pastes
                    // normally.
                    e.Handled = true;
                }
            }
            catch { }   //Couldn't read clipboard - ignore
        }
    }
}

/*
 * Draws one sensor's calibration state as four LEDs and a status line, using the
 * Calibration_Bitmask and Calibration_TimeStamp dependency properties. A change to either one goes
 * through On_State_Changed into Update_Visual_State, which repaints every LED and both text blocks
 * from the current values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BLE_Temperature_Sensor_Monitor.Views
{
    //Compact traffic-light style status for one sensor's calibration state.
    //Calibration_Bitmask bits: bit0 Temp-Lo - bit1 Temp-Hi - bit2 Hum-Lo - bit3 Hum-Hi.
    //Calibration_TimeStamp is shown only when fully calibrated and the stamp is neither empty nor "0".
    public partial class CalibrationStatusWidget : UserControl
    {
        /// <summary>
        /// A default value raises no change callback, so the constructor paints once itself,
        /// showing all LEDs off and NOT CALIBRATED for the default mask of 0.
        /// </summary>
        public static readonly DependencyProperty Calibration_BitmaskProperty =
            DependencyProperty.Register( nameof( Calibration_Bitmask ), typeof( Byte ), typeof( CalibrationStatusWidget ),
                                         new PropertyMetadata( (Byte) 0, On_State_Changed ) );

        public static readonly DependencyProperty Calibration_TimeStampProperty =
            DependencyProperty.Register( nameof( Calibration_TimeStamp ), typeof( String ), typeof( CalibrationStatusWidget ),
                                         new PropertyMetadata( "", On_State_Changed ) );

        public Byte Calibration_Bitmask
        {
            get => (Byte) ( (Byte) GetValue( Calibration_BitmaskProperty ) & 0x0f );   //Only the low 4 bits mean anything - ignore stray high bits
            set => SetValue( Calibration_BitmaskProperty, (Byte) ( value & 0x0f ) );
        }

        public String? Calibration_TimeStamp
        {
            get => (String?) GetValue( Calibration_TimeStampProperty );
            set => SetValue( Calibration_TimeStampProperty, value );
        }





        private static readonly Brush On_Fill        = new SolidColorBrush( Color.FromRgb( 60, 230, 110 ) );
        private static readonly Brush On_Border      = new SolidColorBrush( Color.FromRgb( 140, 255, 170 ) );
        private static readonly Brush Off_Fill       = new SolidColorBrush( Color.FromRgb( 55, 55, 55 ) );
        private static readonly Brush Off_Border     = new SolidColorBrush( Color.FromRgb( 140, 140, 150 ) );

        private static readonly Brush Good_Brush     = new SolidColorBrush( Color.FromRgb( 60, 230, 110 ) );
        private static readonly Brush Bad_Brush      = new SolidColorBrush( Color.FromRgb( 230, 90, 90 ) );


        /// <summary>
        /// All four bits are needed: 0x0F reads CALIBRATED, while 0x07 with three levels still
        /// reads NOT CALIBRATED. Because the getter masks, a stored 0x1F also counts as 0x0F.
        /// </summary>
        public Boolean Is_Fully_Calibrated => ( this.Calibration_Bitmask & 0x0f ) == 0x0f;




        public CalibrationStatusWidget()
        {
            InitializeComponent();
            this.Update_Visual_State();
        }


        private static void On_State_Changed( DependencyObject D, DependencyPropertyChangedEventArgs E )
             => ( (CalibrationStatusWidget) D ).Update_Visual_State();


        private void Update_Visual_State()
        {
            if( this.Temperature_Low_LED == null )
                return;   //Visual tree not built yet

            // Each LED tests one bit, so mask 0x05 lights Temp-Lo and Hum-Lo. In the XAML the LEDs
            // sit in the order Temp-Hi, Temp-Lo, Hum-Hi, Hum-Lo, which is not bit order.
            this.Set_LED( this.Temperature_Low_LED,  (this.Calibration_Bitmask & 0x01) != 0 );
            this.Set_LED( this.Temperature_High_LED, (this.Calibration_Bitmask & 0x02) != 0 );
            this.Set_LED( this.Humidity_Low_LED,     (this.Calibration_Bitmask & 0x04) != 0 );
            this.Set_LED( this.Humidity_High_LED,    (this.Calibration_Bitmask & 0x08) != 0 );

            if( this.Is_Fully_Calibrated )
            {
                this.Status_Text_Block.Text = "CALIBRATED";
                this.Status_Text_Block.Foreground = Good_Brush;
                Boolean Has_Stamp = ! String.IsNullOrEmpty( this.Calibration_TimeStamp ) && this.Calibration_TimeStamp != "0";
                this.Stamp_Text_Block.Visibility  = Has_Stamp ? Visibility.Visible : Visibility.Collapsed;
                // The ! only silences the null check, since Has_Stamp already proves the stamp is
                // not null.
                this.Stamp_Text_Block.Text        = Has_Stamp ? this.Calibration_TimeStamp! : "";
            }
            else
            {
                this.Status_Text_Block.Text = "NOT CALIBRATED";
                this.Status_Text_Block.Foreground = Bad_Brush;
                // Clearing the stamp on every not-calibrated repaint keeps an earlier stamp from
                // lingering after a bit is cleared.
                this.Stamp_Text_Block.Visibility  = Visibility.Collapsed;
                this.Stamp_Text_Block.Text = "";
            }
        }


        /// <summary>
        /// Fill and border always switch together. The brushes are static and shared by every
        /// widget.
        /// </summary>
        private void Set_LED( Border LED, Boolean On )
        {
            LED.Background  = On ? On_Fill   : Off_Fill;
            LED.BorderBrush = On ? On_Border : Off_Border;
        }
    }
}

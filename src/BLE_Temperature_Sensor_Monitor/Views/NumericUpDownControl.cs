/*
 * Holds a decimal Value shared by the text box, the arrow buttons and a two-way binding, and keeps
 * the box showing it with DecimalPlaces digits. Typed text becomes Value only when focus leaves or
 * Return is pressed. The arrows step by Increment, and both paths go through the Value setter,
 * which clamps to Minimum and Maximum. Every change of Value rewrites the text through
 * On_Value_Changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BLE_Temperature_Sensor_Monitor.Views
{
    //Small value box with an up/down arrow pair in one control.
    public partial class NumericUpDownControl : UserControl
    {
        public NumericUpDownControl()
        {
            InitializeComponent();
            // The default Value of 0 raises no change callback, so the first text is written here.
            // With DecimalPlaces 1, 0 shows as 0.0.
            this.Loaded += ( s, e ) => this.Part_TextBox.Text = this.Value.ToString( "F" + this.DecimalPlaces );
        }


        //Binds two-way by default.
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register( nameof( Value ), typeof( Decimal ), typeof( NumericUpDownControl ),
                                         new FrameworkPropertyMetadata( Decimal.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, On_Value_Changed ) );

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register( nameof( Minimum ), typeof( Decimal ), typeof( NumericUpDownControl ), new PropertyMetadata( Decimal.Zero ) );

        /// <summary>
        /// The ceiling is 100 wherever no Maximum is set.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register( nameof( Maximum ), typeof( Decimal ), typeof( NumericUpDownControl ), new PropertyMetadata( 100M ) );

        public static readonly DependencyProperty IncrementProperty =
            DependencyProperty.Register( nameof( Increment ), typeof( Decimal ), typeof( NumericUpDownControl ), new PropertyMetadata( Decimal.One ) );

        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register( nameof( DecimalPlaces ), typeof( Int32 ), typeof( NumericUpDownControl ), new PropertyMetadata( 0 ) );

        public Decimal Value
        {
            get => (Decimal) this.GetValue( ValueProperty );
            set => this.SetValue( ValueProperty, this.Clamp( value ) );
        }

        public Decimal Minimum
        {
            get => (Decimal) this.GetValue( MinimumProperty );
            set => this.SetValue( MinimumProperty, value );
        }

        public Decimal Maximum
        {
            get => (Decimal) this.GetValue( MaximumProperty );
            set => this.SetValue( MaximumProperty, value );
        }

        public Decimal Increment
        {
            get => (Decimal) this.GetValue( IncrementProperty );
            set => this.SetValue( IncrementProperty, value );
        }

        public Int32 DecimalPlaces
        {
            get => (Int32) this.GetValue( DecimalPlacesProperty );
            set => this.SetValue( DecimalPlacesProperty, value );
        }




        /// <summary>
        /// With Minimum -40 and Maximum 100, -45 returns -40, 120 returns 100 and 37.5 returns
        /// 37.5.
        /// </summary>
        private Decimal Clamp( Decimal Value_In )
        {
            if( Value_In < this.Minimum ) return this.Minimum;
            if( Value_In > this.Maximum ) return this.Maximum;
            return Value_In;
        }



        private static void On_Value_Changed( DependencyObject D, DependencyPropertyChangedEventArgs E )
        {
            NumericUpDownControl C = (NumericUpDownControl) D;
            if( C.Part_TextBox != null )
                C.Part_TextBox.Text = ( (Decimal) E.NewValue ).ToString( "F" + C.DecimalPlaces );
        }


        private void Part_TextBox_LostFocus( object sender, RoutedEventArgs e ) => this.Commit_Text();

        private void Part_TextBox_KeyDown( object sender, KeyEventArgs e )
        {
            if( e.Key == Key.Return )
                this.Commit_Text();
        }


        private void Commit_Text()
        {
            // TryParse follows the current culture. Text that does not parse leaves Value
            // unchanged, and a typed 120 becomes 100.
            if( Decimal.TryParse( this.Part_TextBox.Text, out Decimal Result ) )
                this.Value = Result;

            // Retyping the current value, such as 5 when Value is 5.0, fires no callback, so this
            // line restores 5.0. Bad text such as abc returns to the last Value.
            this.Part_TextBox.Text = this.Value.ToString( "F" + this.DecimalPlaces );
        }


        /// <summary>
        /// A held RepeatButton keeps raising Click, so 84.7 with Increment 0.1 steps to 84.8, then
        /// 84.9. At Maximum the value stays where it is.
        /// </summary>
        private void Up_Button_Click( object sender, RoutedEventArgs e )
        {
            this.Value = this.Clamp( this.Value + this.Increment );
        }


        private void Down_Button_Click( object sender, RoutedEventArgs e )
        {
            this.Value = this.Clamp( this.Value - this.Increment );
        }
    }
}

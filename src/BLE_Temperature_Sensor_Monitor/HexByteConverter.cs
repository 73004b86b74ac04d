/*
 * WPF value converter that shows a byte as two uppercase hex digits and parses edited hex text
 * back into a byte.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace BLE_Temperature_Sensor_Monitor
{
    public class HexByteConverter : IValueConverter
    {
        /// <summary>
        /// Values that Convert.ToByte rejects, such as 300 or non-numeric text, show as 00.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                byte b = System.Convert.ToByte(value);
                return b.ToString("X2"); // ex. 0A
            }
            catch
            {
                return "00";
            }
        }

        /// <summary>
        /// Text above FF, or text that is not hex, returns UnsetValue, so the binding leaves the
        /// source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return System.Convert.ToByte((string)value, 16);
            }
            catch
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }
    }
}

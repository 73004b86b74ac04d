/*
 * Draws temperature and humidity from a stored list of sensor events as two polylines, each scaled
 * on its own, with min/max labels, three gridlines and footer timestamps. Update_Chart copies the
 * events and calls Redraw. A container resize redraws from the same stored list, while a checkbox
 * change only toggles the visibility of elements already drawn. Redraw parses each event's text
 * values and skips any that fail, so a series can have fewer points than there are events. Any
 * exception inside Redraw is caught and ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BLE_Temperature_Sensor_Monitor.Views
{
    public partial class TrendChartControl : UserControl
    {
        /// <summary>
        /// Holds the events from the last Update_Chart call so that a resize can redraw without new
        /// data; it starts empty and is never set to null.
        /// </summary>
        private List<BLE_Temperature_Monitor.Sensor_Event_Object> _lastEvents = new List<BLE_Temperature_Monitor.Sensor_Event_Object>();

        public TrendChartControl()
        {
            InitializeComponent();
        }

        public void Update_Chart(IEnumerable<BLE_Temperature_Monitor.Sensor_Event_Object> Events)
        {
            // A null argument becomes an empty list; ToList takes a snapshot, so later changes to
            // the caller's sequence do not reach Redraw.
            _lastEvents = Events?.ToList() ?? new List<BLE_Temperature_Monitor.Sensor_Event_Object>();
            Redraw();
        }

        private void Series_Visibility_Changed(object sender, RoutedEventArgs e)
        {
            Apply_Series_Visibility();
        }

        private void Apply_Series_Visibility()
        {
            // Does nothing until the line element exists; a missing checkbox counts as checked, so
            // its series stays visible.
            if (Temperature_Line == null) return;
            bool ShowTemp = Show_Temperature_CheckBox == null || Show_Temperature_CheckBox.IsChecked == true;
            bool ShowHum = Show_Humidity_CheckBox == null || Show_Humidity_CheckBox.IsChecked == true;

            var TempVis = ShowTemp ? Visibility.Visible : Visibility.Collapsed;
            var HumVis = ShowHum ? Visibility.Visible : Visibility.Collapsed;

            Temperature_Line.Visibility = TempVis;
            Temp_Max_Text.Visibility = TempVis;
            Temp_Min_Text.Visibility = TempVis;

            Humidity_Line.Visibility = HumVis;
            Hum_Max_Text.Visibility = HumVis;
            Hum_Min_Text.Visibility = HumVis;
        }

        private void Plot_Container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Redraw();
        }

        private void Redraw()
        {
            try
            {
                double Width = Plot_Container.ActualWidth;
                double Height = Plot_Container.ActualHeight;

                // Clear old gridlines
                Gridlines_Panel.Children.Clear();

                // Parse values
                List<double> TemperatureValues = new List<double>();
                List<double> HumidityValues = new List<double>();

                foreach (var ev in _lastEvents)
                {
                    double Temp, Hum;
                    // With InvariantCulture, "21.5" parses regardless of the PC locale; a failed
                    // parse drops only that value, which can leave the two series with different
                    // lengths.
                    bool TempOk = double.TryParse(ev.Temperature, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Temp);
                    bool HumOk = double.TryParse(ev.Humidity, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Hum);
                    if (TempOk) TemperatureValues.Add(Temp);
                    if (HumOk) HumidityValues.Add(Hum);
                }

                bool HasData = TemperatureValues.Count > 0 || HumidityValues.Count > 0;
                No_Data_Text.Visibility = HasData ? Visibility.Collapsed : Visibility.Visible;

                // Normalize each series independently (different units)
                Temperature_Line.Points = Build_Points(TemperatureValues, Width, Height);
                Humidity_Line.Points = Build_Points(HumidityValues, Width, Height);

                // Min/Max labels per series
                Set_Axis_Text(Temp_Max_Text, Temp_Min_Text, TemperatureValues, "° ");
                Set_Axis_Text(Hum_Max_Text, Hum_Min_Text, HumidityValues, "% ");

                // Draw horizontal gridlines (4 sections)
                if (Height > 0)
                {
                    Draw_Gridlines(Width, Height);
                }

                // Footer labels
                if (_lastEvents.Count > 0)
                {
                    // Labels the first stored event as oldest and the last as newest, so the
                    // footer depends on the order the caller supplies.
                    Oldest_Time_Text.Text = _lastEvents[0].Event_DateTime.ToString("dd/MM HH:mm:ss");
                    Newest_Time_Text.Text = _lastEvents[_lastEvents.Count - 1].Event_DateTime.ToString("dd/MM HH:mm:ss");
                }
                else
                {
                    Oldest_Time_Text.Text = "";
                    Newest_Time_Text.Text = "";
                }
                // For example, 1 event gives "1 point" and 0 gives "0 points".
                Point_Count_Text.Text = _lastEvents.Count.ToString() + " point" + (_lastEvents.Count == 1 ? "" : "s");
                
                // Make sure visibility is consistent with checkboxes
                Apply_Series_Visibility();
            }
            catch { }
        }

        private PointCollection Build_Points(List<double> Values, double Width, double Height)
        {
            PointCollection Points = new PointCollection();
            // Also returns an empty collection before layout, while ActualWidth or ActualHeight is
            // still 0.
            if (Values.Count == 0 || Width <= 0 || Height <= 0) return Points;

            double Minimum = Values.Min();
            double Maximum = Values.Max();
            double Range = Maximum - Minimum;
            // When all values are equal, every Normalized value is 0, so the series draws flat
            // along the bottom of the usable area.
            if (Range < 0.0001) Range = 1.0; // Avoid division by zero

            // Reserve top/bottom padding so points don’t hit the edges
            double Vertical_Padding = Height * 0.08;
            double Usable_Height = Height - (Vertical_Padding * 2);

            // For example, a width of 300 with 4 values gives a step of 100, so x is 0, 100, 200
            // and 300; a single value is centred at Width/2.
            double Step_X = Values.Count > 1 ? Width / (Values.Count - 1) : 0;

            for (int i = 0; i < Values.Count; i++)
            {
                double x = Values.Count > 1 ? (i * Step_X) : (Width / 2.0);
                double Normalized = (Values[i] - Minimum) / Range; // 0..1
                // For example, with Height 100 the padding is 8 and the usable height is 84, so
                // the minimum maps to y=92 and the maximum to y=8.
                double y = Vertical_Padding + (Usable_Height * (1.0 - Normalized)); // Invert Y
                Points.Add(new Point(x, y));
            }

            return Points;
        }

        private void Set_Axis_Text(TextBlock MaxLabel, TextBlock MinLabel, List<double> Values, string Suffix)
        {
            if (Values.Count == 0)
            {
                MaxLabel.Text = "--";
                MinLabel.Text = "--";
                return;
            }
            // "0.0" formats with the current culture, so 21.46 becomes "21.5"; the suffix carries
            // its own trailing space.
            MaxLabel.Text = Values.Max().ToString("0.0") + Suffix;
            MinLabel.Text = Values.Min().ToString("0.0") + Suffix;
        }

        private void Draw_Gridlines(double Width, double Height)
        {
            // 3 horizontal section lines (divides plot into 4 rows)
            for (int i = 1; i <= 3; i++)
            {
                // Divides the full height rather than the padded area; for Height 200 the lines
                // sit at y = 50, 100 and 150.
                double y = (Height * i) / 4.0;
                // A new brush is made for each line: white at alpha 40 of 255.
                Line GridLine = new Line
                {
                    X1 = 0,
                    Y1 = y,
                    X2 = Width,
                    Y2 = y,
                    Stroke = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255)),
                    StrokeThickness = 1
                };
                Gridlines_Panel.Children.Add(GridLine);
            }
        }
    }
}

/*
 * Lists the calibration sample kinds as byte codes, with zero meaning a calibration reset.
 */
namespace BLE_Temperature_Monitor
{
    public enum Calibration_Sample_Type_Enum : byte
    {
        Reset_Calibration = 0,  // reset in the sensor Calibration
        Temperature_Lowest_Value = 1,
        Temperature_Higest_Value = 2,
        Humidity_Lowest_Value = 3,
        Humidity_Higest_Value = 4
    }
}

namespace BLE_Temperature_Monitor
{
    // Defines the order of columns in the main sensor periodic report grid
    public enum Sensor_Periodic_Report_Grid_Columns_Enum
    {
        Col_PC_TimeStamp,
        Col_Message_Type,
        Col_MAC,
        Col_Temperature,
        Col_Humidity,
        Col_Battery_Voltage,
        Col_Sensor_TimeStamp,
        Col_Sensor_Reference_Number,
        Col_Sensor_Version,
        Col_RSSI,
        Col_Event_Data
    }
}

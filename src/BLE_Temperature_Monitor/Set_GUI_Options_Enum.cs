/*
 * Lists the three GUI states, which depend on whether a device is connected and whether
 * communication is active.
 */
namespace BLE_Temperature_Monitor
{
    public enum Set_GUI_Options_Enum
    {
        Set_GUI_While_Apllication_Is_Not_Connected_To_Device = 0,
        Set_GUI_While_Apllication_Is_Connected_To_Device_Communication_Is_Active = 1,
        Set_GUI_While_Apllication_Is_Connected_To_Device_Communication_Is_Not_Active = 2
    }
}

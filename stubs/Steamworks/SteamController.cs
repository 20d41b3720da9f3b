// Stand-in for the Steamworks SteamController: the store client's controller input (action sets,
// digital and analog actions, connected controllers). No client runs here, so it cannot be set up,
// no controller is connected and every action reads as released.
namespace Steamworks
{
    public static class Constants
    {
        public const int STEAM_CONTROLLER_MAX_COUNT = 16;
    }

    public struct ControllerHandle_t
    {
    }

    public struct ControllerActionSetHandle_t
    {
    }

    public struct ControllerDigitalActionHandle_t
    {
    }

    public struct ControllerAnalogActionHandle_t
    {
    }

    public struct ControllerDigitalActionData_t
    {
        public byte bState;
    }

    public struct ControllerAnalogActionData_t
    {
        public float x;
        public float y;
    }

    public static class SteamController
    {
        public static bool Init()
        {
            return false;
        }

        public static bool Shutdown()
        {
            return false;
        }

        /// <summary>Fills the array with the connected controllers; returns how many: none here.</summary>
        public static int GetConnectedControllers(ControllerHandle_t[] handlesOut)
        {
            return 0;
        }

        public static ControllerActionSetHandle_t GetActionSetHandle(string pszActionSetName)
        {
            return new ControllerActionSetHandle_t();
        }

        public static void ActivateActionSet(ControllerHandle_t controllerHandle, ControllerActionSetHandle_t actionSetHandle)
        {
        }

        public static ControllerDigitalActionHandle_t GetDigitalActionHandle(string pszActionName)
        {
            return new ControllerDigitalActionHandle_t();
        }

        public static ControllerAnalogActionHandle_t GetAnalogActionHandle(string pszActionName)
        {
            return new ControllerAnalogActionHandle_t();
        }

        public static ControllerDigitalActionData_t GetDigitalActionData(ControllerHandle_t controllerHandle, ControllerDigitalActionHandle_t digitalActionHandle)
        {
            return new ControllerDigitalActionData_t();
        }

        public static ControllerAnalogActionData_t GetAnalogActionData(ControllerHandle_t controllerHandle, ControllerAnalogActionHandle_t analogActionHandle)
        {
            return new ControllerAnalogActionData_t();
        }

        public static void TriggerVibration(ControllerHandle_t controllerHandle, ushort usLeftSpeed, ushort usRightSpeed)
        {
        }
    }
}

// Stand-in for the headset SDK: the hand controllers and the camera rig.
using HVRCORE;
using UnityEngine;

public static class HVRController
{
    public static IController m_LeftController;
    public static IController m_RightController;
    // The pointer's reach.
    public static float m_DefaultDistance = 10;
    public static float m_ObjForwardDir;
}

namespace HVRCORE
{
    public enum ButtonType
    {
        Touchpad,
        Trigger,
        Back,
    }

    public interface IController
    {
        bool IsAvailable();
        int GetBatteryLevel();
        bool GetButtonDown(ButtonType button);
        bool GetButtonUp(ButtonType button);
    }

    public static class HVRLayoutCore
    {
        public static Transform m_CamCtrObj;
    }

    // A controller whose state the host sets; a press or a release is seen during the next frame only.
    public class HandController : IController
    {
        readonly int[] downFrame = { -1, -1, -1 }, upFrame = { -1, -1, -1 };
        public bool available = true;
        public int batteryLevel = 100;

        public bool IsAvailable() { return available; }
        public int GetBatteryLevel() { return batteryLevel; }
        public bool GetButtonDown(ButtonType button) { return downFrame[(int)button] == Time.frameCount; }
        public bool GetButtonUp(ButtonType button) { return upFrame[(int)button] == Time.frameCount; }

        public void Press(ButtonType button) { downFrame[(int)button] = Time.frameCount + 1; }
        public void Release(ButtonType button) { upFrame[(int)button] = Time.frameCount + 1; }
    }
}

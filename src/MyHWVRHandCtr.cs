/*
 * Exposes the right hand controller of the headset SDK as static button queries for the current
 * frame. Every query checks IsAvailable first, which covers both a missing controller and one the
 * SDK reports as unavailable. Callers get false in those cases instead of a null dereference.
 */
using HVRCORE;

/// <summary>
/// The right hand controller's state in this frame; false when it is missing or unavailable.
/// </summary>
public static class MyHWVRHandCtr
{
    static IController Controller
    {
        get { return HVRController.m_RightController; }
    }

    public static bool IsAvailable
    {
        get { return Controller != null && Controller.IsAvailable(); }
    }

    public static bool IsTouchpadPressDown { get { return IsAvailable && Controller.GetButtonDown(ButtonType.Touchpad); } }
    public static bool IsTouchpadPressUp { get { return IsAvailable && Controller.GetButtonUp(ButtonType.Touchpad); } }
    public static bool IsTriggerPressDown { get { return IsAvailable && Controller.GetButtonDown(ButtonType.Trigger); } }
    public static bool IsTriggerPressUp { get { return IsAvailable && Controller.GetButtonUp(ButtonType.Trigger); } }
    public static bool IsBackPressUp { get { return IsAvailable && Controller.GetButtonUp(ButtonType.Back); } }
}

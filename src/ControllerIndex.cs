/// <summary>
/// Identifies a hand controller, right or left, or NONE for neither.
/// </summary>
public enum ControllerIndex
{
    NONE,
    RIGHT_CONTROLLER,
    LEFT_CONTROLLER
}

/*
 * Names four key states: down, up, pressed and released.
 */
namespace HVRCORE
{
    internal enum KeyStatus
    {
        KeyDown,
        KeyUp,
        KeyPressed,
        KeyRelease,
    }
}

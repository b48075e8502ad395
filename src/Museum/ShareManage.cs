/*
 * Holds an Inspector reference to a ScreenShot component and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Museum
{
    public class ShareManage : MonoBehaviour
    {
        public ScreenShot screenShot;
    }
}

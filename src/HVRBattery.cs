/*
 * Shows a controller's battery charge by enabling one of its "levelN" children. Each frame it
 * resolves the left or right controller, reads the battery percentage and maps it to a bucket. It
 * rebuilds the visible child only when the bucket changes.
 */
using UnityEngine;
using UnityEngine.UI;
using HVRCORE;

public class HVRBattery : MonoBehaviour
{
    /// <summary>
    /// Starts at -1 so that the first valid reading always differs and updates the display.
    /// </summary>
    private int m_LastBatteryLevel = -1;
    private IController m_Controller;

    public ControllerIndex controllerIndex;

    // Update is called once per frame
    void Update()
    {
        // The controller is looked up again every frame until the lookup returns a non-null one.
        if(m_Controller == null)
        {
            if (controllerIndex == ControllerIndex.LEFT_CONTROLLER)
            {
                m_Controller = HVRController.m_LeftController;
            }
            else
            {
                m_Controller = HVRController.m_RightController;
            }
        }
        if ( m_Controller == null || ! m_Controller.IsAvailable())
        {
            return;
        }
        // Buckets 0–3. For example, 100 gives 99/25 = 3, 76 gives 3, 75 gives 74/25 = 2, and 1 or
        // 0 gives 0.
        int level = Mathf.Max(m_Controller.GetBatteryLevel()-1, 0) / 25;
        if (m_LastBatteryLevel != level)
        {
            m_LastBatteryLevel = level;
            BatteryLevel(level);
        }
    }

    /// <summary>
    ///  Shows only the child "level" + batteryLevel and hides the other level children.
    /// </summary>
    /// <param name="batteryLevel"></param>
    private void BatteryLevel(int batteryLevel)
    {
        // Every child must be named "level0" to "level{n-1}"; otherwise Find returns null and the
        // call throws.
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            if (i == batteryLevel)
            {
                transform.Find("level"+i).gameObject.SetActive(true);
            }
            else
            {
                transform.Find("level" + i).gameObject.SetActive(false);
            }
        }
    }
}

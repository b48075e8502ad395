using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This class allows us to test the raycast functionality in the UnityEditor
/// This is the class whose settings whould be changed to support PC input of your target VR platform
/// </summary>
public abstract class HVRRaycasterBase : BaseRaycaster
{
    private Ray lastRay;
    public GameObject rayObject = null;
    public float maxPointerDistance;
    
    public Ray GetLastRay ()
    {
        return lastRay;
    }

    protected override void Start ()
    {
    }
    
    public Ray GetRay ()
    {
        maxPointerDistance = HVRController.m_DefaultDistance;
        //if on android
        if (Application.platform == RuntimePlatform.Android)
        {
            if (rayObject == null)
            {
                return new Ray();
            }
            lastRay = new Ray(rayObject.transform.position + HVRController.m_ObjForwardDir * rayObject.transform.forward, rayObject.transform.forward);
        }
        //if in the Windows editor
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            lastRay = Camera.allCameras[0].ScreenPointToRay(Input.mousePosition);
        }

        return lastRay;
    }
}

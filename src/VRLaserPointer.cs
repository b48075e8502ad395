using UnityEngine;

/// <summary>
/// The controller's pointer: while isShowLiner, casts a ray along the controller's forward each frame.
/// </summary>
public class VRLaserPointer : MonoBehaviour
{
    public static bool isShowLiner = true;
    public static bool isHitAny;
    public static RaycastHit hit;

    public GameObject liner;

    void Update()
    {
        liner.SetActive(isShowLiner);
        // Off while a teleport is aimed, so the touchpad's release reaches DisableTeleport.
        isHitAny = isShowLiner && Physics.Raycast(transform.position, transform.forward, out hit, HVRController.m_DefaultDistance);
    }
}

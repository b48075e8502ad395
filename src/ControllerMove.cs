/*
 * Drives VR controller input each frame. When the laser pointer hits something, the pointer marker
 * follows the hit point and a touchpad press passes the hit to InputClick.TotalClick. When nothing
 * is hit, touchpad press and release switch parabola teleporting on and off and hide or show the
 * laser line. The back button opens a quit panel, whose confirm and cancel objects are handled by
 * name through the uiClickSth event.
 */
using UnityEngine;
using Museum;

public class ControllerMove : MonoBehaviour
{

    public Transform pointTran;
    public Transform gameRayOri;
    public MyParabola myMoveParabola;
    public GameObject quitUI;
    void OnEnable()
    {
        InputClick.uiClickSth += UiClickSth;
    }


    void OnDisable()
    {
        InputClick.uiClickSth -= UiClickSth;
    }

    void UiClickSth(RaycastHit hit)
    {
        string name = hit.transform.name;

        if (name == "ConfrimQuit")
        {
            Application.Quit();
        }
        else if (name == "CancelQuit")
        {

            quitUI.SetActive(false);
        }
    }
    void Start()
    {
        Vector3 camCtrScale = HVRCORE.HVRLayoutCore.m_CamCtrObj.localScale;
        // Forcing the z scale to 1 keeps the quit panel's depth offset unscaled once it becomes a
        // child of the camera controller.
        camCtrScale.z = 1;

        HVRCORE.HVRLayoutCore.m_CamCtrObj.localScale = camCtrScale;
        // Assigning transform.parent keeps the world position, so the panel's old local offset is
        // saved here and reapplied after reparenting.
        Vector3 quitUIPos = quitUI.transform.localPosition;
        quitUI.transform.parent = HVRCORE.HVRLayoutCore.m_CamCtrObj;
        quitUI.transform.localPosition = quitUIPos;
        quitUI.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (VRLaserPointer.isHitAny)
        {
            RaycastHit hit = VRLaserPointer.hit;
            pointTran.position = hit.point;

            if (MyHWVRHandCtr.IsTouchpadPressDown)
            {
                InputClick.TotalClick(hit);
            }
        }
        else if (myMoveParabola != null)
        {
            if (MyHWVRHandCtr.IsTouchpadPressDown)
            {
                this.myMoveParabola.EnableTeleport();
                VRLaserPointer.isShowLiner = false;
                quitUI.SetActive(false);
            }

            if (MyHWVRHandCtr.IsTouchpadPressUp)
            {
                this.myMoveParabola.DisableTeleport();
                VRLaserPointer.isShowLiner = true;


            }
        }

        // Checked outside both branches, so the back button opens the quit panel whether or not
        // the laser hits anything.
        if (MyHWVRHandCtr.IsBackPressUp)
        {
            quitUI.SetActive(true);
        }
    }


}

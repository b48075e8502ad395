/*
 * Shows where a teleport will land and moves the player there when aiming ends. While aiming,
 * Update works out how long a throw along this transform's forward at speed takes to fall to the
 * player's height, and places the mark at that horizontal distance. DisableTeleport moves the
 * player only if the mark is showing. It offsets by the eye's local x and z, so the viewer rather
 * than the rig's origin lands on the mark.
 */
using UnityEngine;

/// <summary>
/// Teleport aim: an arc thrown from this transform along its forward lands on the floor at the player's height.
/// </summary>
public class MyParabola : MonoBehaviour
{
    public Transform player;
    public Transform eye;
    public GameObject landingMark;
    public float speed = 8f;
    const float gravity = 9.8f;
    bool isAiming;

    void Start()
    {
        landingMark.SetActive(false);
    }

    void Update()
    {
        if (!isAiming)
        {
            return;
        }
        Vector3 v = transform.forward * speed;
        float drop = transform.position.y - player.position.y;
        // This is the positive root of drop + v.y·t − g·t²/2 = 0. For example, aiming flat (v.y =
        // 0) from 1 above the player gives t = √19.6 / 9.8 ≈ 0.45, so the mark is about 8 × 0.45 ≈
        // 3.6 ahead. Max(…, 0) keeps Sqrt off negative values when the start is below the player
        // and the arc never comes back down.
        float t = (v.y + Mathf.Sqrt(Mathf.Max(v.y * v.y + 2 * gravity * drop, 0))) / gravity;
        landingMark.transform.position = new Vector3(transform.position.x + v.x * t, player.position.y, transform.position.z + v.z * t);
        landingMark.SetActive(true);
    }

    public void EnableTeleport()
    {
        isAiming = true;
    }

    public void DisableTeleport()
    {
        isAiming = false;
        if (landingMark.activeSelf)
        {
            player.position = landingMark.transform.position + new Vector3(-eye.localPosition.x, 0, -eye.localPosition.z);
        }
        landingMark.SetActive(false);
    }
}

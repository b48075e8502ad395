/*
 * Declares an event-system handler that receives hover calls with pointer event data.
 */
using HVR.Extras;
using UnityEngine;
using UnityEngine.EventSystems;

public interface IHVRHoverHandle : IEventSystemHandler
{
    void OnHvrPointerHover(PointerEventData eventData);
}

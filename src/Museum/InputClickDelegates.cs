/*
 * Declares three delegate types for click handlers, each receiving the RaycastHit of what was
 * clicked.
 */
using HVR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Museum
{
    public delegate void ClickSth(RaycastHit hit);
    public delegate void UIClickSth(RaycastHit hit);

    /// <summary>
    /// 点击时 执行的事件
    /// </summary>
    public delegate void ClickSthNoMoved(RaycastHit hit);
}

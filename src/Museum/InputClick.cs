/*
 * Fans one raycast hit out to three static delegate slots, so any number of listeners can
 * subscribe with += and each gets the hit once per TotalClick call.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Museum
{
    public class InputClick : MonoBehaviour
    {
        public static ClickSthNoMoved clickSthNoMoved;  //点击事件（射线碰撞到gameobject）
        public static ClickSth clickSth;    //点击事件
        public static UIClickSth uiClickSth; //射线碰撞到ui事件监听

        /// <summary>
        /// Each slot is null-checked because invoking a delegate with no subscribers throws; the
        /// order is clickSthNoMoved, then clickSth, then uiClickSth.
        /// </summary>
        public static void TotalClick(RaycastHit hit)
        {
            if (clickSthNoMoved != null)
            {
                clickSthNoMoved(hit);
            }

            if (clickSth != null)
            {
                clickSth(hit);
            }

            if (uiClickSth != null)
            {
                uiClickSth(hit);
            }

        }
    }
}

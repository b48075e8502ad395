/*
 * Shows or hides an assigned loading panel, starting it hidden in Awake; every call does nothing
 * when no panel is assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Museum
{
    public class LoadingUI : MonoBehaviour
    {
        public GameObject loading2DUI;

        private void Awake()
        {
            if (loading2DUI != null)
            {
                loading2DUI.SetActive(false);
            }
        }

        public void SetLoading2DUI(bool b = true)
        {
            if (loading2DUI != null)
            {
                loading2DUI.SetActive(b);
            }
        }
    }
}

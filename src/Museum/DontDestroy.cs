/*
 * Keeps one instance of this object alive across scene loads and shows short or lasting messages
 * on its panel. Awake keeps the first instance, destroys the whole object of any later copy, and
 * marks the survivor DontDestroyOnLoad; other scripts reach it through Inst. ShowMesg replaces the
 * text, appends the numeric error code when it is not None, and hides the panel after two seconds
 * unless isKeep. Any hide still pending is cancelled first, so an earlier message's timer cannot
 * close a newer one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Museum
{
    /// <summary>
    /// Kept across scenes: the logged-in user and the message panel.
    /// </summary>
    public class DontDestroy : MonoBehaviour
    {
        public static DontDestroy Inst;
        public bool isLocalUserData;
        public GameObject mesgUI;
        public Text mesgText;
        string userName;
        string session;

        private void Awake()
        {
            if (Inst != null && Inst != this)
            {
                Destroy(gameObject);
                // Returning here keeps the duplicate from overwriting Inst and from hiding the
                // surviving instance's panel.
                return;
            }
            Inst = this;
            DontDestroyOnLoad(gameObject);
            mesgUI.SetActive(false);
        }

        public void SetUserData(string userName, string session)
        {
            this.userName = userName;
            this.session = session;
        }

        /// <summary>
        /// 显示提示信息，isKeep为false时2秒后隐藏
        /// </summary>
        public void ShowMesg(string mesg, bool isKeep, ErrorCode errorCode)
        {
            CancelInvoke("HideMesg");
            mesgText.text = errorCode == ErrorCode.None ? mesg : mesg + "(" + (int)errorCode + ")";
            mesgUI.SetActive(true);
            if (!isKeep)
            {
                Invoke("HideMesg", 2f);
            }
        }

        public void ShowInetMesg(ErrorCode errorCode)
        {
            string mesg;
            if (errorCode >= ErrorCode.Net_)
            {
                mesg = "网络异常，请检查网络";
            }
            else if (errorCode >= ErrorCode.Local_)
            {
                mesg = "本地资源异常";
            }
            else
            {
                mesg = "系统异常";
            }
            ShowMesg(mesg, false, errorCode);
        }

        public void ShowInetMesgKeep(string mesg)
        {
            ShowMesg(mesg, true, ErrorCode.None);
        }

        void HideMesg()
        {
            mesgUI.SetActive(false);
        }
    }
}

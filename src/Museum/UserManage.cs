/*
 * Drives the login and registration panels. It validates fields with regular expressions when
 * editing ends, posts forms to a web API with UnityWebRequest, parses the JSON replies with
 * LitJson, and maps server error codes to on-screen messages through DontDestroy.Inst. Awake
 * reloads saved credentials from PlayerPrefs, and Start then validates and submits them
 * automatically. A successful login saves the username and encrypted password and loads the
 * Davinci scene. Registration takes two steps: a verification request must succeed, which sets
 * isVerifyCodeRight and starts a 60-second resend countdown, before the submit button sends the
 * full registration.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Museum
{
    public class UserManage : MonoBehaviour
    {
        [Header("正在登录")]
        public GameObject loggingIn;
        public Button infoFeedBack;

        [Header("登录")]
        public GameObject loginUI;
        public InputField userName;
        public GameObject userNameTips;
        public InputField passWord;
        public Button showPW;
        public Text showPWText;
        public GameObject passWordTips;
        public Button loginBtn;
        public Button registrationBtn;
        /// <summary>
        /// Validation results for the login fields, written by OnUserName and OnPassWord;
        /// OnLoginConfirm sends a request only when both are true.
        /// </summary>
        bool isUserNameMatch;
        bool isPassWordMatch;
        /// <summary>
        /// Whether the password field currently shows plain text; toggled by OnShowPassWord.
        /// </summary>
        bool isShowPW;

        /// <summary>
        /// PlayerPrefs keys for the saved credentials; CheckLocalUserData, SaveUserData and Logout
        /// all use these same two keys.
        /// </summary>
        const string idKey = "UserID";
        const string pwKey = "UserPW";


        [Header("注册")]
        public GameObject registUI;
        public InputField registNam;
        public InputField registPW;
        public InputField registPhone;
        public InputField registVerify;
        public Button registVerifyBtn;
        public Text registVerifyText;
        public Button registSubmitBtn;
        public Button backToLoginBtn;
        public GameObject registNamTips;
        public GameObject registPwTips;
        public GameObject registPhoneTips;
        /// <summary>
        /// Set only from the state field of a verification reply; OnRegistSubmitBtn refuses to
        /// submit while it is false.
        /// </summary>
        bool isVerifyCodeRight;
        /// <summary>
        /// Validation results for the three registration fields; all three must be true before a
        /// verification code is requested.
        /// </summary>
        bool isRegistPhoneMatch;
        bool isRegistPwMatch;
        bool isRegistNamMatch;

        private void Awake()
        {
            // Awake runs before Start, so the saved credentials are already in the input fields
            // and the flag on DontDestroy.Inst is set when Start reads it.
            DontDestroy.Inst.isLocalUserData = CheckLocalUserData();
        }

        private void Start()
        {
            var b = DontDestroy.Inst.isLocalUserData;
            loggingIn.SetActive(b);
            // InitLogin resets the match flags to false, so it must run before the validators
            // below.
            InitLogin();
            InitRegister();
            infoFeedBack.onClick.AddListener(() => { GameTools.TurnInfoFeedback(); });

            if (b)
            {
                // The text was set in Awake, before the onEndEdit listeners existed, so the
                // validators are called directly to set the match flags before the automatic login
                // attempt; if the saved values fail, OnLoginConfirm only shows the tips.
                OnUserName(userName.text);
                OnPassWord(passWord.text);
                OnLoginConfirm();
            }
        }

        /// <summary>
        /// Shows or hides the logging-in overlay; IEnumLogin also calls this to reflect the login
        /// outcome.
        /// </summary>
        public void SetLoggingIn(bool isOpen)
        {
            loggingIn.SetActive(isOpen);
        }

        #region - login -

        /// <summary>
        /// 初始化登录界面
        /// </summary>
        private void InitLogin()
        {
            isUserNameMatch = false;
            isPassWordMatch = false;
            isShowPW = false;
            // The label names the action the button will take, so SHOW appears while the password
            // is hidden.
            showPWText.text = "SHOW";

            // onEndEdit fires when the user leaves the field, so validation and tips update then,
            // not on every keystroke.
            userName.onEndEdit.AddListener(OnUserName);
            passWord.onEndEdit.AddListener(OnPassWord);
            loginBtn.onClick.AddListener(OnLoginConfirm);
            registrationBtn.onClick.AddListener(OnRegistration);
            showPW.onClick.AddListener(OnShowPassWord);

            userNameTips.SetActive(false);
            passWordTips.SetActive(false);
        }

        private void OnUserName(string value)
        {
            // A letter followed by 1 to 16 letters, digits or underscores, so 2 to 17 characters
            // in total: "ab" passes, while "a" and "1ab" fail.
            var match = @"^[a-zA-Z][a-zA-Z0-9_]{1,16}$";
            Regex r = new Regex(match);
            isUserNameMatch = r.IsMatch(value);
            userNameTips.SetActive(!isUserNameMatch);
        }

        private void OnPassWord(string value)
        {
            // Needs 6 to 22 characters, each a letter, a digit or one of @ ! # $ % ^ & * . ~; a
            // value with a space or only five characters fails.
            var match = @"^[\@A-Za-z0-9\!\#\$\%\^\&\*\.\~]{6,22}$";
            Regex r = new Regex(match);
            isPassWordMatch = r.IsMatch(value);
            passWordTips.SetActive(!isPassWordMatch);
        }

        private void OnShowPassWord()
        {
            isShowPW = !isShowPW;
            showPWText.text = isShowPW ? "HIDE" : "SHOW";
            passWord.contentType = isShowPW ? InputField.ContentType.Standard : InputField.ContentType.Password;
            // ForceLabelUpdate redraws the field so the new content type applies to the text
            // already entered.
            passWord.ForceLabelUpdate();
        }

        /// <summary>
        /// 登录
        /// </summary>
        private void OnLoginConfirm()
        {
            // Invalid fields block the request and show their tips; on the automatic path from
            // Start, this is how saved values that no longer validate are reported.
            if (isUserNameMatch && isPassWordMatch)
            {
                RequestLogin();
            }
            else
            {
                userNameTips.SetActive(!isUserNameMatch);
                passWordTips.SetActive(!isPassWordMatch);
            }
        }

        /// <summary>
        /// Field names must match the JSON keys of the login reply, since JsonMapper maps members
        /// by name.
        /// </summary>
        public class UserInfo
        {
            public string username;
        }

        /// <summary>
        /// Shape of the login reply; the constructor creates user_info up front so reading
        /// d.user_info.username does not hit a null when the reply has no user_info key.
        /// </summary>
        public class SoldevoData
        {
            public bool state;
            public string error;
            public string session;
            public UserInfo user_info;
            public string result;

            public SoldevoData()
            {
                user_info = new UserInfo();
            }
        }

        //登录请求
        private void RequestLogin()
        {
            // The coroutine is started by its string name, so renaming IEnumLogin breaks this call
            // without a compile error.
            StartCoroutine("IEnumLogin");
        }

        IEnumerator IEnumLogin()
        {
            WWWForm wWWForm = new WWWForm();
            wWWForm.AddField("username", userName.text);
            wWWForm.AddField("password", passWord.text);

            var url = "http://www.museum-api.example/api/login/ScienceBigBangVinciLogin/";
            var www = UnityWebRequest.Post(url, wWWForm);
            
            // The request is polled every frame, so the code below runs only once the request has
            // finished.
            www.SendWebRequest();
            while (www.isDone == false)
            {
                yield return 0;
            }

            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                SoldevoData d = JsonMapper.ToObject<SoldevoData>(www.downloadHandler.text);
                // User data is stored on DontDestroy.Inst before state is checked, so it is
                // written for failed logins as well.
                DontDestroy.Inst.SetUserData(d.user_info.username, d.session);

                if (d.state == true)
                {
                    // The overlay stays on while the Davinci scene loads.
                    SetLoggingIn(true);
                    // Credentials are saved only after the server accepts them, which is what lets
                    // the next launch log in automatically through Awake and Start.
                    SaveUserData(userName.text, passWord.text);
                    SceneManage.LoadScene(SceneType.Museum_Davinci);
                }
                else
                {
                    SetLoggingIn(false);

                    // Known error codes get a message; any other code leaves isTips false, so only
                    // the overlay is hidden.
                    bool isTips = true;
                    string mesg = "";
                    switch (d.error)
                    {
                        case "get_role_fail": //获取用户所属课程或角色信息失败
                            mesg = "服务器忙，请重新登录";
                            break;
                        case "validation_fail": //用户名或者密码验证失败
                            mesg = "用户名或密码错误";
                            break;
                        case "request_parameter_error": //请求参数错误
                            mesg = "服务器忙，请重新登录";
                            break;
                        default:
                            isTips = false;
                            break;
                    }
                    if (isTips)
                        DontDestroy.Inst.ShowMesg(mesg, false, ErrorCode.None);
                }
            }
            else
            {
                // Reached on request errors; hiding the overlay makes the login form usable again.
                SetLoggingIn(false);
                DontDestroy.Inst.ShowMesg("服务器异常，请稍后再试", false, ErrorCode.None);
            }
            // Dispose releases the request's native resources once the reply has been read.
            www.Dispose();
        }

        bool CheckLocalUserData()
        {
            // Both keys must exist; a saved username without a saved password counts as no saved
            // data.
            if (PlayerPrefs.HasKey(idKey) && PlayerPrefs.HasKey(pwKey))
            {
                userName.text = PlayerPrefs.GetString(idKey);
                // The stored password goes through GameTools.Decrypt, the counterpart of the
                // GameTools.Encrypt call in SaveUserData.
                passWord.text = GameTools.Decrypt(PlayerPrefs.GetString(pwKey));
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 记录即将登录的用户账号和密码
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="passWord"></param>
        public void SaveUserData(string userName, string passWord)
        {
            // Called by IEnumLogin only after a successful login; the password is stored as
            // GameTools.Encrypt output, not as typed.
            PlayerPrefs.SetString(idKey, userName);
            PlayerPrefs.SetString(pwKey, GameTools.Encrypt(passWord));
        }

        /// <summary>
        /// 退出登录并清空记录的信息
        /// </summary>
        public static void Logout()
        {
            // Static, so it can be called without a UserManage instance; once either key is gone,
            // CheckLocalUserData returns false on the next load and no automatic login happens.
            PlayerPrefs.DeleteKey(idKey);
            PlayerPrefs.DeleteKey(pwKey);
        }

        #endregion

        #region - register -

        /// <summary>
        /// 初始化注册界面
        /// </summary>
        private void InitRegister()
        {
            isRegistPhoneMatch = false;
            isRegistNamMatch = false;
            isRegistPwMatch = false;

            // The registration panel starts hidden; OnRegistration opens it.
            registUI.SetActive(false);

            registNamTips.SetActive(false);
            registPwTips.SetActive(false);
            registPhoneTips.SetActive(false);

            registNam.onEndEdit.AddListener(OnRegistNam);
            registPW.onEndEdit.AddListener(OnRegistPW);
            registPhone.onEndEdit.AddListener(OnRegistPhone);
            registVerifyBtn.onClick.AddListener(OnRegistVerifyBtn);
            registSubmitBtn.onClick.AddListener(OnRegistSubmitBtn);
            backToLoginBtn.onClick.AddListener(OnBackToLoginBtn);
        }

        /// <summary>
        /// Reply shape shared by the verification and registration requests: state is the success
        /// flag and error holds the code matched in the switch statements.
        /// </summary>
        public class RegistData
        {
            public bool state;
            public string error;
        }

        //计时
        IEnumerator IEVerifyTiming()
        {
            // The verify button stays disabled for the whole countdown, so a new code cannot be
            // requested early.
            registVerifyBtn.interactable = false;

            // One WaitForSeconds instance is reused for every tick.
            YieldInstruction wfs = new WaitForSeconds(1f);
            var isRun = true;
            // Trace: the label shows 60, i drops to 59 and the coroutine waits a second; at the
            // end the label shows 1, i drops to 0, and the loop ends after one more wait, giving
            // 60 values over about 60 seconds.
            int i = 60;

            while (isRun)
            {
                registVerifyText.text = i.ToString();

                if (--i <= 0)
                {
                    isRun = false;
                }

                yield return wfs;
            }

            registVerifyBtn.interactable = true;
            registVerifyText.text = "发送验证码";
        }

        //提交注册手机验证码
        IEnumerator IESubmitVerity()
        {
            // Sends the entered username and phone so the server can issue a code;
            // OnRegistVerifyBtn starts this only after all three registration fields validate.
            WWWForm wWWForm = new WWWForm();
            wWWForm.AddField("username", registNam.text);
            wWWForm.AddField("phone", registPhone.text);

            var url = "http://www.museum-api.example/api/vinci_comment/comment/comment";
            var www = UnityWebRequest.Post(url, wWWForm);
            www.SendWebRequest();
            while (www.isDone == false)
            {
                yield return 0;
            }

            bool isTips = false;
            string mesg = null;
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                var d = JsonMapper.ToObject<RegistData>(www.downloadHandler.text);

                if (d!=null)
                {
                    // isVerifyCodeRight reflects the latest verification reply, so a later failed
                    // request blocks submission again.
                    isVerifyCodeRight = d.state;
                    if (isVerifyCodeRight)
                    {
                        isTips = true;
                        mesg = "验证码发送成功";
                        // The countdown starts only when a code was sent, so after a failed
                        // request the button stays usable.
                        StartCoroutine("IEVerifyTiming");
                    }
                    else
                    {
                        switch (d.error)
                        {
                            case "para_null"://网站为空值，填写的参数有误
                                isTips = true;
                                mesg = "请填写正确的注册信息";
                                break;
                            case "user_exists"://该用户已经存在
                                isTips = true;
                                mesg = "用户名已被注册";
                                break;
                            case "phone_exists"://该手机号已经被注册
                                isTips = true;
                                mesg = "手机号已被注册";
                                break;
                            // These two codes share one message through case fall-through.
                            case "sms_server_error"://短信服务连接失败
                            case "database_error"://数据库查询出错
                                isTips = true;
                                mesg = "服务器异常，请稍后再试";
                                break;
                            // Unknown codes show nothing.
                            default:
                                isTips = false;
                                break;
                        }
                    }
                }
                else
                {
                    isTips = true;
                    mesg = "服务器异常，请稍后再试";
                }
            }
            else
            {
                isTips = true;
                mesg = "服务器异常，请稍后再试";
            }

            // mesg is left null only on paths where isTips is false, so ShowMesg never receives
            // null here.
            if (isTips)
            {
                DontDestroy.Inst.ShowMesg(mesg, false, ErrorCode.None);
            }
            www.Dispose();
        }

        //提交注册信息
        IEnumerator IESubmitRegist()
        {
            WWWForm wWWForm = new WWWForm();
            wWWForm.AddField("username", registNam.text);
            wWWForm.AddField("password", registPW.text);
            wWWForm.AddField("phone", registPhone.text);
            // yzm carries the verification code the user typed into registVerify.
            wWWForm.AddField("yzm", registVerify.text);

            var url = "http://www.museum-api.example/api/vinci_comment/comment/register";
            var www = UnityWebRequest.Post(url, wWWForm);
            www.SendWebRequest();
            while (www.isDone == false)
            {
                yield return 0;
            }

            bool isTips = false;
            string mesg = null;

            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                var d = JsonMapper.ToObject<RegistData>(www.downloadHandler.text);

                if (d != null)
                {
                    if (d.state)
                    {
                        isTips = true;
                        mesg = "注册成功";
                        // OnBackToLoginBtn clears the login fields, so the new credentials are
                        // copied in after it runs; doing this in the reverse order would wipe
                        // them.
                        OnBackToLoginBtn();

                        userName.text = registNam.text;
                        passWord.text = registPW.text;
                        // Running the validators sets the login match flags, so the user can press
                        // login straight away without editing the fields.
                        OnUserName(userName.text);
                        OnPassWord(passWord.text);
                    }
                    else
                    {
                        switch (d.error)
                        {
                            // Both verification failures show the same message.
                            case "verify_error": //验证失败
                                isTips = true;
                                mesg = "验证码错误";
                                break;
                            case "verify_timeout": //验证超时
                                isTips = true;
                                mesg = "验证码错误";
                                break;
                            case "user_exists": //该用户已经存在
                                isTips = true;
                                mesg = "用户名已被注册";
                                break;
                            case "phone_exists": //该手机号已经被注册
                                isTips = true;
                                mesg = "手机号已被注册";
                                break;
                            case "database_error":
                                isTips = true;
                                mesg = "服务器异常，请稍后再试";
                                break;
                            default:
                                isTips = false;
                                break;
                        }
                    }
                }
                else
                {
                    isTips = true;
                    mesg = "服务器异常，请稍后再试";
                }
            }
            else
            {
                isTips = true;
                mesg = "服务器异常，请稍后再试";
            }

            if (isTips)
            {
                DontDestroy.Inst.ShowMesg(mesg, false, ErrorCode.None);
            }
            www.Dispose();
        }

        private void OnRegistration()
        {
            loginUI.SetActive(false);

            registUI.SetActive(true);
            // Each visit to the registration panel starts with empty fields and hidden tips.
            registNam.text = null;
            registPW.text = null;
            registPhone.text = null;
            registVerify.text = null;
            registNamTips.SetActive(false);
            registPhoneTips.SetActive(false);
            registPwTips.SetActive(false);
        }

        private void OnBackToLoginBtn()
        {
            // Clears the login fields and hides their tips before showing the login panel; the
            // success path in IESubmitRegist depends on this clearing happening first.
            registUI.SetActive(false);
            userName.text = null;
            passWord.text = null;
            userNameTips.SetActive(false);
            passWordTips.SetActive(false);

            loginUI.SetActive(true);
        }

        private void OnRegistSubmitBtn()
        {
            // Only the verification flag is checked here; the field-format checks ran earlier,
            // before the code was requested in OnRegistVerifyBtn.
            if (isVerifyCodeRight)
            {
                StartCoroutine("IESubmitRegist");
            }
            else
            {
                DontDestroy.Inst.ShowMesg("验证码错误", false, ErrorCode.None);
            }
        }

        private void OnRegistVerifyBtn()
        {
            // A code is requested only when all three registration fields passed validation;
            // otherwise each failing field shows its tip.
            if (isRegistNamMatch && isRegistPhoneMatch && isRegistPwMatch)
            {
                StartCoroutine("IESubmitVerity");
            }
            else
            {
                registNamTips.SetActive(!isRegistNamMatch);
                registPhoneTips.SetActive(!isRegistPhoneMatch);
                registPwTips.SetActive(!isRegistPwMatch);
            }
        }

        private void OnRegistPhone(string s)
        {
            // A three-character prefix from the listed groups followed by exactly eight digits:
            // 138 plus eight digits passes, 154 plus eight digits fails because 15[^4] excludes 4,
            // and 120 plus eight digits fails.
            var match = @"^((13[0-9])|(14[5,7,9])|(15[^4])|(16[6])|(18[0-9])|(17[0,1,3,5,6,7,8])|(19[9]))\d{8}$";
            Regex r = new Regex(match);
            isRegistPhoneMatch = r.IsMatch(s);
            registPhoneTips.SetActive(!isRegistPhoneMatch);
        }

        private void OnRegistPW(string s)
        {
            // Same rule as the login password, so a registered password always passes OnPassWord
            // after the switch back to login.
            var match = @"^[\@A-Za-z0-9\!\#\$\%\^\&\*\.\~]{6,22}$";
            Regex r = new Regex(match);
            isRegistPwMatch = r.IsMatch(s);
            registPwTips.SetActive(!isRegistPwMatch);
        }

        private void OnRegistNam(string s)
        {
            // Same rule as the login username, so the name copied into the login form after
            // registration passes OnUserName.
            var match = @"^[a-zA-Z][a-zA-Z0-9_]{1,16}$";
            Regex r = new Regex(match);
            isRegistNamMatch = r.IsMatch(s);
            registNamTips.SetActive(!isRegistNamMatch);
        }
        #endregion
    }
}

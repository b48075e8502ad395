/*
 * Drives the Login scene's UserManage component against the stub server: registration with an SMS
 * code, input checks, login, stored credentials and logout. Each test loads a Login scene built by
 * reflection, together with a fresh message panel. Clicks and text entry fire the UI events
 * directly. Results are read from the message text, the tip objects, PlayerPrefs or the active
 * scene. Web answers arrive asynchronously, so checks wait with RunUntil. Quiet confirms that
 * nothing was shown after enough time for an answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Museum.Tests
{
    public class LoginTests : EngineTest
    {
        DontDestroy dd;
        UserManage um;

        // The Login scene: each UserManage field gets its own object; the password field hides its text.
        void Build()
        {
            GameObject root = SceneRoot("Login");
            um = root.AddComponent<UserManage>();
            MethodInfo add = typeof(GameObject).GetMethod("AddComponent");
            // Every public instance field of UserManage gets a child object named after it.
            // GameObject fields take the object itself; other fields get a component of the
            // field's type through the generic AddComponent. Any new public field must therefore
            // be a GameObject or a component type.
            foreach (FieldInfo f in typeof(UserManage).GetFields())
            {
                GameObject g = Obj(f.Name, root);
                f.SetValue(um, f.FieldType == typeof(GameObject) ? g : add.MakeGenericMethod(f.FieldType).Invoke(g, null));
            }
            // Set after the loop because AddComponent gives a default InputField. The root is
            // activated only once all fields are set.
            um.passWord.contentType = InputField.ContentType.Password;
            root.SetActive(true);
        }

        // An earlier scene left the message panel, then the Login scene loads.
        void Open(bool serve = true)
        {
            if (serve) Server.Start();
            dd = Messages();
            // The Davinci scene is left empty because tests only check that it becomes active.
            Engine.SetScenes(("Login", Build), ("Museum_Davinci", () => { }));
            LoadLogin();
        }

        void LoadLogin()
        {
            SceneManager.LoadScene("Login");
            Run(0.2f);
        }

        static string Scene { get { return SceneManager.GetActiveScene().name; } }
        /// <summary>
        /// Random names and phones keep registrations distinct, since the server's data folder
        /// lasts for the whole test process.
        /// </summary>
        static string NewName() { return "u" + Guid.NewGuid().ToString("N").Substring(0, 12); }
        /// <summary>
        /// D8 pads the random number to eight digits, so the result is always eleven characters
        /// long.
        /// </summary>
        static string NewPhone() { return "138" + System.Random.Shared.Next(100000000).ToString("D8"); }
        static void Click(Button b) { b.onClick.Invoke(); }
        /// <summary>
        /// Sets the text and then fires onEndEdit by hand, as typing and leaving the field would.
        /// </summary>
        static void Type(InputField f, string s) { f.text = s; f.onEndEdit.Invoke(s); }

        void Expect(string mesg)
        {
            RunUntil(() => dd.mesgText.text == mesg);
            // Cleared after the match, so the next Expect or Quiet does not see the same message
            // again.
            dd.mesgText.text = "";
        }

        // Long enough for a web answer to come back: none did.
        void Quiet()
        {
            // Twenty-five frames with 20 ms sleeps give about half a second of real time for any
            // answer; the message must still be empty afterwards.
            for (int i = 0; i < 25; i++) { Engine.Frame(0.05f); Thread.Sleep(20); }
            Assert.Equal("", dd.mesgText.text);
        }

        void Login(string name, string pw)
        {
            Type(um.userName, name);
            Type(um.passWord, pw);
            Click(um.loginBtn);
        }

        void Fill(string name, string pw, string phone)
        {
            Click(um.registrationBtn);
            Type(um.registNam, name);
            Type(um.registPW, pw);
            Type(um.registPhone, phone);
            Click(um.registVerifyBtn);
        }

        void Register(string name, string pw, string phone)
        {
            Fill(name, pw, phone);
            // The code is read from the SMS log only after the send is reported.
            Expect("验证码发送成功");
            Type(um.registVerify, Server.LastCode(phone));
            Click(um.registSubmitBtn);
            Expect("注册成功");
        }

        // A registered user logs in and reaches Museum_Davinci.
        string LoggedIn()
        {
            string name = NewName();
            Register(name, "secret1", NewPhone());
            // After registering, the login fields already hold the new credentials, as the
            // registration test checks, so clicking login is enough.
            Click(um.loginBtn);
            RunUntil(() => Scene == "Museum_Davinci");
            return name;
        }

        [Fact]
        public void LogInChecksInputThenStoresCredentialsAndEntersDavinci()
        {
            Open();
            string name = NewName(), pw = "pass.word1";
            Register(name, pw, NewPhone());
            Login("1" + name, pw);
            Assert.True(um.userNameTips.activeSelf && !um.passWordTips.activeSelf);
            // A five-character password shows only the password tip.
            Login(name, "12345");
            Assert.True(!um.userNameTips.activeSelf && um.passWordTips.activeSelf);
            // Neither rejected input reached the server, so no message appears.
            Quiet();
            Login(name, "wrong.pw1");
            Expect("用户名或密码错误");
            Assert.False(um.loggingIn.activeSelf);
            // A refused login stores nothing.
            Assert.False(PlayerPrefs.HasKey("UserID"));
            Login(name, pw);
            RunUntil(() => um.loggingIn.activeSelf);
            RunUntil(() => Scene == "Museum_Davinci");
            Assert.Equal(name, PlayerPrefs.GetString("UserID"));
            Assert.True(PlayerPrefs.HasKey("UserPW"));
            // The password must not appear as plain text in the saved PlayerPrefs file.
            Assert.DoesNotContain(pw, File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
        }

        [Fact]
        public void StoredCredentialsLogInAtStart()
        {
            Open();
            string name = LoggedIn();
            // Resetting and opening again acts as a fresh start that still has the stored
            // credentials.
            Engine.Reset(); // the player starts again
            Open();
            Assert.True(um.loggingIn.activeSelf);
            Assert.Equal(name, um.userName.text);
            RunUntil(() => Scene == "Museum_Davinci");

            // The password was changed elsewhere: after the refusal the login panel still works.
            um.SaveUserData(name, "changed1");
            Engine.Reset();
            Open();
            Expect("用户名或密码错误");
            Assert.False(um.loggingIn.activeSelf);
            Click(um.showPW);
            Assert.Equal("HIDE", um.showPWText.text);
            Type(um.passWord, "secret1");
            Click(um.loginBtn);
            RunUntil(() => Scene == "Museum_Davinci");

            // The server can't be reached: a message instead of the logging-in overlay.
            Server.Stop();
            Engine.Reset();
            try
            {
                Open(false);
                Expect("服务器异常，请稍后再试");
                Assert.False(um.loggingIn.activeSelf);
            }
            finally { Server.Start(); }
        }

        [Fact]
        public void ShowPasswordToggles()
        {
            Open();
            Assert.Equal("SHOW", um.showPWText.text);
            Click(um.showPW);
            Assert.Equal(("HIDE", InputField.ContentType.Standard), (um.showPWText.text, um.passWord.contentType));
            Click(um.showPW);
            Assert.Equal(("SHOW", InputField.ContentType.Password), (um.showPWText.text, um.passWord.contentType));
        }

        [Fact]
        public void RegisterCountsDownAndFillsTheLogin()
        {
            Open();
            string name = NewName(), pw = "secret~2", phone = NewPhone();
            Click(um.registrationBtn);
            Assert.True(um.registUI.activeSelf && !um.loginUI.activeSelf);
            Click(um.registSubmitBtn); // no code sent yet
            Expect("验证码错误");
            Fill(name, pw, "12345678901");
            Assert.True(um.registPhoneTips.activeSelf);
            Quiet();
            Fill(name, pw, phone);
            Expect("验证码发送成功");
            Assert.False(um.registVerifyBtn.interactable);
            // Records each distinct countdown label in the order it appears.
            var seen = new List<string> { um.registVerifyText.text };
            // 1300 frames of 0.05 s make 65 s of engine time, enough for the 60-step countdown and
            // the label's return.
            for (int i = 0; i < 1300; i++)
            {
                Engine.Frame(0.05f);
                if (seen[seen.Count - 1] != um.registVerifyText.text) seen.Add(um.registVerifyText.text);
            }
            // The labels must run 60 down to 1 with none skipped or repeated, then return to the
            // original text.
            Assert.Equal(Enumerable.Range(1, 60).Reverse().Select(i => i.ToString()).Append("发送验证码"), seen);
            Assert.True(um.registVerifyBtn.interactable);
            Type(um.registVerify, "0");
            Click(um.registSubmitBtn);
            Expect("验证码错误");
            Type(um.registVerify, Server.LastCode(phone));
            Click(um.registSubmitBtn);
            Expect("注册成功");
            Assert.True(um.loginUI.activeSelf && !um.registUI.activeSelf);
            Assert.Equal((name, pw), (um.userName.text, um.passWord.text));
            Click(um.loginBtn);
            RunUntil(() => Scene == "Museum_Davinci");

            // After logging out and reloading Login, the same name is offered again and the server
            // refuses it.
            UserManage.Logout();
            LoadLogin();
            Fill(name, pw, NewPhone());
            Expect("用户名已被注册");
        }

        [Fact]
        public void InfoFeedbackOpensThePage()
        {
            Open();
            // OpenURL shows up on Console output here. The output is captured, and Console.Out is
            // restored even if the click throws.
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try { Click(um.infoFeedBack); }
            finally { Console.SetOut(console); }
            Assert.Contains("OpenURL http://www.museum-api.example/feedback/", output.ToString());
        }

        [Fact]
        public void LogoutForgetsCredentials()
        {
            Open();
            LoggedIn();
            UserManage.Logout();
            Assert.False(PlayerPrefs.HasKey("UserID") || PlayerPrefs.HasKey("UserPW"));
            LoadLogin();
            // Without stored credentials no automatic login starts, and the scene stays Login.
            Assert.False(um.loggingIn.activeSelf);
            Assert.Equal("", um.userName.text);
            Quiet();
            Assert.Equal("Login", Scene);
        }
    }
}

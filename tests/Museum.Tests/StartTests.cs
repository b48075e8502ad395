/*
 * Checks the start-up scenes: Decrypt's activation check and the logo fades that lead on to the
 * next scene. Each test registers stub scenes, builds its component under an inactive root inside
 * the scene builder, loads the first scene and steps frames. It then reads the outcome from a
 * TextMesh, the logos' alpha and active state, or the active scene.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Museum.Tests
{
    public class StartTests : EngineTest
    {
        // persistentDataPath is three folders below the one that holds the activation file.
        TextMesh Activation(string persistent)
        {
            // Only the persistent path changes here. For example, temp/Android/data/museum/files
            // leads to the activation file in temp/Android.
            Engine.SetPaths(persistent);
            TextMesh tm = null;
            // The builder runs when the scene loads, so tm is assigned by the time Run returns.
            Engine.SetScenes(("Activation", () =>
            {
                GameObject root = SceneRoot("Activation");
                var decrypt = root.AddComponent<Decrypt>();
                decrypt.Gamename = "Museum";
                decrypt.TM = tm = root.AddComponent<TextMesh>();
                root.SetActive(true);
            }), ("Logo", () => { }));
            SceneManager.LoadScene(0);
            Run(0.5f);
            return tm;
        }

        [Fact]
        public void ActivationRefusesWithoutValidData()
        {
            string persistent = Path.Combine(temp, "Android", "data", "museum", "files");
            string file = Path.Combine(temp, "Android", "SchoolData.xml");
            Directory.CreateDirectory(persistent);
            Assert.Equal("没有激活文件", Activation(persistent).text);

            File.WriteAllText(file, "<Root><Other>x</Other></Root>");
            Assert.Equal("未获得此应用权限", Activation(persistent).text);

            File.WriteAllText(file, "<Root><Museum>not an activation</Museum></Root>");
            Assert.Equal("激活信息错误，请检查GameName和Key", Activation(persistent).text);
            Assert.Equal("Activation", SceneManager.GetActiveScene().name);

            // When the folders do not exist, the text shows the folder the file was looked for in,
            // here temp/none.
            string missing = Path.Combine(temp, "none", "a", "b", "c");
            Assert.Equal(Path.Combine(temp, "none"), Activation(missing).text);
        }

        [Fact]
        public void LogosFadeInTurnThenSceneOneBecomesActive()
        {
            Image[] logos = null;
            Engine.SetScenes(("Logo", () =>
            {
                GameObject root = SceneRoot("Logo");
                // global::LogoFading is a different component from Museum.LogoFading, which the
                // hall test uses.
                var fading = root.AddComponent<global::LogoFading>();
                fading.logo = logos = new[] { Obj("A", root).AddComponent<Image>(), Obj("B", root).AddComponent<Image>() };
                fading.timeShow = 1;
                fading.timeHide = 0.5f;
                root.SetActive(true);
            }), ("Login", () => { }));
            SceneManager.LoadScene(0);
            // The time each logo reaches full alpha, starts to fade and is hidden, and when scene 1 loads.
            float[] full = { -1, -1 }, fade = { -1, -1 }, hidden = { -1, -1 };
            float loaded = -1;
            // A logo counts as fully shown only after its alpha was first seen below 1, so its
            // starting alpha is not taken as reaching full.
            bool[] low = { false, false };
            // The loop steps 0.1 s at a time up to 8 s. Each recorded time is accurate only to one
            // step, hence the ranges below.
            for (float t = 0.1f; t < 8; t += 0.1f)
            {
                Engine.Frame(0.1f);
                for (int i = 0; i < 2 && logos != null; i++)
                {
                    low[i] |= logos[i].color.a < 1;
                    if (low[i] && full[i] < 0 && logos[i].color.a == 1) full[i] = t;
                    if (full[i] >= 0 && fade[i] < 0 && logos[i].color.a < 1) fade[i] = t;
                    if (fade[i] >= 0 && hidden[i] < 0 && !logos[i].gameObject.activeSelf) hidden[i] = t;
                }
                if (loaded < 0 && SceneManager.GetActiveScene().buildIndex == 1) loaded = t;
            }
            for (int i = 0; i < 2; i++)
            {
                // Each logo stays at full alpha for about timeShow (1 s) and fades for about
                // timeHide (0.5 s) before it is hidden.
                Assert.InRange(fade[i] - full[i], 0.95f, 1.25f);
                Assert.InRange(hidden[i] - fade[i], 0.4f, 0.65f);
            }
            Assert.InRange(full[0], 1, 1.35f);
            // The second logo reaches full alpha about a second after the first is hidden, and
            // scene 1 loads within a couple of frames after the second is hidden.
            Assert.InRange(full[1] - hidden[0], 0.85f, 1.25f);
            Assert.InRange(loaded - hidden[1], 0, 0.25f);
        }

        [Fact]
        public void HallLogoFadesInThenHallLoads()
        {
            Image logo = null;
            Engine.SetScenes(("Logo", () =>
            {
                GameObject root = SceneRoot("Logo");
                var fading = root.AddComponent<Museum.LogoFading>();
                fading.logo = logo = root.AddComponent<Image>();
                root.SetActive(true);
            }), ("Museum_Hall", () => { }));
            SceneManager.LoadScene("Logo");
            Run(0.5f);
            // Alpha is exactly 1 after half a second. The scene is still Logo at 3 s and is
            // Museum_Hall by 4 s.
            Assert.Equal(1, logo.color.a);
            Run(2.5f);
            Assert.Equal("Logo", SceneManager.GetActiveScene().name);
            Run(1);
            Assert.Equal("Museum_Hall", SceneManager.GetActiveScene().name);
        }
    }
}

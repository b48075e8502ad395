/*
 * Runs the hall scene against a local test server and checks its tiles, downloads and dialogs.
 * Open registers Build as the hall's scene builder and loads the scene. It then waits until the 2D
 * loading view is gone and GameAssetManage's private isPrepareFinish, read by reflection, is true.
 * With restart it resets the engine first, and the later steps expect the reopened player to find
 * what the earlier run stored. Tests that change served files put them back in finally blocks.
 * Each tile's state is read from the loading UI clone placed under it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Museum.Hall;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Museum.Tests
{
    public class HallTests : EngineTest
    {
        HallManage hm; HallConfigManage cfg; GameAssetManage gam;
        GameObject loading2D, esc, share, poster;
        DontDestroy dd;
        Rig rig;
        bool pressed;
        /// <summary>
        /// The tests wait on this private flag, and one test clears it to try a click before
        /// preparation finishes.
        /// </summary>
        static readonly FieldInfo ready = typeof(GameAssetManage).GetField("isPrepareFinish", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// A file as the test server holds it on disk under upload/Museum.
        /// </summary>
        static string Served(string folder, string file) { return Path.Combine(Server.assets, "upload", "Museum", folder, file); }
        /// <summary>
        /// Where a downloaded museum bundle is cached, named by the lower-case name the tests pass
        /// plus "_focus.ab".
        /// </summary>
        static string Bundle(string name) { return Path.Combine(Application.persistentDataPath, "AssetBundles", "Scenes", name + "_focus.ab"); }
        static GameObject Dialog(GameObject root, out Button yes, out Button no)
        {
            GameObject g = Obj("Dialog", root);
            yes = Obj("Yes", g).AddComponent<Button>();
            no = Obj("No", g).AddComponent<Button>();
            return g;
        }

        // Tiles of page 0 at y 0, page 1 at y 1, page buttons at y -1, others at y 3.
        void Build()
        {
            GameObject root = SceneRoot("Museum_Hall");
            var observer = root.AddComponent<GameObserver>();
            cfg = root.AddComponent<HallConfigManage>();
            cfg.loading = observer.loadingUI = root.AddComponent<LoadingUI>();
            cfg.loading.loading2DUI = loading2D = Obj("Loading2D", root);
            cfg.sceneUIRoot = Obj("Scenes", root).transform;
            for (int p = 0; p < 2; p++)
            {
                GameObject page = Obj("Page" + p, cfg.sceneUIRoot.gameObject);
                // Page 0 gets 7 tiles and page 1 gets 12, spaced 0.3 along x; the first test
                // expects only 2 of page 1's tiles to end up active.
                for (int i = 0; i < (p == 0 ? 7 : 12); i++) Box("Tile", page, new Vector3(i * 0.3f, p, 0)).AddComponent<MeshRenderer>();
            }
            cfg.pageUIRoot = Obj("Pages", root, new Vector3(0, -1, 0)).transform;
            // Only the first page button is built here; the first test later clicks a "Page_1"
            // found under the same root.
            Box("Page_0", cfg.pageUIRoot.gameObject, new Vector3(0, -1, 0));
            gam = root.AddComponent<GameAssetManage>();
            GameObject ui = Obj("HallLoadingUI", root);
            Obj("LoadingBar", ui).AddComponent<MeshRenderer>();
            Obj("loadState", ui).AddComponent<TextMesh>();
            Obj("loadValue", ui).AddComponent<TextMesh>();
            // The template for each tile's loading UI stays inactive; the tests find its clone
            // under a tile as "HallLoadingUI(Clone)".
            ui.SetActive(false);
            gam.hallLoadingUI = ui.transform;
            hm = root.AddComponent<HallManage>();
            hm.assetMag = gam;
            hm.configMag = cfg;
            hm.abLoadingTipUI = Obj("Tip", root);
            hm.switchLoadingUI = Dialog(root, out hm.switchConfirmBtn, out hm.switchCancelBtn);
            hm.quitUI = Dialog(root, out hm.quitConfirmBtn, out hm.quitCancelBtn);
            hm.downloadUI = Dialog(root, out hm.downloadConfirmBtn, out hm.downloadCancelBtn);
            esc = Box("esc", root, new Vector3(0, 3, 0));
            share = Box("Share", root, new Vector3(1, 3, 0));
            // Share has a Button and Poster has none: the last test expects a click on Share to
            // run this listener and a click on Poster to show a message.
            share.AddComponent<Button>().onClick.AddListener(() => pressed = true);
            poster = Box("Poster", root, new Vector3(2, 3, 0));
            root.SetActive(true);
        }

        // The hall after the logo (in a fresh player if restart), once tiles and museum config are in.
        void Open(bool restart = false)
        {
            if (restart) Engine.Reset();
            Server.Start();
            // The Da Vinci scene builds nothing, which is enough for Enter to check the active
            // scene's name.
            Engine.SetScenes(("Museum_Hall", Build), ("Museum_Davinci", () => { }));
            // The returned DontDestroy holds the message panel and text that the tests read.
            dd = Messages();
            SceneManager.LoadScene("Museum_Hall");
            // One frame lets the load run Build, which sets loading2D before the wait reads it.
            Engine.Frame(0.02f);
            rig = new Rig();
            RunUntil(() => !loading2D.activeSelf && (bool)ready.GetValue(gam));
        }

        /// <summary>
        /// Tiles are renamed after their museums and looked up by name on page 0.
        /// </summary>
        GameObject Tile(string name) { return cfg.sceneUIRoot.Find("Page0/" + name).gameObject; }
        static Transform Ui(GameObject tile, string part) { return tile.transform.Find("HallLoadingUI(Clone)/" + part); }
        static string State(GameObject t) { return Ui(t, "loadState").GetComponent<TextMesh>().text; }

        static MaterialPropertyBlock Block(Transform t)
        {
            var b = new MaterialPropertyBlock();
            t.GetComponent<Renderer>().GetPropertyBlock(b);
            return b;
        }

        void Enter(GameObject tile)
        {
            rig.Click(tile);
            RunUntil(() => SceneManager.GetActiveScene().name == "Museum_Davinci");
        }

        static Texture Tex(Transform t) { return Block(t).GetTexture("_MainTex"); }

        [Fact]
        public void TilesShowMuseumsWithCachedPicturesAndPageOn()
        {
            Server.Start();
            string config = Served("Config", "HallConfig.json"), json = File.ReadAllText(config);
            string image = Served("HallImages", "Museum_Davinci.jpg"), away = image + ".away";
            string[] extra = { "Museum_Eight", "Museum_Nine" };
            try
            {
                // Appends two museums to the served JSON array by cutting its closing bracket and
                // adding it back after them.
                File.WriteAllText(config, json.TrimEnd().TrimEnd(']') + string.Concat(extra.Select(n =>
                    ",{\"Name\":\"" + n + "\",\"ImagePth\":\"http://assets.example/upload/Museum/HallImages/\"}")) + "]");
                // The extra museums reuse the Monet picture as their images.
                foreach (string n in extra) File.Copy(Served("HallImages", "Museum_Monet.jpg"), Served("HallImages", n + ".jpg"));
                Open();
                // Page 0's tiles must be named in the original config's order.
                Assert.Equal(LitJson.JsonMapper.ToObject<SceneConfig[]>(json).Select(c => c.Name), cfg.sceneUIRoot.GetChild(0).Cast<Transform>().Select(t => t.name));
                foreach (Transform t in cfg.sceneUIRoot.GetChild(0)) Assert.NotNull(Tex(t));

                Transform page1 = cfg.sceneUIRoot.GetChild(1);
                rig.Click(cfg.pageUIRoot.Find("Page_1").gameObject);
                // After paging, only the two extra museums show on page 1.
                Assert.Equal(extra, page1.Cast<Transform>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.name));
                Assert.NotNull(Tex(page1.GetChild(1)));

                // With the server's Da Vinci picture moved away, the restarted player must still
                // show a picture for that tile, from what the first open stored.
                File.Move(image, away);
                Open(true);
                Assert.NotNull(Tex(Tile("Museum_Davinci").transform));
            }
            finally
            {
                // Restores the served files even when an assertion fails, since other tests read
                // them.
                File.WriteAllText(config, json);
                foreach (string n in extra) File.Delete(Served("HallImages", n + ".jpg"));
                if (File.Exists(away)) File.Move(away, image);
            }
        }

        [Fact]
        public void MuseumDownloadsOnConfirmThenLoadsFromCache()
        {
            Open();
            GameObject davinci = Tile("Museum_Davinci");
            rig.Click(davinci);
            Assert.True(hm.downloadUI.activeSelf);
            hm.downloadConfirmBtn.onClick.Invoke();
            // The state text goes first to the downloading text and then to the ready text, with
            // the bar's _Progress at 1 at the end.
            RunUntil(() => State(davinci) == "下载中...");
            RunUntil(() => State(davinci) == "点击进入");
            Assert.Equal(1, Block(Ui(davinci, "LoadingBar")).GetFloat("_Progress"));
            // The cached bundle must equal the served one byte for byte.
            Assert.Equal(File.ReadAllBytes(Served("AssetBundles", "museum_davinci_focus.ab")), File.ReadAllBytes(Bundle("museum_davinci")));
            Enter(davinci);

            // Without the server's museum config the saved one serves.
            string config = Served("Config", "MuseumConfig.xml");
            File.Move(config, config + ".away");
            try
            {
                // The bundle is already cached from the first run, so the click must not bring up
                // the download dialog.
                Open(true);
                davinci = Tile("Museum_Davinci");
                rig.Click(davinci);
                RunUntil(() => State(davinci) == "点击进入");
                Assert.False(hm.downloadUI.activeSelf);
                Enter(davinci);
            }
            finally { File.Move(config + ".away", config); }
        }

        [Fact]
        public void OtherMuseumsCancelSwitchOrTip()
        {
            Server.Start(); // the saved config is older and lacks Picasso
            PlayerPrefs.SetString("localConfig", File.ReadAllText(Served("Config", "MuseumConfig.xml")).Replace("1.0<", "0.9<").Replace("Museum_Picasso", "Museum_Old"));
            Open();
            GameObject davinci = Tile("Museum_Davinci"), picasso = Tile("Museum_Picasso");
            ready.SetValue(gam, false); // a click before the preparation finishes starts nothing
            rig.Click(davinci);
            ready.SetValue(gam, true);
            rig.Click(picasso);
            Assert.True(hm.downloadUI.activeSelf);
            hm.downloadCancelBtn.onClick.Invoke();
            Run(0.5f);
            Assert.False(hm.downloadUI.activeSelf || dd.mesgUI.activeSelf);
            // Cancelling leaves no loading UI under the tile and no cached bundle.
            Assert.Equal(0, picasso.transform.childCount);
            Assert.False(File.Exists(Bundle("museum_picasso")));
            rig.Click(Tile("Museum_Vangogh"));
            // A museum that cannot be entered yet shows a message instead of a dialog.
            Assert.Equal("正在准备中，敬请期待", dd.mesgText.text);

            // Another museum while one awaits the answer: the switch dialog moves to it.
            rig.Click(davinci);
            rig.Click(picasso);
            Assert.True(hm.switchLoadingUI.activeSelf);
            hm.switchConfirmBtn.onClick.Invoke();
            Assert.True(hm.downloadUI.activeSelf);
            hm.downloadConfirmBtn.onClick.Invoke();
            Run(0.1f);
            // The Da Vinci request that was switched away from leaves no loading UI behind.
            Assert.Equal(0, davinci.transform.childCount);

            // While it loads: a tip; once loaded: the switch dialog.
            RunUntil(() => gam.GetLoadStatus() == LoadStatus.Loading);
            rig.Click(davinci);
            // A click on another museum while a bundle loads shows only the tip.
            Assert.True(hm.abLoadingTipUI.activeSelf);
            RunUntil(() => State(picasso) == "点击进入");
            rig.Click(davinci);
            // Once Picasso is ready, another museum asks to switch again.
            Assert.True(hm.switchLoadingUI.activeSelf);
        }

        [Fact]
        public void EscAsksToQuitButtonsArePressedOthersTip()
        {
            Open();
            rig.Click(esc);
            Assert.True(hm.quitUI.activeSelf);
            hm.quitCancelBtn.onClick.Invoke();
            Assert.False(hm.quitUI.activeSelf);
            rig.Click(esc);
            hm.quitConfirmBtn.onClick.Invoke();
            Assert.True(quit);
            rig.Click(share);
            Assert.True(pressed);
            rig.Click(poster);
            // Poster has no Button, so its click shows a message instead.
            Assert.Equal("功能正在完善，敬请期待", dd.mesgText.text);
        }
    }
}

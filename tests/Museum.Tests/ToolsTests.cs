/*
 * Tests the Davinci room's tools: the screenshot button, catalogue-driven booth sizing, booth
 * numbering and sorting, and the room config XML export. Booths builds the hierarchy the tools
 * expect. Each tool is run through its context-menu item, as in the editor, and the results are
 * checked on names, transforms, files on disk or the exported XML.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Museum.Tests
{
    public class ToolsTests : EngineTest
    {
        // Booths as the hall lays them out: each with a "painting" whose child 1 carries the id.
        static Transform Booths(GameObject root, int count)
        {
            GameObject booths = Obj("Booths", root);
            for (int i = 0; i < count; i++)
            {
                // Booth i sits at (i, 0, 2). Its painting's children are Frame and then Id, so
                // child 1 is the one the tools rename.
                GameObject painting = Obj("painting", Obj("Booth (" + i + ")", booths, new Vector3(i, 0, 2)));
                Obj("Frame", painting);
                Obj("Id", painting);
            }
            return booths.transform;
        }

        static string[] Names(Transform parent) { return parent.Cast<Transform>().Select(t => t.name).ToArray(); }

        [Fact]
        public void ScreenshotPreviewsThenSavesPng()
        {
            GameObject root = SceneRoot("Museum");
            Obj("Camera", root).AddComponent<Camera>();
            var shot = root.AddComponent<ScreenShot>();
            shot.screenshotBtn = Obj("Screenshot", root).AddComponent<Button>();
            shot.confirmSaveUI = Obj("ConfirmSave", root);
            shot.confirmBtn = Obj("Confirm", shot.confirmSaveUI).AddComponent<Button>();
            shot.cancleBtn = Obj("Cancel", shot.confirmSaveUI).AddComponent<Button>();
            shot.image = Obj("Preview", shot.confirmSaveUI).AddComponent<Image>();
            root.SetActive(true);
            Engine.Frame(0.02f);
            Assert.False(shot.confirmSaveUI.activeSelf);

            shot.screenshotBtn.onClick.Invoke();
            Assert.True(shot.confirmSaveUI.activeSelf);
            // The preview texture is 1920 pixels wide.
            Assert.Equal(1920, shot.image.sprite.texture.width);
            shot.cancleBtn.onClick.Invoke();
            Assert.False(shot.confirmSaveUI.activeSelf);

            // Saved screenshots land in this fixed folder. Files already there are excluded, so
            // only the new file is read, and it is deleted after reading.
            string dir = "/mnt/sdcard/DCIM/Screenshots";
            string[] before = Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
            shot.screenshotBtn.onClick.Invoke();
            Engine.Frame(0.02f);
            shot.confirmBtn.onClick.Invoke();
            string file = Directory.GetFiles(dir).Except(before).Single();
            byte[] head = File.ReadAllBytes(file).Take(8).ToArray();
            File.Delete(file);
            // The file's first eight bytes must equal this header.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, head);
            Assert.False(shot.confirmSaveUI.activeSelf);
        }

        [Fact]
        public void ConfigAssestsSizesAndNamesBoothsFromCatalogue()
        {
            GameObject root = SceneRoot("Museum_Davinci");
            var config = root.AddComponent<MyConfigAssests>();
            config.paintsDeport = Booths(root, 3);
            root.SetActive(true);
            // Three booths take the first three catalogue entries: each painting is rescaled and
            // its id child renamed.
            ContextMenu(config, "ConfigAssests");
            string[] ids = { "Mona_Lisa", "Lady_with_an_Ermine", "Ginevra_de_Benci" };
            Vector3[] scales = { new Vector3(0.1f, 0.77f, 0.53f), new Vector3(0.1f, 0.54f, 0.39f), new Vector3(0.1f, 0.38f, 0.37f) };
            for (int i = 0; i < 3; i++)
            {
                Transform painting = config.paintsDeport.GetChild(i).Find("painting");
                Near(scales[i], painting.localScale);
                Assert.Equal(new[] { "Frame", ids[i] }, Names(painting));
            }
        }

        [Fact]
        public void NamingToolsNumberSortAndClear()
        {
            GameObject root = SceneRoot("Museum_Davinci");
            Transform booths = Booths(root, 4);
            var naming = booths.gameObject.AddComponent<NewBehaviourScript>();
            var test = booths.gameObject.AddComponent<Test>();
            test.setNumParent = booths;
            root.SetActive(true);
            Transform[] order = booths.Cast<Transform>().ToArray();

            // NewBehaviourScript.SetNum names by prefix and index. Test.SetNumByOrder numbers the
            // booths in child order and Test.SetNum in reverse. Sort then orders the children by
            // name, which reverses their original order.
            ContextMenu(naming, "SetNum");
            Assert.Equal(new[] { "Booth_Painting_0", "Booth_Painting_1", "Booth_Painting_2", "Booth_Painting_3" }, Names(booths));
            ContextMenu(test, "SetNumByOrder");
            Assert.Equal(new[] { "0", "1", "2", "3" }, Names(booths));
            ContextMenu(test, "SetNum");
            Assert.Equal(new[] { "3", "2", "1", "0" }, Names(booths));
            ContextMenu(test, "Sort");
            Assert.Equal(new[] { "0", "1", "2", "3" }, Names(booths));
            Assert.Equal(order.Reverse(), booths.Cast<Transform>());

            foreach (Transform booth in booths) booth.Find("painting").localPosition = new Vector3(0.1f, 1.5f, 0.2f);
            // ClearY zeroes only the y of each painting's local position.
            ContextMenu(test, "ClearY");
            foreach (Transform booth in booths) Assert.Equal(new Vector3(0.1f, 0, 0.2f), booth.Find("painting").localPosition);
        }

        [Fact]
        public void RoomConfigExportHoldsEachBooth()
        {
            // The second path is temp, and the export writes RoomConfig.xml into it.
            Engine.SetPaths(Application.persistentDataPath, temp);
            GameObject root = SceneRoot("Museum_Davinci");
            var export = root.AddComponent<TestCreateXml>();
            export.parent = Booths(root, 2);
            Transform second = export.parent.GetChild(1);
            second.localEulerAngles = new Vector3(0, 90, 0);
            second.localScale = new Vector3(1, 2.5f, 1);
            export.parent.GetChild(0).Find("painting/Id").name = "Mona_Lisa";
            second.Find("painting/Id").name = "Ginevra_de_Benci";
            root.SetActive(true);
            // The export runs under a culture with comma decimals. The XML is read back with
            // XmlConvert's invariant parsing, so the numbers must be written independent of
            // culture. The culture is restored in finally.
            CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try { ContextMenu(export, "CretRoomCfgXml"); }
            finally { CultureInfo.CurrentCulture = culture; }

            // Room1/Painting holds one ArticleN element per booth, in child order.
            XElement[] articles = XDocument.Load(Path.Combine(temp, "RoomConfig.xml")).Root.Element("Room1").Element("Painting").Elements().ToArray();
            Assert.Equal(new[] { "Article1", "Article2" }, articles.Select(a => a.Name.LocalName));
            Assert.Equal(new[] { "Mona_Lisa", "Ginevra_de_Benci" }, articles.Select(a => (string)a.Attribute("articleId")));
            Vector3 V(XElement a, string part)
            {
                XElement e = a.Element(part);
                return new Vector3((float)e.Attribute("x"), (float)e.Attribute("y"), (float)e.Attribute("z"));
            }
            // The second booth stands at (1,0,2), as Booths placed it, with the rotation and scale
            // set above.
            Near(new Vector3(1, 0, 2), V(articles[1], "pos"));
            Near(new Vector3(0, 90, 0), V(articles[1], "rot"));
            Near(new Vector3(1, 2.5f, 1), V(articles[1], "sca"));
            // An unrotated booth exports zero rotation.
            Near(Vector3.zero, V(articles[0], "rot"));
        }
    }
}

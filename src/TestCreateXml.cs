/*
 * Writes the local transforms of parent's children to RoomConfig.xml in the project's data folder,
 * replacing any existing file. The file has the structure RoomConfig/Room1/Painting, with one
 * ArticleN element per child. Each Article element records an articleId taken from the painting's
 * renamed second child, together with pos, rot and sca elements.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

public class TestCreateXml : MonoBehaviour
{
    public Transform parent;

    [ContextMenu("CretRoomCfgXml")]
    void CreateRoomConfigXml()
    {
        XmlDocument doc = new XmlDocument();
        XmlDeclaration xmlDecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
        doc.AppendChild(xmlDecl);

        XmlElement root = doc.CreateElement("RoomConfig");
        doc.AppendChild(root);

        // Only a single room element, Room1, is written.
        XmlElement room = doc.CreateElement("Room1");

        XmlElement paints = doc.CreateElement("Painting");
        room.AppendChild(paints);

        root.AppendChild(room);

        for(int i = 0; i < parent.childCount; i ++)
        {
            // Article numbers are one-based, so child 0 becomes Article1.
            XmlElement art = doc.CreateElement("Article" + (i+1));
            // Every article is written as displayed.
            art.SetAttribute("isDisplay", "True");
            // This is the id that MyConfigAssests assigns to the second child of "painting".
            string id = parent.GetChild(i).Find("painting").GetChild(1).name;
            art.SetAttribute("articleId", id);

            XmlElement pos = doc.CreateElement("pos");
            // Formatted invariantly, so the decimal separator is always a point.
            pos.SetAttribute("x", parent.GetChild(i).localPosition.x.ToString(CultureInfo.InvariantCulture));
            pos.SetAttribute("y", parent.GetChild(i).localPosition.y.ToString(CultureInfo.InvariantCulture));
            pos.SetAttribute("z", parent.GetChild(i).localPosition.z.ToString(CultureInfo.InvariantCulture));
            art.AppendChild(pos);

            XmlElement rot = doc.CreateElement("rot");
            // Uses localEulerAngles, which are in degrees.
            rot.SetAttribute("x", parent.GetChild(i).localEulerAngles.x.ToString(CultureInfo.InvariantCulture));
            rot.SetAttribute("y", parent.GetChild(i).localEulerAngles.y.ToString(CultureInfo.InvariantCulture));
            rot.SetAttribute("z", parent.GetChild(i).localEulerAngles.z.ToString(CultureInfo.InvariantCulture));
            art.AppendChild(rot);

            XmlElement sca = doc.CreateElement("sca");
            sca.SetAttribute("x", parent.GetChild(i).localScale.x.ToString(CultureInfo.InvariantCulture));
            sca.SetAttribute("y", parent.GetChild(i).localScale.y.ToString(CultureInfo.InvariantCulture));
            sca.SetAttribute("z", parent.GetChild(i).localScale.z.ToString(CultureInfo.InvariantCulture));
            art.AppendChild(sca);

            paints.AppendChild(art);
        }

        doc.Save(Application.dataPath + "/RoomConfig.xml");
    }
}

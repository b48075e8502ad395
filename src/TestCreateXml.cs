using System.Xml;
using UnityEngine;

public class TestCreateXml : MonoBehaviour
{
    public Transform parent;

    [ContextMenu("CretRoomCfgXml")]
    void CreateRoomConfigXml()
    {
        XmlDocument doc = new XmlDocument();
        XmlDeclaration xmlDecl;
        xmlDecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
        doc.AppendChild(xmlDecl);

        XmlElement root = doc.CreateElement("RoomConfig");
        doc.AppendChild(root);

        XmlElement room = doc.CreateElement("Room1");

        XmlElement paints = doc.CreateElement("Painting");
        room.AppendChild(paints);

        root.AppendChild(room);

        for(int i = 0; i < parent.childCount; i ++)
        {
            // Names are 1-based (Article1 for child 0).
            XmlElement art = doc.CreateElement("Article" + (i+1));
            // Always written as "True" whatever the booth's state.
            art.SetAttribute("isDisplay", "True");
            // Expects the id child named by ConfigAssests, and throws if a booth has no "painting"
            // child.
            string id = parent.GetChild(i).Find("painting").GetChild(1).name;
            art.SetAttribute("articleId", id);

            XmlElement pos = doc.CreateElement("pos");
            // Formatted with the current culture, so the decimal separator can be a comma.
            pos.SetAttribute("x", parent.GetChild(i).localPosition.x.ToString());
            pos.SetAttribute("y", parent.GetChild(i).localPosition.y.ToString());
            pos.SetAttribute("z", parent.GetChild(i).localPosition.z.ToString());
            art.AppendChild(pos);

            XmlElement rot = doc.CreateElement("rot");
            // Written as Unity reports them, in the range 0 to 360.
            rot.SetAttribute("x", parent.GetChild(i).localEulerAngles.x.ToString());
            rot.SetAttribute("y", parent.GetChild(i).localEulerAngles.y.ToString());
            rot.SetAttribute("z", parent.GetChild(i).localEulerAngles.z.ToString());
            art.AppendChild(rot);

            XmlElement sca = doc.CreateElement("sca");
            sca.SetAttribute("x", parent.GetChild(i).localScale.x.ToString());
            sca.SetAttribute("y", parent.GetChild(i).localScale.y.ToString());
            sca.SetAttribute("z", parent.GetChild(i).localScale.z.ToString());
            art.AppendChild(sca);

            paints.AppendChild(art);
        }

        // Overwrites any existing RoomConfig.xml.
        doc.Save(Application.dataPath + "/RoomConfig.xml");
    }
}

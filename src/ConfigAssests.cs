/*
 * Reads painting records from an XML file under the project's data folder and applies each record
 * to the matching booth under paintsDeport. Record i is paired with child i of paintsDeport, so
 * the order of the XML elements must match the order of the booths. For each record, an
 * ArticleProperty is built from the element name, author, size and type. The booth's "painting"
 * transform is then rescaled from the record's size. The context-menu method also renames the
 * painting's second child to the record id. The coroutine applies the same scaling without
 * renaming, one record per frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.IO;
using LitJson;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Metadata for one exhibit, filled from one XML record. Only id, author, size and type are set
/// here.
/// </summary>
public class ArticleProperty
{
    public string id;
    public bool isDisplay;
    public string name;
    public string author;
    public string years;
    /// <summary>
    /// Stored as (width, length, height), not in the XML's attribute order.
    /// </summary>
    public Vector3 size;
    public string type;
    public string savePath { get; private set; }
    public string collectPlace;

    /// <summary>
    /// Call this after author, type and id are set. For example, author "A", type "oil" and id "P1"
    /// give "A\oil\P1".
    /// </summary>
    public void SetSavePath()
    {
        savePath = author + @"\" + type + @"\" + id;
    }
}

public class MyConfigAssests : MonoBehaviour
{
    public Transform paintsDeport;
    public Material matSource;

    /// <summary>
    /// Runs from the component's inspector context menu, in the editor.
    /// </summary>
    [ContextMenu("ConfigAssests")]
    void ConfigAssests()
    {
        XmlDocument doc = new XmlDocument();
        XmlReaderSettings settings = new XmlReaderSettings();
        // Without this, comment nodes would appear among ChildNodes and shift the index that pairs
        // records with booths.
        settings.IgnoreComments = true;
        using (XmlReader reader = XmlReader.Create(Application.dataPath + "/DaVinci/Paintings2.xml", settings))
        {
            doc.Load(reader);
            reader.Close();
        }
        XmlNode root = doc.DocumentElement;
        // Each child element is one painting, and its tag name becomes the id.
        XmlNodeList paintings = root.ChildNodes;
        for (int i = 0; i < paintings.Count; i++)
        {
            XmlNode painting = paintings[i];
            ArticleProperty ap = new ArticleProperty();
            ap.id = painting.Name;
            // The record must contain author, size and type elements; if one is missing, the cast
            // yields null and the access throws.
            ap.author = (painting.SelectSingleNode("author") as XmlElement).InnerText;

            XmlElement elmSize = painting.SelectSingleNode("size") as XmlElement;
            // The size attributes must be numeric text that float.Parse accepts.
            float length = float.Parse(elmSize.GetAttribute("length"));
            float width = float.Parse(elmSize.GetAttribute("width"));
            float height = float.Parse(elmSize.GetAttribute("height"));
            ap.size = new Vector3(width, length, height);

            ap.type = (painting.SelectSingleNode("type") as XmlElement).InnerText;
            ap.SetSavePath();

            // Assumes paintsDeport has at least as many children as there are records, and that
            // each has a "painting" child.
            var go = paintsDeport.GetChild(i).Find("painting");
            // Centimetres become scale units. For example, length 77 and width 53 give (0.1, 0.77,
            // 0.53), with thickness fixed at 0.1.
            go.localScale = new Vector3(0.1f, length * 0.01f, width * 0.01f);
            // The painting's second child takes the record id; TestCreateXml later reads this name
            // back as articleId.
            go.GetChild(1).name = ap.id;
        }
        doc = null;
    }

    /// <summary>
    /// Yields after each record, so a long list is spread over several frames.
    /// </summary>
    IEnumerator LoadArtAssetAndroid()
    {
        XmlDocument doc = new XmlDocument();
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.IgnoreComments = true;
        using (XmlReader reader = XmlReader.Create(Application.dataPath + "/DaVinci/Paintings2.xml", settings))
        {
            doc.Load(reader);
            reader.Close();
        }
        XmlNode root = doc.DocumentElement;
        XmlNodeList paintings = root.ChildNodes;
        for (int i = 0; i < paintings.Count; i++)
        {
            XmlNode painting = paintings[i];
            ArticleProperty ap = new ArticleProperty
            {
                id = painting.Name,
                author = (painting.SelectSingleNode("author") as XmlElement).InnerText
            };

            XmlElement elmSize = painting.SelectSingleNode("size") as XmlElement;
            float length = float.Parse(elmSize.GetAttribute("length"));
            float width = float.Parse(elmSize.GetAttribute("width"));
            float height = float.Parse(elmSize.GetAttribute("height"));
            ap.size = new Vector3(width, length, height);

            ap.type = (painting.SelectSingleNode("type") as XmlElement).InnerText;
            ap.SetSavePath();

            var go = paintsDeport.GetChild(i).Find("painting");
            go.localScale = new Vector3(0.1f, length * 0.01f, width * 0.01f);

            yield return 0;
        }
        doc = null;
    }
}

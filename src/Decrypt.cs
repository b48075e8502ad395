/*
 * Checks an activation file before letting the app continue. CheckData reads an XML file named
 * TextName + "Data.xml" three directories above the persistent data path and takes the text of the
 * element selected by Gamename. It decrypts that text with AES and compares it to the device's
 * Android ID followed by Gamename. On a match it loads scene 1. Otherwise the TextMesh shows a
 * message for the step that failed, or the full text of any exception.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Xml;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Decrypt : MonoBehaviour
{
    

    [Header("解析密钥")]
    private string Key = "YOUR_32_CHARACTER_AES_KEY_HERE!!";

    public string Gamename;
    public string TextName = "School";

    private string stractivate = "";

    public TextMesh TM;

    
    void Start()
    {
        CheckData();
    }

    //加载Xml文件进行解码
    void CheckData()
    {
        try
        {
            string path = new DirectoryInfo(Application.persistentDataPath).Parent.Parent.Parent.FullName;
            if (Directory.Exists(path))
            {
                // Example: with TextName "School" the file looked for is School plus "Data.xml",
                // inside the directory found above.
                path = path + "/" + TextName + "Data.xml";
                if (File.Exists(path))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, loading does not fetch external resources that the XML
                    // references.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(path);
                    XmlNode rootNode = xmlDoc.DocumentElement;
                    // Gamename is used as an XPath expression relative to the root element, so it
                    // must name a child element for the check to pass.
                    if (rootNode.SelectSingleNode(Gamename) != null)
                    {
                        XmlNode node = rootNode.SelectSingleNode(Gamename);
                        stractivate = node.InnerText;
                        string decrypted = decrypt(stractivate);
                        string andid = GetAndroidID();
                        // A null result means decrypt failed and has already written its own
                        // message, so nothing more is shown.
                        if(decrypted==null)
                        {
                            return;
                        }
                        if (decrypted == andid + Gamename)
                        {
                            
                            SceneManager.LoadScene(1);
                        }
                        else
                        {
                            TM.text = "激活信息错误";
                            TM.text += "\nidname: " + decrypted;
                        }
                    }
                    else
                    {
                        TM.text = "未获得此应用权限";
                    }
                }
                else
                {
                    TM.text = "没有激活文件";
                }
            }
            else
            {
                // When the directory is missing, the path that was searched is shown in place of
                // an error message.
                TM.text = path;
            }
        }
        catch (System.Exception SysEx)
        {
            TM.text = SysEx.ToString();
        }
    }

    //AES解密
    string decrypt(string toD)
    {

        try
        {
            byte[] keyArray = Encoding.UTF8.GetBytes(Key);
            RijndaelManaged rDel = new RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = rDel.CreateDecryptor();
            byte[] toEncryptArray = System.Convert.FromBase64String(toD);
            byte[] resultArray = cTransform.TransformFinalBlock
                              (toEncryptArray, 0, toEncryptArray.Length);
            return Encoding.UTF8.GetString(resultArray);
        }
        catch
        {
            TM.text = "激活信息错误，请检查GameName和Key" ;
            return null;
        }

    }


    /// <summary>
    /// Calls into the Android runtime through JNI: it takes the current activity's content resolver
    /// and reads the android_id value from Settings.Secure.
    /// </summary>
    string GetAndroidID()//返回值是String
    {
        var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity");
        var contentResolver = activity.Call<AndroidJavaObject>("getContentResolver");
        var secure = new AndroidJavaClass("android.provider.Settings$Secure");
        var android_id = secure.CallStatic<string>("getString", contentResolver, "android_id");
        return android_id;

    }
}

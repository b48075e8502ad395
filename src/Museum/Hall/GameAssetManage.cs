/*
 * Prepares scene bundle loading for the hall and starts it when a scene is clicked. Awake creates
 * the persistent AssetBundles folder that GameAsset writes to. IEPrepare reads the cached XML
 * config from PlayerPrefs and, when allowed, downloads the server config; both are parsed into
 * ConfigData by _IEAnalyzeConfig. Clicks are ignored until isPrepareFinish is set. LoadScene then
 * either enters an already loaded scene or replaces the GameAsset component and hands it that
 * scene's local and server SceneData. StopLoading and GetLoadStatus read the current GameAsset's
 * loadStatus.
 */
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using Soldevo.Tools.Debug;

namespace Museum.Hall
{
    public class GameAssetManage : MonoBehaviour
    {
        public Transform hallLoadingUI;
        public bool isTest;
        /// <summary>
        /// Static so GameAsset can build its paths without a reference; it is only valid after
        /// Awake has run.
        /// </summary>
        public static string assetsPth;

        /// <summary>
        /// 判断所有准备工作是否已经完成
        /// </summary>
        bool isPrepareFinish;
        
        /// <summary>
        /// 将要加载的场景AB文件的主脚本
        /// </summary>
        public GameAsset willLoadGA;
        /// <summary>
        /// 加载场景UI的挂靠对象
        /// </summary>
        LoadingUI loadingUI;

        /// <summary>
        /// 当前想要加载的场景名
        /// </summary>
        string curWantLoadSceneName;

        [HideInInspector]
        public bool isLoading;

        #region Xml配置相关
        /// <summary>
        /// 本地配置文件的Key
        /// </summary>
        const string localConfigKey = "localConfig";
        
        /// <summary>
        /// 本地配置文件是否存在
        /// </summary>
        public bool isConifgLocalExist;

        /// <summary>
        /// 服务器端readme.xml的文件信息
        /// </summary>
        ConfigData serverConfigData;

        /// <summary>
        /// 本地readme.xml的文件信息
        /// </summary>
        ConfigData localConfigData;
        #endregion

        private void Awake()
        {
            isPrepareFinish = false;
            assetsPth = Application.persistentDataPath + "/AssetBundles";
            if (!Directory.Exists(assetsPth))
            {
                Directory.CreateDirectory(assetsPth);
            }
        }

        private void Start()
        {
            loadingUI = GameObserver.Inst.loadingUI;
            StartCoroutine("IEPrepare");
        }

        /// <summary>
        /// 加载场景时读取当前加载的状态
        /// </summary>
        public LoadStatus GetLoadStatus()
        {
            // Reports the status of the most recently created GameAsset.
            return willLoadGA.loadStatus;
        }

        /// <summary>
        /// 停止加载对应的元素
        /// </summary>
        /// <returns></returns>
        public bool StopLoading()
        {
            // Returns true when the current load may be abandoned. That is the case when it has
            // finished (None) or is downloading (Download), and isLoading is then cleared. In
            // Prepare or Loading a message is shown, false is returned and isLoading stays true.
            bool isStop = false;
            if (isLoading)
            {
                bool isShowMesg = true;
                string mesg = null;
                LoadStatus ls = willLoadGA.loadStatus;
                switch (ls)
                {
                    case LoadStatus.None:
                        isShowMesg = false;
                        isStop = true;
                        break;
                    case LoadStatus.Download:
                        isShowMesg = false;
                        // Besides the current bundle, every loaded bundle is unloaded, unused
                        // assets are released and a garbage collection is forced.
                        UnLoadAssetBundle();
                        Resources.UnloadUnusedAssets();
                        AssetBundle.UnloadAllAssetBundles(true);
                        System.GC.Collect();
                        var obj = Resources.FindObjectsOfTypeAll<AssetBundle>();
                        foreach (var v in obj)        //保险写法：卸载其他资源
                        {
                            v.Unload(true);
                        }
                        isStop = true;
                        break;
                    case LoadStatus.Prepare:
                        mesg = "请稍后再试";
                        break;
                    case LoadStatus.Loading:
                        mesg = "资源加载中，请稍等";
                        break;
                }
                if (isShowMesg)
                {
                    DontDestroy.Inst.ShowInetMesgKeep(mesg);
                }
                isLoading = !isStop;
            }
            return isStop;
        }

        /// <summary>
        /// 给场景名增加对应的后缀
        /// </summary>
        /// <param name="sceneABName">场景名</param>
        /// <returns></returns>
        private string AddSuffix(string sceneABName)
        {
            // For example, a scene named "Hall01" is lowercased by the caller and becomes
            // "hall01_focus.ab".
            sceneABName += "_focus.ab";
            return sceneABName;
        }

        /// <summary>
        /// 通过场景名加载场景
        /// </summary>
        public void LoadScene(Transform loadTra)
        {
            // Before preparation finishes, isLoading is false and a click on a new scene does
            // nothing.
            isLoading = isPrepareFinish;

            curWantLoadSceneName = null;
            string sceneName = loadTra.name;
            // The scene name comes from the clicked transform's name. A second click on the same
            // scene enters it if its bundle is ready and otherwise only logs.
            if (willLoadGA != null && willLoadGA.willLoadSceneName == sceneName)
            {
                print("点击相同的场景");
                if (willLoadGA.isLoadFinish)
                {
                    curWantLoadSceneName = sceneName;
                    print("场景加载完成，可以跳转");
                    GameObserver.Inst.loadingUI.SetLoading2DUI(true);
                    SceneManage.LoadScene(SceneType.None, curWantLoadSceneName);
                }
                else
                {
                    print("场景正在加载中，请稍等");
                }
                return;
            }

            print("点击不同的场景");
            if (isPrepareFinish)
            {
                // Any older GameAsset is destroyed, and Destroy takes effect at the end of the
                // frame. The new component starts with no bundle, so GameAsset.LoadScene always
                // goes through IELoadScene.
                willLoadGA = gameObject.GetComponent<GameAsset>();
                if (willLoadGA != null)
                {
                    Destroy(willLoadGA);
                }

                willLoadGA = gameObject.AddComponent<GameAsset>();
                willLoadGA.isTest = isTest;
                string sceneABName = AddSuffix(sceneName.ToLower());
                SceneData localSD = null;
                if (isConifgLocalExist)
                {
                    // TryGetValue leaves localSD null when the scene is not cached, and GameAsset
                    // then substitutes an empty SceneData.
                    localConfigData.sceneDic.TryGetValue(sceneName, out localSD);
                }
                // Without the server's config (offline, or its download failed) the saved one stands in.
                willLoadGA.LoadScene(loadTra, hallLoadingUI, sceneName, sceneABName, localSD, serverConfigData != null ? serverConfigData.sceneDic[sceneName] : localSD);
            }
        }

        #region 加载XML信息
        /// <summary>
        /// 加载XML信息
        /// </summary>
        private IEnumerator IEPrepare()
        {
            // With a cached config but no network, only the cache is used. Without a cache, a
            // download is always tried. isPrepareFinish is set even if the download fails.
            isPrepareFinish = false;
            isConifgLocalExist = PlayerPrefs.HasKey(localConfigKey);
            bool isDownloadConfig = true;
            if (isConifgLocalExist)
            {
                if (GameTools.NetWorkEnv == NetworkReachability.NotReachable)
                {
                    isDownloadConfig = false;
                }
                // The local config is parsed before the server one, so _IEAnalyzeConfig can
                // compare the two versions when deciding whether to save.
                yield return IELoadLocalConfig();                                                                                           //加载本地xml信息
            }
            if (isDownloadConfig)
            {
                yield return IELoadServerConfig();                 //加载服务器端的xml信息
            }
            isPrepareFinish = true;
            print("准备工作完成");
            yield return 0;
        }

        /// <summary>
        /// 加载本地存储的xml信息
        /// </summary>
        /// <returns></returns>
        private IEnumerator IELoadLocalConfig()
        {
            string xmlLocalValue = null;
            if (isConifgLocalExist)
            {
                xmlLocalValue = PlayerPrefs.GetString(localConfigKey);
                if (xmlLocalValue!=null)
                {
                    yield return _IEAnalyzeConfig(false, xmlLocalValue);
                }
            }
            yield return 0;
        }

        /// <summary>
        /// 从服务器加载最新的xml信息
        /// </summary>
        /// <returns></returns>
        private IEnumerator IELoadServerConfig()
        {
            // In test mode the config is read from a fixed local file instead of the network.
            string url = "http://assets.example/upload/Museum/Config/MuseumConfig.xml";
            if (isTest)
            {
                url = "F:\\Test\\AssetBundles\\Vinci\\MuseumConfig.xml";
                string xml = File.ReadAllText(url);
                yield return _IEAnalyzeConfig(true, xml);
            }
            else
            {
                using (UnityWebRequest www = UnityWebRequest.Get(url))
                {
                    www.SendWebRequest();
                    while (!www.isDone)
                    {
                        yield return 0;
                    }
                    yield return new WaitForSeconds(0.5f);

                    // On error serverConfigData is not set here, so LoadScene falls back to the
                    // local SceneData. The bytes are decoded with Encoding.Default.
                    if (string.IsNullOrEmpty(www.error))
                    {
                        string xmlValue = null;
                        xmlValue = System.Text.Encoding.Default.GetString(www.downloadHandler.data);
                        yield return _IEAnalyzeConfig(true, xmlValue);
                    }
                    else
                    {
                        _ShowMesg(ErrorCode.Net_LoadBoothConfig);
                    }
                    www.Abort();
                }
                yield return 0;
            }
        }

        /// <summary>
        /// 分析xml信息
        /// </summary>
        /// <param name="xmlValue">xml文件源信息</param>
        /// <returns></returns>
        private IEnumerator _IEAnalyzeConfig(bool isDownload,string xmlValue)
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlReaderSettings xsettings = new XmlReaderSettings();
            xsettings.IgnoreComments = true;
            // A null XmlResolver means external resources referenced by the XML are not fetched.
            xsettings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlValue), xsettings))
            {
                xmlDocument.Load(reader);
                reader.Close();
            }
            // Expected layout: the root element has an XmlVersion child and a Scenes child. Each
            // child of Scenes is one scene, with its element name as the key, a version attribute
            // and a serverPth child element.
            XmlNode rootNode = xmlDocument.DocumentElement;

            if (isDownload)
            {
                serverConfigData = new ConfigData();
                serverConfigData.version = rootNode.SelectSingleNode("XmlVersion").InnerText;
            }
            else
            {
                localConfigData = new ConfigData();
                localConfigData.version = rootNode.SelectSingleNode("XmlVersion").InnerText;
            }

            XmlNodeList valueList = rootNode.SelectSingleNode("Scenes").ChildNodes;
            // One frame is yielded per scene. Dictionary.Add throws if two scene elements share a
            // name.
            foreach (XmlElement element in valueList)
            {
                SceneData sd = new SceneData();
                sd.name = element.Name;
                sd.version = element.GetAttribute("version");
                sd.serverPth = element.SelectSingleNode("serverPth").InnerText;
                if (isDownload)
                {
                    serverConfigData.sceneDic.Add(sd.name, sd);
                }
                else
                {
                    localConfigData.sceneDic.Add(sd.name, sd);
                }
                yield return 0;
            }
            if (isDownload)
            {
                bool isNeedSaveConfig = true;
                // The downloaded XML overwrites the cache unless a cache exists with the same
                // XmlVersion string.
                if (isConifgLocalExist&&serverConfigData.version==localConfigData.version)
                {
                    isNeedSaveConfig = false;
                }

                if (isNeedSaveConfig)
                {
                    PlayerPrefs.SetString(localConfigKey, xmlValue);
                }
                yield return new WaitForSeconds(0.5f);
            }
        }
        #endregion

        /// <summary>
        /// 展示相关的进度条
        /// </summary>
        /// <param name="r">具体的渲染器</param>
        /// <param name="v">传递参数</param>
        public static void SetMeshRender(Renderer r, float v)
        {
            // The renderer's current property block is read, _Progress is set, and the block is
            // written back. This changes one renderer without creating a new material.
            mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(mpb);
            mpb.SetFloat("_Progress", v);
            r.SetPropertyBlock(mpb);
            mpb = null;
        }
        static MaterialPropertyBlock mpb;

        private void _ShowMesg(ErrorCode ec)
        {
            DontDestroy.Inst.ShowInetMesg(ec);
        }

        /// <summary>
        /// 手动释放AssetBundle资源
        /// </summary>
        public void UnLoadAssetBundle()
        {
            if (willLoadGA != null)
            {
                willLoadGA.UnLoadAB();
            }
        }
    }
}

/*
 * Loads the AssetBundle for one hall scene and drives that scene's in-world loading bar. LoadScene
 * puts a copy of the loading UI under the clicked scene and then starts IELoadScene. IELoadScene
 * calls _CheckLocalAssets, then compares the local and server SceneData to choose a download or a
 * load from disk. IEUnload always runs first to release every loaded bundle. On success the
 * component keeps the bundle in willLoadSceneAB and sets isLoadFinish; on failure it reports an
 * ErrorCode and quits the application. loadStatus is the shared state that GameAssetManage reads
 * to decide whether loading may be stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using Soldevo.Tools.Debug;
using Soldevo.Tools;

namespace Museum.Hall
{
    public class GameAsset : MonoBehaviour
    {
        /// <summary>
        /// When true, bundles are read from a fixed folder on disk rather than fetched with
        /// UnityWebRequest; GameAssetManage copies its own flag here right after adding the
        /// component.
        /// </summary>
        [HideInInspector]
        public bool isTest;
        /// <summary>
        /// Moves from Prepare in LoadScene to Download or Loading in the coroutines, and to None
        /// once the bundle is ready; GameAssetManage.StopLoading branches on it.
        /// </summary>
        public LoadStatus loadStatus;
        /// <summary>
        /// True only while IELoadScene is running; it is cleared on every path that leaves the
        /// coroutine except the no-network timeout.
        /// </summary>
        public bool isAssetLoading;
        /// <summary>
        /// 判断的是assets完全加载完成的时期
        /// </summary>
        public bool isLoadFinish;
        /// <summary>
        /// 想要加载的场景的AB文件名
        /// </summary>
        string willLoadSceneABName;
        /// <summary>
        /// 想要加载的场景的名字
        /// </summary>
        public string willLoadSceneName;
        /// <summary>
        /// 将要加载的场景的AB文件
        /// </summary>
        AssetBundle willLoadSceneAB;

        /// <summary>
        /// 加载UI
        /// </summary>
        LoadingUI loadingUI;

        /// <summary>
        /// 本地存储的场景信息
        /// </summary>
        public SceneData localSD;
        /// <summary>
        /// 服务器存储的场景信息
        /// </summary>
        public SceneData serverSD;
        /// <summary>
        /// 场景UI
        /// </summary>
        Transform sceneUITra;
        /// <summary>
        /// 进度条
        /// </summary>
        Renderer loadBarRender;
        /// <summary>
        /// 加载状态文本
        /// </summary>
        TextMesh loadState;
        /// <summary>
        /// 加载百分比文本
        /// </summary>
        TextMesh loadValue;
        /// <summary>
        /// 本地AB资源的路径
        /// </summary>
        string assetsLocalPth;
        /// <summary>
        /// 是否加载服务器的AB资源
        /// </summary>
        bool isLoadServerAsset;
        /// <summary>
        /// 本地是否已存在场景的AB资源
        /// </summary>
        public bool isAssetsLocalExist;

        /// <summary>
        /// 销毁时调用该方法
        /// </summary>
        void OnDestroy()
        {
            // loadBarRender is only assigned by LoadScene, and its parent is the loading UI copy
            // made there, so destroying the component also removes that copy.
            print("销毁GameAsset");
            if (loadBarRender != null)
            {
                Destroy(loadBarRender.transform.parent.gameObject);
            }
        }

        private void Awake()
        {
            isAssetLoading = false;
            isLoadFinish = false;
        }

        private void Start()
        {
            loadingUI = GameObserver.Inst.loadingUI;
        }

        /// <summary>
        /// 设置进度条
        /// </summary>
        /// <param name="value"></param>
        /// <param name="curPart"></param>
        /// <param name="totalPart"></param>
        private void SetProgressBar(float value,float curPart,float totalPart)
        {
            // For example, value 0.4 with curPart 1 of totalPart 2 gives 0.5 + 0.2 = 0.7, which
            // shows "70%".
            float progress = ShowLoading(value, curPart, totalPart);
            loadValue.text = (int)(progress * 100) + "%";
            GameAssetManage.SetMeshRender(loadBarRender,progress);
        }

        /// <summary>
        /// 加载场景
        /// </summary>
        /// <param name="sceneName">场景名</param>
        /// <param name="localSD">本地存储的场景数据</param>
        /// <param name="serverSD">服务器存储的场景数据</param>
        public void LoadScene(Transform sceneUiTra,Transform hallLoadingUi,string sceneName,string abName,SceneData localSD,SceneData serverSD)
        {
            print("准备");
            loadStatus = LoadStatus.Prepare;
            isLoadFinish = false;
            sceneUITra = sceneUiTra;
            // A fresh copy is made on each call and parented under the scene's own transform, so
            // the bar appears on the clicked scene; local position, rotation and scale are reset
            // to match the parent.
            Transform loadUI = Instantiate(hallLoadingUi);
            loadUI.gameObject.SetActive(true);
            loadUI.parent = sceneUITra;
            loadUI.localPosition = Vector3.zero;
            loadUI.localEulerAngles = Vector3.zero;
            loadUI.localScale = Vector3.one;

            // Transform.Find with a plain name only searches direct children of the copy.
            GameObject loadBar = loadUI.Find("LoadingBar").gameObject;
            if (loadBar != null)
            {
                loadBarRender = loadBar.GetComponent<MeshRenderer>();
            }

            GameObject loadStateObj = loadUI.Find("loadState").gameObject;
            if (loadStateObj != null)
            {
                loadState = loadStateObj.GetComponent<TextMesh>();
                loadState.text = "加载中...";
            }

            GameObject loadValueObj = loadUI.Find("loadValue").gameObject;
            if (loadValueObj != null)
            {
                loadValue = loadValueObj.GetComponent<TextMesh>();
                loadValue.text = "1%";
            }

            this.localSD = localSD;
            // An empty SceneData has a null version, so IELoadScene sees a version mismatch and
            // downloads.
            if (localSD == null)
            {
                this.localSD = new SceneData();
            }
            this.serverSD = serverSD;
            willLoadSceneName = sceneName;
            willLoadSceneABName = abName;

            // willLoadSceneAB is only set by this component's own load coroutines, so the scene is
            // entered at once only when this instance already holds its bundle.
            if (willLoadSceneAB)
            {
                print("ab存在直接读取");
                GameObserver.Inst.loadingUI.SetLoading2DUI(true);
                SceneManage.LoadScene(SceneType.None, willLoadSceneName);
            }
            else
            {
                print("加载ab");
                StartCoroutine("IELoadScene");
            }
        }

        /// <summary>
        /// 协程加载场景的AB资源
        /// </summary>
        /// <returns></returns>
        IEnumerator IELoadScene()
        {
            // The order matters: _CheckLocalAssets sets isAssetsLocalExist, which the next line
            // uses.
            isAssetLoading = true;
            _CheckLocalAssets();
            // Download when there is no server data, when the versions differ, or when the file is
            // missing. For example, local "2" and server "3" downloads; "3" and "3" with the file
            // present loads from disk.
            isLoadServerAsset = serverSD == null || (localSD.version != serverSD.version) || !isAssetsLocalExist;
            if (isLoadServerAsset)
            {
                #region 没网的情况下处理
                if (GameTools.NetWorkEnv == UnityEngine.NetworkReachability.NotReachable)
                {
                    float timeCount = 0;
                    DontDestroy.Inst.ShowInetMesgKeep("无法连接网络...");
                    // Polls once per frame. Time.deltaTime is summed, so after about 60 seconds
                    // offline the user is told to restart and the coroutine ends, leaving the
                    // bundle unloaded.
                    while (GameTools.NetWorkEnv == UnityEngine.NetworkReachability.NotReachable)
                    {
                        timeCount += Time.deltaTime;
                        if (timeCount > 60)
                        {
                            DontDestroy.Inst.ShowInetMesgKeep("网络错误，请重启软件");
                            yield break;
                        }
                        yield return null;
                    }
                }
                #endregion

                loadStatus = LoadStatus.Download;
                HallManage hm = FindObjectOfType<HallManage>();
                if (hm != null)
                {
                    hm.SetJudgeDownloadUI(true);
                }
                // Waits frame by frame until HallManage records the user's answer to the download
                // prompt.
                while (hm.judgingDownload == Download.Null)
                {
                    yield return null;
                }
                if (hm.judgingDownload == Download.Yes)
                {
                    // Unity will not load a bundle that is already loaded, so every loaded bundle
                    // is unloaded before the new one is fetched.
                    yield return IEUnload();
                    yield return IELoadServerAsset();
                }
                else
                {
                    isAssetLoading = false;
                    // If the user declines, the GameAsset component is removed. A later click on a
                    // scene then goes through GameAssetManage.LoadScene, which adds a new one.
                    GameAsset ga = GetComponent<GameAsset>();
                    if (ga != null)
                    {
                        Destroy(ga);
                    }
                    yield break;
                }
            }
            else
            {
                loadStatus = LoadStatus.Loading;
                yield return IEUnload();
                yield return IELoadLocalAsset();
            }

            isAssetLoading = false;
            // A null bundle means the chosen source failed, including the case where serverSD is
            // null and IELoadServerAsset does nothing. The matching error is shown and the
            // application quits two seconds later.
            if (willLoadSceneAB == null)
            {
                if (isLoadServerAsset)
                {
                    _ShowMesg(ErrorCode.Net_LoadAsset);
                }
                else
                {
                    _ShowMesg(ErrorCode.Local_LoadAssets);
                }
                yield return new WaitForSeconds(2f);
                Application.Quit();
            }
            else
            {
                // isLoadFinish lets the next click on the same scene in GameAssetManage.LoadScene
                // switch scenes; SetProgressBar(1, 0, 1) gives 0/1 + 1/1, a full bar.
                isLoadFinish = true;
                print(willLoadSceneName + "，加载完成");
                loadState.text = "点击进入";
                SetProgressBar(1, 0, 1);
                loadStatus = LoadStatus.None;
            }
            yield return 0;
        }

        /// <summary>
        /// 检测本地文件
        /// </summary>
        private void _CheckLocalAssets()
        {
            // GameAssetManage.Awake must have set assetsPth before this runs; the Scenes folder is
            // created on first use.
            string scenePth = Path.Combine(GameAssetManage.assetsPth, "Scenes");
            if (!Directory.Exists(scenePth))
            {
                Directory.CreateDirectory(scenePth);
            }
            assetsLocalPth = Path.Combine(scenePth, willLoadSceneABName);
            // If the bundle name resolves outside the Scenes folder, the local path is dropped and
            // the file counts as absent, which forces a download.
            if (!_IsInsideFolder(scenePth, assetsLocalPth))
            {
                assetsLocalPth = null;
                isAssetsLocalExist = false;
                return;
            }
            isAssetsLocalExist = File.Exists(assetsLocalPth);
        }

        private static bool _IsInsideFolder(string baseDir, string path)
        {
            // Both paths are made absolute, and a trailing separator is added to the folder. This
            // stops a folder such as "Scenes2" from passing as inside "Scenes", and a name with
            // ".." that resolves elsewhere fails the ordinal prefix test.
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// 加载服务器端的信息
        /// </summary>
        /// <returns></returns>
        private IEnumerator IELoadServerAsset()
        {
            if (serverSD != null)
            {
                string path = serverSD.serverPth;
                // serverPth is joined by plain concatenation, so it must already end with a
                // separator.
                path += willLoadSceneABName;
                loadState.text = "下载中...";
                AssetBundleCreateRequest sceneABRequest;
                if (isTest)
                {
                    path = "F:\\Test\\AssetBundles\\Vinci\\" + willLoadSceneABName;
                    
                    sceneABRequest = AssetBundle.LoadFromFileAsync(path);
                    while (!sceneABRequest.isDone)
                    {
                        SetProgressBar(sceneABRequest.progress, 0, 1);
                        loadStatus = LoadStatus.Download;
                        yield return 0;
                    }
                    willLoadSceneAB = sceneABRequest.assetBundle;
                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    // Downloaded bytes fill the first half of the bar (part 0 of 2), and turning
                    // them into a bundle fills the second half (part 1 of 2).
                    using (UnityWebRequest www = UnityWebRequest.Get(path))
                    {
                        www.SendWebRequest();
                        while (!www.isDone)
                        {
                            SetProgressBar(www.downloadProgress, 0, 2);
                            loadStatus = LoadStatus.Download;
                            yield return 0;
                        }
                        yield return new WaitForSeconds(0.5f);
                        // Leaving early keeps willLoadSceneAB null, so IELoadScene then shows its
                        // own error and quits.
                        if (www.isNetworkError)
                        {
                            _ShowMesg(ErrorCode.Net_LoadAsset_Network);
                            yield break;
                        }
                        else if (www.isHttpError)
                        {
                            _ShowMesg(ErrorCode.Net_LoadAsset_Http);
                            yield break;
                        }
                        else
                        {
                            var stream = www.downloadHandler.data;

                            try
                            {
                                // The bytes are saved so the next run can load from disk. If
                                // saving throws, including when assetsLocalPth was nulled by
                                // _CheckLocalAssets, only a message is shown and the bundle is
                                // still built from memory.
                                using (FileStream fls = new FileStream(assetsLocalPth, FileMode.Create))
                                {
                                    fls.Write(stream, 0, stream.Length);
                                    fls.Flush();
                                    fls.Dispose();
                                }
                            }
                            catch
                            {
                                _ShowMesg(ErrorCode.Local_SaveAssets);
                            }

                            loadStatus = LoadStatus.Loading;
                            sceneABRequest = AssetBundle.LoadFromMemoryAsync(stream);
                            while (!sceneABRequest.isDone)
                            {
                                SetProgressBar(sceneABRequest.progress, 1, 2);
                                loadStatus = LoadStatus.Loading;
                                yield return 0;
                            }
                            willLoadSceneAB = sceneABRequest.assetBundle;
                            www.Dispose();
                            yield return new WaitForSeconds(0.5f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 加载本地的AB资源
        /// </summary>
        /// <returns></returns>
        private IEnumerator IELoadLocalAsset()
        {
            // A local load maps its progress onto the whole bar as a single part.
            AssetBundleCreateRequest sceneABRequest = AssetBundle.LoadFromFileAsync(assetsLocalPth);
            while (!sceneABRequest.isDone)
            {
                loadStatus = LoadStatus.Loading;
                SetProgressBar(sceneABRequest.progress, 0, 1);
                yield return 0;
            }
            willLoadSceneAB = sceneABRequest.assetBundle;
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// 卸载之前使用的所有AB资源
        /// </summary>
        /// <returns></returns>
        private IEnumerator IEUnload()
        {
            {
                // Lists every AssetBundle currently in memory, not just this component's bundle.
                // Unload(true) also destroys objects already loaded from each one, and each unload
                // waits for the end of a frame.
                var obj = Resources.FindObjectsOfTypeAll<AssetBundle>();
                yield return new WaitForEndOfFrame();
                foreach (var v in obj)        //保险写法：卸载其他资源
                {
                    v.Unload(true);         //作用：从内存中卸载指定AB资源    
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        /// <summary>
        /// 展示进度条的转化进度
        /// </summary>
        /// <param name="value">当前部分的进度</param>
        /// <param name="curPart">当前部分</param>
        /// <param name="totalPart">总部分数</param>
        public float ShowLoading(float value, float curPart, float totalPart)
        {
            // If curPart is not below totalPart the result is 1. Otherwise the finished parts
            // count as curPart/totalPart and the current part adds its share, so value 1 with
            // curPart 0 and totalPart 1 also gives 1.
            float progress = 1;
            if (curPart < totalPart)
            {
                progress = curPart / totalPart + value / totalPart;
            }
            return progress;
        }

        /// <summary>
        /// 手动释放AssetBundle
        /// </summary>
        public void UnLoadAB()
        {
            // Unload(true) also destroys the objects loaded from the bundle;
            // GameAssetManage.UnLoadAssetBundle calls this.
            if (willLoadSceneAB!=null)
            {
                willLoadSceneAB.Unload(true);
            }
        }

        private void _ShowMesg(ErrorCode ec)
        {
            DontDestroy.Inst.ShowInetMesg(ec);
        }
    }

    /// <summary>
    /// 场景数据
    /// </summary>
    [System.Serializable]
    public class SceneData
    {
        /// <summary>
        /// name is the scene's XML element name, version is compared as a plain string, and
        /// serverPth is the download folder that the bundle file name is appended to.
        /// </summary>
        public string name;
        public string version;
        public string serverPth;

        public SceneData()
        {
            name = version = serverPth = null;
        }
    }

    /// <summary>
    /// 配置文件的类型
    /// </summary>
    public class ConfigData
    {
        /// <summary>
        /// xml版本号
        /// </summary>
        public string version;
        /// <summary>
        /// 场景信息存储字典
        /// </summary>
        public Dictionary<string, SceneData> sceneDic;

        /// <summary>
        /// sceneDic is keyed by scene element name and filled by GameAssetManage._IEAnalyzeConfig.
        /// </summary>
        public ConfigData()
        {
            version = null;
            sceneDic = new Dictionary<string, SceneData>();
        }
    }
}

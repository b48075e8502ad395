/*
 * Builds the hall's scene thumbnail pages from a JSON list of SceneConfig. Start creates the
 * HallSceneImages cache folder and starts IELoadServerHallConfig, which reads the JSON from
 * StreamingAssets in test mode and from the server otherwise. IEAnalyzeConfig fills sceneImageDic
 * with one texture per scene, taken from the local cache or downloaded and then cached.
 * ShowTotalPage lays out page buttons and shows page 0. ShowPage fills the fixed slots of a page
 * layout with those textures: 7 slots on the first page and 12 on each later one.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using UnityEngine.UI;
using Soldevo.Tools.Debug;

namespace Museum.Hall
{
    public class SceneConfig
    {
        /// <summary>
        /// 名
        /// </summary>
        public string Name;
        /// <summary>
        /// 版本号
        /// </summary>
        public string ImageVersion;
        /// <summary>
        /// 图片的地址存储
        /// </summary>
        public string ImagePth;
    }

    public class HallConfigManage : MonoBehaviour
    {
        public bool isTest;
        public Transform sceneUIRoot;
        public Transform pageUIRoot;
        /// <summary>
        /// 当前展示的场景展示的Ui根节点
        /// </summary>
        Transform curPageUIRoot;
        /// <summary>
        /// 存储场景的本地位置
        /// </summary>
        string localSceneImagePth;
        /// <summary>
        /// 场景的总数
        /// </summary>
        int TotalSceneNums;

        /// <summary>
        /// 当前页码
        /// </summary>
        int curPageIndex;
        /// <summary>
        /// 第一页的数量
        /// </summary>
        const int FirstPageNums = 7;
        /// <summary>
        /// 其它页的数量
        /// </summary>
        const int OtherPageNums = 12;
        /// <summary>
        /// 场景纹理信息
        /// </summary>
        public Dictionary<string, Texture2D> sceneImageDic;
        /// <summary>
        /// 加载UI
        /// </summary>
        public LoadingUI loading;

        private void Start()
        {
            localSceneImagePth = Path.Combine(Application.persistentDataPath, "HallSceneImages");
            if (!Directory.Exists(localSceneImagePth))
            {
                Directory.CreateDirectory(localSceneImagePth);
            }
            StartCoroutine("IELoadServerHallConfig");
        }

        /// <summary>
        /// 加载服务器存储的展馆大厅信息
        /// </summary>
        /// <returns></returns>
        private IEnumerator IELoadServerHallConfig()
        {
            loading.SetLoading2DUI(true);
            if (isTest)
            {
                string url = Path.Combine(Application.streamingAssetsPath, "HallConfig.json");
                string jsonValue = File.ReadAllText(url);
                yield return IEAnalyzeConfig(jsonValue);
            }
            else
            {
                string url = "http://assets.example/upload/Museum/Config/HallConfig.json";
                using (UnityWebRequest www = UnityWebRequest.Get(url))
                {
                    www.SendWebRequest();
                    while (!www.isDone)
                    {
                        yield return 0;
                    }
                    yield return new WaitForSeconds(0.5f);

                    if (string.IsNullOrEmpty(www.error))
                    {
                        string jsonValue = null;
                        jsonValue = System.Text.Encoding.Default.GetString(www.downloadHandler.data);
                        yield return IEAnalyzeConfig(jsonValue);
                    }
                    else
                    {
                        _ShowMesg(ErrorCode.Net_LoadHallConfig);
                        loading.SetLoading2DUI(false);
                    }
                }
            }
            yield return 0;
        }

        /// <summary>
        /// 分析服务器存储的展馆大厅信息
        /// </summary>
        /// <param name="serverValue"></param>
        /// <returns></returns>
        private IEnumerator IEAnalyzeConfig(string serverValue)
        {
            #region 文件存储
            // LitJson maps each array element onto SceneConfig by the field names Name,
            // ImageVersion and ImagePth.
            SceneConfig[] scConfigs = JsonMapper.ToObject<SceneConfig[]>(serverValue);
            if (scConfigs == null)
            {
                _ShowMesg(ErrorCode.Net_AnalyHallConfig);
                loading.SetLoading2DUI(false);
                yield break;
            }
            TotalSceneNums = scConfigs.Length;

            // Textures from an earlier parse are destroyed before the dictionary is replaced.
            if (sceneImageDic != null)
            {
                foreach (var v in sceneImageDic)
                {
                    Destroy(v.Value);
                }
            }
            sceneImageDic = new Dictionary<string, Texture2D>();

            foreach (var v in scConfigs)
            {
                // A small placeholder; LoadImage later resizes it to the decoded image.
                Texture2D curSceneTex = new Texture2D(5, 5);
                bool isNeedLoadImage = true;
                string curScName = v.Name;
                byte[] imageValue = null;
                string localScImagePth = Path.Combine(localSceneImagePth, curScName + ".jpg");
                // Entries whose Name resolves outside the cache folder are skipped and their
                // placeholder is destroyed.
                if (!_IsInsideFolder(localSceneImagePth, localScImagePth))
                {
                    Destroy(curSceneTex);
                    continue;
                }
                #region 使用本地的缓存信息
                if (File.Exists(localScImagePth))
                {
                    imageValue = File.ReadAllBytes(localScImagePth);
                }
                #endregion
                else
                {
                    #region 从文件夹中获取
                    if (isTest)
                    {
                        string path = Path.Combine("F:\\Test\\MuseumHall", curScName + ".jpg");
                        if (File.Exists(path))
                        {
                            imageValue = File.ReadAllBytes(path);
                        }
                    }
                    #endregion

                    #region 从服务器获取
                    else
                    {
                        // The image URL is ImagePth followed by the scene name and ".jpg", so
                        // ImagePth must end with a separator.
                        UnityWebRequest www = new UnityWebRequest(v.ImagePth + curScName + ".jpg");
                        www.downloadHandler = new DownloadHandlerTexture(true);
                        www.SendWebRequest();
                        while (!www.isDone)
                        {
                            yield return 0;
                        }

                        if (string.IsNullOrEmpty(www.error))
                        {
                            // DownloadHandlerTexture has already decoded the image, so the
                            // placeholder is replaced and the later LoadImage step is skipped.
                            isNeedLoadImage = false;
                            Destroy(curSceneTex);
                            curSceneTex = ((DownloadHandlerTexture)www.downloadHandler).texture;
                            imageValue = ((DownloadHandlerTexture)www.downloadHandler).data;
                        }
                        else
                        {
                            print(www.error);
                        }
                        www.Dispose();
                    }
                    #endregion
                    // Only fetched images are written to the cache; a cached image is not
                    // rewritten.
                    if (imageValue!=null)
                    {
                        File.WriteAllBytes(localScImagePth, imageValue);
                    }
                }
                if (imageValue!=null)
                {
                    if (isNeedLoadImage)
                    {
                        curSceneTex.LoadImage(imageValue);
                    }
                    // If the JSON repeats a name, the later entry's texture replaces the earlier
                    // one in the dictionary.
                    if (!sceneImageDic.ContainsKey(curScName))
                    {
                        sceneImageDic.Add(curScName, curSceneTex);
                    }
                    else
                    {
                        sceneImageDic[curScName] = curSceneTex;
                    }
                }
                else
                {
                    Destroy(curSceneTex);
                }

                imageValue = null;
            }
            #endregion
            ShowTotalPage();
            yield return 0;
            loading.SetLoading2DUI(false);
        }

        /// <summary>
        /// 显示场景的总页码
        /// </summary>
        private void ShowTotalPage()
        {
            //生成新的Page
            int oldPageCount = pageUIRoot.childCount;
            // Child 0 is kept as the template button; the others are destroyed at the end of the
            // frame, so the indices stay valid during the loop.
            for (int i = 1; i < oldPageCount; i++)
            {
                Destroy(pageUIRoot.GetChild(i).gameObject);
            }

            float totalScNum = sceneImageDic.Count;
            print("几个场景:" + totalScNum);
            if (totalScNum > FirstPageNums)
            {
                // totalScNum is a float, so the division is not truncated. For example, 20 scenes
                // give ceil(13/12) + 1 = 3 pages, and 7 or fewer scenes add no buttons.
                int curPageNums = Mathf.CeilToInt((totalScNum - FirstPageNums) / OtherPageNums) + 1;
                float pageBaseX;
                const float pageOffset = 0.6f;
                // Buttons are 0.6 apart and centred on 0. For 3 pages the start is -0.6, giving
                // -0.6, 0 and 0.6; for 2 pages it is -0.3, giving -0.3 and 0.3.
                if (curPageNums % 2 == 0)
                {
                    pageBaseX = -pageOffset * (curPageNums * 0.5f - 1) - pageOffset * 0.5f;
                }
                else
                {
                    pageBaseX = -pageOffset * ((curPageNums - 1) * 0.5f);
                }
                Transform page = pageUIRoot.GetChild(0);
                Vector3 pageNewPos = page.localPosition;
                pageNewPos.x = pageBaseX;
                page.localPosition = pageNewPos;

                for (int i = 1; i < curPageNums; i++)
                {
                    Transform pageNew = Instantiate(page);
                    pageNew.parent = pageUIRoot;
                    pageNew.name = "Page_" + i;
                    pageNewPos.x += pageOffset;
                    pageNew.localPosition = pageNewPos;
                }
            }

            //隐藏场景UI
            foreach (Transform v in sceneUIRoot)
            {
                v.gameObject.SetActive(false);
            }
            ShowPage(0);
        }

        /// <summary>
        /// 展示某页的场景
        /// </summary>
        /// <param name="pageIndex"></param>
        public void ShowPage(int pageIndex)
        {
            curPageIndex = pageIndex;
            if (curPageUIRoot != null)
            {
                curPageUIRoot.gameObject.SetActive(false);
            }
            // sceneUIRoot child 0 is the 7-slot first page, and child 1 is reused for every later
            // page.
            curPageUIRoot = sceneUIRoot.GetChild(curPageIndex == 0 ? 0 : 1);
            curPageUIRoot.gameObject.SetActive(true);

            int totalScenes = sceneImageDic.Count;
            string[] scNames = new string[totalScenes];
            sceneImageDic.Keys.CopyTo(scNames, 0);

            // For example, page 2 covers indices 7 + 12 = 19 up to 31. Slots past the last scene
            // are hidden.
            int pageBeginIndex = curPageIndex == 0 ? 0 : FirstPageNums + OtherPageNums * (curPageIndex - 1);
            int pageEndIndex = curPageIndex == 0 ? FirstPageNums : pageBeginIndex + OtherPageNums;
            for (int i = pageBeginIndex; i < pageEndIndex; i++)
            {
                GameObject gameObj = curPageUIRoot.GetChild(i - pageBeginIndex).gameObject;
                if (i < totalScenes)
                {
                    gameObj.SetActive(true);
                    // The slot's object name becomes the scene key, and GameAssetManage.LoadScene
                    // reads the scene name from the name of the transform it is given.
                    gameObj.name = scNames[i];
                    _SetMeshRender(gameObj.GetComponent<MeshRenderer>(), sceneImageDic[gameObj.name]);
                }
                else
                {
                    gameObj.SetActive(false);
                }
            }
            scNames = null;
        }

        /// <summary>
        /// 设置场景的图片信息
        /// </summary>
        /// <param name="r"></param>
        /// <param name="t"></param>
        private void _SetMeshRender(Renderer r, Texture2D t)
        {
            // A property block sets each slot's _MainTex without creating a separate material for
            // every slot.
            mpb = new MaterialPropertyBlock();
            r.GetPropertyBlock(mpb);
            mpb.SetTexture("_MainTex", t);
            r.SetPropertyBlock(mpb);
            mpb = null;
        }

        MaterialPropertyBlock mpb;

        private static bool _IsInsideFolder(string baseDir, string path)
        {
            // The folder gets a trailing separator so that only paths truly inside it pass the
            // ordinal prefix test.
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, System.StringComparison.Ordinal);
        }

        private void _ShowMesg(ErrorCode ec)
        {
            DontDestroy.Inst.ShowInetMesg(ec);
        }
    }
}

// Stand-in for the Unity engine: web requests over real HTTP (HttpClient follows the http_proxy setting), asset bundles and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    // Holds the bytes it was loaded from; what is inside is not read.
    public class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        internal byte[] bytes;

        static AssetBundleCreateRequest Load(byte[] data)
        {
            AssetBundle ab = data == null ? null : new AssetBundle { bytes = data };
            if (ab != null) loaded.Add(ab);
            // The request comes back already finished with progress 1, whereas Unity's asset
            // bundle loading completes over later frames.
            return new AssetBundleCreateRequest { assetBundle = ab, progress = 1, isDone = true };
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return Load(File.Exists(path) ? File.ReadAllBytes(path) : null); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return Load(binary); }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (AssetBundle ab in loaded.ToArray()) ab.Unload(unloadAllObjects); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(this);
            destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Searches only bundles loaded through this stub, whereas Unity returns every loaded
        /// object of the type, including scene objects and assets.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return AssetBundle.loaded.OfType<T>().ToArray(); }
        /// <summary>
        /// Frees nothing and returns an already finished operation, unlike Unity, which unloads
        /// unreferenced assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { progress = 1, isDone = true }; }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return data == null ? null : Encoding.UTF8.GetString(data); } }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D textureValue;
        /// <summary>
        /// The readable flag is ignored here; in Unity it decides whether the texture's pixels stay
        /// readable from script.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }

        public Texture2D texture
        {
            get
            {
                if (textureValue == null && data != null)
                {
                    textureValue = new Texture2D(2, 2);
                    textureValue.LoadImage(data);
                }
                return textureValue;
            }
        }
    }

    // Completes on its own while frames run on.
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly string url;
        string method = "GET";
        WWWForm form;
        Task task;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public bool isDone { get { return task != null && task.IsCompleted; } }
        public float downloadProgress { get { return isDone ? 1 : 0; } }

        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() }; }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri) { method = "POST", form = formData, downloadHandler = new DownloadHandlerBuffer() };
        }

        public void SendWebRequest() { task = Send(); }

        async Task Send()
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
                using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                    if (downloadHandler != null) downloadHandler.data = body;
                    if (!response.IsSuccessStatusCode)
                    {
                        isHttpError = true;
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                error = e is OperationCanceledException ? "Request aborted" : e.Message;
            }
        }

        public void Abort() { cancel.Cancel(); }
        public void Dispose() { cancel.Dispose(); }
    }
}

/*
 * Captures the main camera into a fixed 1920x1080 texture, shows it as a preview sprite in a
 * confirmation panel, and on confirmation writes it as a PNG to a screenshots folder and asks the
 * Android media scanner to index it. Start wires the three buttons. The previewT2d texture is the
 * shared state: OnScreenshot creates it and OnConfirmSave reads it, so a save depends on a capture
 * having happened first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Museum
{
    public class ScreenShot : MonoBehaviour
    {
        public Button screenshotBtn;
        public GameObject confirmSaveUI;
        public Button confirmBtn;
        public Button cancleBtn;

        public Image image;
        Texture2D previewT2d;

        private void Awake()
        {
            confirmSaveUI.SetActive(false);
        }

        void Start()
        {
            screenshotBtn.onClick.AddListener(OnScreenshot);
            confirmBtn.onClick.AddListener(OnConfirmSave);
            cancleBtn.onClick.AddListener(() => { confirmSaveUI.SetActive(false); });
        }

        public void OnScreenshot()
        {
            int width = 1920;
            int height = 1080;

            RenderTexture rt = new RenderTexture(width, height, 16);
            Camera.main.targetTexture = rt;
            Camera.main.Render();
            // ReadPixels copies from the active render texture, so the camera's target must be
            // made active before reading.
            RenderTexture.active = rt;

            // The previous capture's texture is destroyed before a new one replaces it, so
            // repeated captures don't pile up textures.
            Destroy(previewT2d);
            previewT2d = new Texture2D(width, height, TextureFormat.RGBAFloat, false);
            previewT2d.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            previewT2d.Apply();

            if (image.sprite!=null)
            {
                Destroy(image.sprite);
            }
            // The pivot (0,0) is the sprite's bottom-left corner.
            image.sprite = Sprite.Create(previewT2d, new Rect(0, 0, width, height), new Vector2(0, 0));

            confirmSaveUI.SetActive(true);

            // Clearing both lets the camera draw to the screen again before the temporary render
            // texture is destroyed.
            RenderTexture.active = null;
            Camera.main.targetTexture = null;
            Destroy(rt);
        }

        void OnConfirmSave()
        {
            var bytes = previewT2d.EncodeToPNG();

            var url = "/mnt/sdcard/DCIM/Screenshots";

            if (!System.IO.Directory.Exists(url))
            {
                System.IO.Directory.CreateDirectory(url);
            }

            // The file name is a 14-digit year-to-second timestamp followed by .png.
            url = System.IO.Path.Combine(url, System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".png");
            print(url);
            System.IO.File.WriteAllBytes(url, bytes);

            string[] paths = { url };
            // Any exception from the Java bridge is swallowed, so the panel still closes even if
            // the scan call fails.
            try
            {
                using (AndroidJavaClass cls = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    AndroidJavaObject context = cls.GetStatic<AndroidJavaObject>("currentActivity");
                    using (AndroidJavaObject connection = new AndroidJavaObject("android.media.MediaScannerConnection", context, null))
                    {
                        connection.CallStatic("scanFile", context, paths, null, null);
                    }
                }
            }
            catch
            {

            }
            confirmSaveUI.SetActive(false);
        }
    }

}

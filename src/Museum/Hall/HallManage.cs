using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace Museum.Hall
{
	public class HallManage : MonoBehaviour
	{
		public GameAssetManage assetMag;
		public HallConfigManage configMag;
		public GameObject abLoadingTipUI;
		public GameObject switchLoadingUI;
		public Button switchConfirmBtn;
		public Button switchCancelBtn;
		private RaycastHit tempHit;
		public GameObject quitUI;
		public Button quitConfirmBtn;
		public Button quitCancelBtn;
		public GameObject downloadUI;
		public Button downloadConfirmBtn;
		public Button downloadCancelBtn;
		public Download judgingDownload = Download.Null;
		[HideInInspector]public string curHitName;
		private Transform willLoadSceneTra;
		public static bool isSceneChecking = false;

		private void OnEnable ()
		{
			InputClick.clickSth += ClickSth;
		}
		private void OnDisable ()
		{
			InputClick.clickSth -= ClickSth;
		}
		private void Start ()
		{
            judgingDownload = Download.Null;
			switchLoadingUI.SetActive (false);
			switchCancelBtn.onClick.AddListener (() => {
				switchLoadingUI.SetActive (false);
			});
			switchConfirmBtn.onClick.AddListener (() => {
				switchLoadingUI.SetActive (false);
				if (assetMag.StopLoading ()) {
					ClickSth (tempHit);
				}
			});
			quitUI.SetActive (false);
			quitCancelBtn.onClick.AddListener (() => {
				quitUI.SetActive (false);
			});
			quitConfirmBtn.onClick.AddListener (() => {
				#if UNITY_EDITOR
				UnityEditor.EditorApplication.isPlaying = false;
				#else
				Application.Quit ();
				#endif
			});
            downloadUI.SetActive(false);
            downloadConfirmBtn.onClick.AddListener(() =>
            {
                downloadUI.SetActive(false);
                judgingDownload = Download.Yes;
            });
            downloadCancelBtn.onClick.AddListener(() =>
            {
                downloadUI.SetActive(false);
                judgingDownload = Download.No;
                assetMag.StopLoading();
            });
            abLoadingTipUI.SetActive (false);
		}

        public void SetJudgeDownloadUI(bool isOpen)
        {
            if (isOpen) judgingDownload = Download.Null;
            downloadUI.SetActive(isOpen);
        }
		private void HideAbLoadingTip ()
		{
			abLoadingTipUI.SetActive (false);
		}
		private void ClickSth (RaycastHit hit)
		{
			string str = hit.transform.name;
			if (str.StartsWith ("Museum_")) {
				if (str == "Museum_Davinci" || str == "Museum_Picasso" || str == "Museum_Monet") {
                    if (!assetMag.isLoading) {//是否正在加载																					
						#region 1.第一次加载或未加载过或之前已终止了加载的场景
						curHitName = str;
						willLoadSceneTra = hit.transform;
						ClickScene ();
						#endregion
					} else {
                        string willLoadSceneName = str;
						if (curHitName.Equals (willLoadSceneName)) {//点击的是同一个场景							
							willLoadSceneTra = hit.transform;
							ClickScene ();
						} else {
							tempHit = hit;
							LoadStatus ls = assetMag.GetLoadStatus ();
							switch (ls) {
							case LoadStatus.Prepare:
							case LoadStatus.Loading:								
								abLoadingTipUI.SetActive (true);
								Invoke ("HideAbLoadingTip", 1.5f);
								break;
							case LoadStatus.Download:
							case LoadStatus.None:
								switchLoadingUI.SetActive (true);
								break;
							}
						}
					}
				} else {
					DontDestroy.Inst.ShowInetMesgKeep ("正在准备中，敬请期待");
				}
			} else if (str.StartsWith ("Page_")) {
				string[] strs = str.Split ('_');
				int pageNum = int.Parse (strs [1]);
				configMag.ShowPage (pageNum);
			} else {
				switch (str) {
				case "esc":
					quitUI.SetActive (true);
					break;
				case "shuaxin":
					isSceneChecking = false;
					break;
				default:
					Button btn = hit.transform.GetComponent<Button>();
					if(btn != null){
						btn.onClick.Invoke();
					}else{
						InputField inputField = hit.transform.GetComponent<InputField>();
						if(inputField != null){
							inputField.Select();
						}else{
							DontDestroy.Inst.ShowInetMesgKeep("功能正在完善，敬请期待");
						}
					}
					break;
				}
			}
		}
		private void ClickScene ()
		{
			_LoadScene ();
		}
		private void _LoadScene ()
		{
			isSceneChecking = false;
			assetMag.LoadScene (willLoadSceneTra);
		}
	}
}

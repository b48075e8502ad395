/*
 * Drives the audio guide for booths. Each frame a 2-unit ray from the eye classifies what is being
 * looked at, and when that class changes the play or pause icon is refreshed from the aimed booth.
 * The icon buttons call PlaySound and PauseSound. These share curAimBooth, curPlayId and the
 * single introducSource; PlaySound moves that source onto the booth and starts its clip. While a
 * clip is running, moving out of its distance triggers SpecialPauseSound, which goes through the
 * pause button's handler and then hides the play icon as well.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Museum.DaVinci
{
	public class DavinciManage : MonoBehaviour
	{
		public GameObject motionUIObj;
        public Button playSoundBtn;
        public Button pauseSoundBtn;
		public Button specialEventBtn;
        public Transform eye;

        private RaycastHit eyeHit;
        private HitType curHitType = HitType.None;
        private HitType lastHitType = HitType.None;
        private bool isAudioPlaying = false;
        public bool isVoicePlaying = false;
		public AudioSource introducSource;
		private EachBoothCtr curAimBooth;
        /// <summary>
        /// PlaySound overwrites this with 5 for article ZHDWC and 2 for every other article. It is
        /// both the stop distance checked in Update and the source's maxDistance.
        /// </summary>
        private int curAudioDist = 3;//默认是3米
		/// <summary>
		/// Article id of the clip last loaded into introducSource. It stays set after a pause,
		/// which is how PlaySound resumes a clip instead of reloading it.
		/// </summary>
		public string curPlayId="";
        public enum HitType//碰撞类型
        {
            None,
            Booths,
            SpecialEvent
        }
        
        public enum ShowSoundIconType//声音图标类型
		{
			None,
			Play,
			Pause
		}
        public void SetMotionUI(bool b)
        {
            motionUIObj.SetActive(b);
        }
        private void Awake() {
            playSoundBtn.gameObject.SetActive(false);
            pauseSoundBtn.gameObject.SetActive(false);
            specialEventBtn.gameObject.SetActive(false);
        }
        private void Start()
        {
            playSoundBtn.onClick.AddListener(OnPlaySoundBtn);
            pauseSoundBtn.onClick.AddListener(OnPauseSoundBtn);
        }
        private void OnPlaySoundBtn()
		{            
            playSoundBtn.gameObject.SetActive(false);
			pauseSoundBtn.gameObject.SetActive(true);

            PlaySound();
		}
		private void OnPauseSoundBtn()
		{
			playSoundBtn.gameObject.SetActive(true);
            pauseSoundBtn.gameObject.SetActive(false);
			PauseSound();
		}
        private void Update()
        {
            curHitType = HitType.None;
            // Layer 9 counts as a booth and layer 10 as a special event; a miss or any other layer
            // leaves None.
            if(Physics.Raycast(eye.position,eye.forward,out eyeHit,2f))//从视野中心射出射线
            {
                int layerIndex = eyeHit.transform.gameObject.layer;
                if (layerIndex == 9){//检测是否为展品
                    curHitType = HitType.Booths;
                } else if (layerIndex == 10){
                    curHitType = HitType.SpecialEvent;
                }
            }
            // Icons are refreshed only when the hit type changes. Turning from one booth straight
            // to another therefore keeps the first booth in curAimBooth and keeps its icon.
            if(lastHitType != curHitType){
                lastHitType = curHitType;
                bool isShowUI = false;
                string articleId = "";
                if(curHitType == HitType.Booths){
                    // The booth script sits two parents above the hit collider; if it is absent,
                    // or the booth has no clip, no icon appears.
                    curAimBooth = eyeHit.transform.parent.parent.GetComponent<EachBoothCtr>();
                    if(curAimBooth != null){
                        isShowUI = curAimBooth.isHaveClip;
                        articleId = curAimBooth.articleId;
                    }
                }
                ShowSoundIconType type = ShowSoundIconType.None;
                if(isShowUI){
                    // Pause is offered only when the looked-at booth's article is the one
                    // currently being voiced; any other booth with a clip shows Play.
                    type = (isVoicePlaying && curPlayId == articleId) ? ShowSoundIconType.Pause:ShowSoundIconType.Play;                    
                }
                playSoundBtn.gameObject.SetActive(type == ShowSoundIconType.Play);
                pauseSoundBtn.gameObject.SetActive(type == ShowSoundIconType.Pause);
            }
            if(isAudioPlaying){
                // Once the clip reaches its length, tracking ends, so the distance check below no
                // longer runs for a finished clip.
                if (introducSource.time >= introducSource.clip.length){
                    isAudioPlaying = false;
                }else{
                    bool isCurSoundInDist = Vector3.Distance(eye.position,introducSource.transform.position)<curAudioDist;
                    //超出距离范围则停止播放声音
                    if(introducSource.isPlaying && !isCurSoundInDist){
                        SpecialPauseSound();
                    }                    
                }
            }
        }
        private void PlaySound()//播放声音
        {
            // If the same article is already playing, nothing changes. If it is paused, it resumes
            // where it stopped. Otherwise the source is reparented 1.5 units along the booth's
            // local x, given the booth's clip and started from the beginning.
            if(null != curAimBooth && curAimBooth.isHaveClip){
                bool isNew = true;
                if(introducSource.isPlaying){
                    if(curPlayId == curAimBooth.articleId){
                        isNew = false;
                    }
                }else{
                    if(curPlayId == curAimBooth.articleId){
                        isNew = false;
                        introducSource.Play();
                    }
                }            
                if(isNew){
                    curAudioDist = (curAimBooth.articleId.Equals("ZHDWC"))?5:2;
                    introducSource.maxDistance = curAudioDist;
                    introducSource.transform.parent = curAimBooth.transform;
                    introducSource.transform.localPosition = new Vector3(1.5f,0,0);
                    introducSource.transform.localEulerAngles = Vector3.zero;
                    introducSource.transform.localScale = Vector3.one;
                    introducSource.clip = curAimBooth.introducClip;
                    introducSource.Play();
                    curPlayId = curAimBooth.articleId;
                    isAudioPlaying = true;
                }
                // Mirrors the source's real state after the call, so the icon logic in Update sees
                // whether playback actually started.
                isVoicePlaying = introducSource.isPlaying;
            }
        }
        public void PauseSound()
        {
            isVoicePlaying = false;
            introducSource.Pause();
        }
        public void SpecialPauseSound()//距离使然暂停播放声音
		{
			// Runs OnPauseSoundBtn, which pauses and shows the play icon; hiding that icon again
			// leaves no icon until the hit type next changes.
			pauseSoundBtn.onClick.Invoke();
            playSoundBtn.gameObject.SetActive(false);
		}  
	}
}

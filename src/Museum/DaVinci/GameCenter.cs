/*
 * Runs a game room where the player picks a jigsaw or a PickHole game, pages through that game's
 * pictures and plays against a countdown. Clicks arrive through three InputClick events subscribed
 * only while enabled. OnClickSthNoMoved enters or leaves the room. OnClickSth pages, starts a
 * game, closes result panels and returns to the room. Entering saves the rig's pose and moves it
 * to a fixed spot, and leaving restores it. The chosen type lives in the static curGameType, which
 * ShowPicture and SetPicScale read, while PickHole progress is a stored unlock count that
 * FinishGame raises.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Museum.DaVinci
{
    public enum LittleGameType
    {
        None,
        JigsawPuzzle,
        PickHole,
    }
    public class GameCenter : MonoBehaviour
    {
        /// <summary>
        /// Static, so every GameCenter shares one current type and other code can read it without a
        /// reference; Start resets it to None.
        /// </summary>
        public static LittleGameType curGameType;

        /// <summary>
        /// Countdown length in whole seconds, limited to 10–600 in the Inspector.
        /// </summary>
        [Range(10, 600)]
        public int totalTime = 60;
        /// <summary>
        /// Alpha change per second of the countdown text: jia while fading out, jian while fading
        /// back in.
        /// </summary>
        public float jia = 0.8f;
        public float jian = 1.0f;

        [Header("===================================================")]
        public GameObject gameHouse;
        public Transform player;
        public Transform eye;
        /// <summary>
        /// Target pose for the rig on entering the room; GotoGameCenter corrects it by the eye's
        /// local offset and yaw.
        /// </summary>
        public Vector3 gotoGameStatusPos;
        public Vector3 gotoGameStatusRot;

        public TextMesh countdownTime;
        public TextMesh showPicNum;
        public MeshRenderer showPicMR;
        public List<LittleGamePicAtr> jigsawPuzzleList = new List<LittleGamePicAtr>();
        public List<LittleGamePicAtr> pickHoleList = new List<LittleGamePicAtr>();

        public GameObject showPicLockObj;
        public Transform lockMengBanTra;
        public bool isShowLock;
        /// <summary>
        /// PlayerPrefs key holding how many PickHole pictures are unlocked.
        /// </summary>
        const string pickHoleKey = "GamePickHole";

        public GameObject finishGameObj;
        public GameObject unFinishGameObj;
        public GameObject jigsawExplanObj;

        PickHole pickHole;
        NewJigsawMag newJigsawMag;
        LittleGamePicAtr curGamePicAtr;
        int totalPicNum;
        /// <summary>
        /// 1-based picture index shown as "n / total"; ShowPicture subtracts 1 before indexing a
        /// list.
        /// </summary>
        int curPicIndex = 0;
        MaterialPropertyBlock mpb;

        /// <summary>
        /// Rig pose saved on entering the room and restored on leaving.
        /// </summary>
        Vector3 gameBeforePlayerPos;
        Vector3 gameBeforePlayerRot;
        Vector3 gameBeforeEyeRot;

        /// <summary>
        /// Pairing subscription here with removal in OnDisable means a disabled object gets no
        /// clicks and leaves no handlers behind.
        /// </summary>
        void OnEnable()
        {
            InputClick.clickSth += OnClickSth;
            InputClick.uiClickSth += OnUIClickSth;
            InputClick.clickSthNoMoved += OnClickSthNoMoved;
        }
        void OnDisable()
        {
            InputClick.clickSth -= OnClickSth;
            InputClick.uiClickSth -= OnUIClickSth;
            InputClick.clickSthNoMoved -= OnClickSthNoMoved;
        }
        void Start()
        {
            showPicLockObj.SetActive(false);
            jigsawExplanObj.SetActive(false);
            finishGameObj.SetActive(false);
            unFinishGameObj.SetActive(false);
            gameHouse.SetActive(false);
            curGameType = LittleGameType.None;
            // Found once and later used without null checks, so both must exist in the scene.
            pickHole = GameObject.FindObjectOfType<PickHole>();
            newJigsawMag = GameObject.FindObjectOfType<NewJigsawMag>();
            // Seeded to 1 only when absent, so picture 1 starts unlocked and saved progress
            // survives restarts.
            if (!PlayerPrefs.HasKey(pickHoleKey))
            {
                PlayerPrefs.SetInt(pickHoleKey, 1);
            }
        }

        private void _CloseFinishGame()
        {
            finishGameObj.SetActive(false);
            GoBackGameHouse();
        }
        private void _CloseUnFinishGame()
        {
            unFinishGameObj.SetActive(false);
            GoBackGameHouse();
        }

        void OnUIClickSth(RaycastHit hit)
        {
        }
        /// <summary>
        /// totalPicNum is set before GotoGameCenter because that call shows "1 / total" and loads
        /// picture 1 from the matching list.
        /// </summary>
        void OnClickSthNoMoved(RaycastHit hit)
        {
            string curName = hit.transform.name;
            if (curName == "BackToMuseum")
            {
                curGameType = LittleGameType.None;
                GotoGameCenter(false);
            }
            else if (curName == "GotoPickHole")
            {
                totalPicNum = pickHoleList.Count;
                curGameType = LittleGameType.PickHole;
                GotoGameCenter(true);
            }
            else if (curName == "GotoJigsawPuzzle")
            {
                totalPicNum = jigsawPuzzleList.Count;
                curGameType = LittleGameType.JigsawPuzzle;
                GotoGameCenter(true);
            }
        }
        void OnClickSth(RaycastHit hit)
        {
            bool isChange = false;
            bool isLeft = false;
            string curName = hit.transform.name;
            switch (curName)
            {
                case "CloseFinishGame":
                    // Cancelling first means a burst of clicks closes the panel once, 0.5 s after
                    // the last click.
                    CancelInvoke("_CloseFinishGame");
                    Invoke("_CloseFinishGame", 0.5f);
                    break;
                case "CloseUnFinishGame":
                    CancelInvoke("_CloseUnFinishGame");
                    Invoke("_CloseUnFinishGame", 0.5f);
                    break;
                case "GamePicLeft":
                    isChange = true;
                    isLeft = true;
                    break;
                case "GamePicRight":
                    isChange = true;
                    break;
                // The jigsaw starts with the countdown reset but stopped and the game paused until
                // OnTouchJigsawExplan; PickHole counts down at once.
                case "GamePicChoose":
                    switch (curGameType)
                    {
                        case LittleGameType.JigsawPuzzle:
                            InitCountdownTime(false);
                            newJigsawMag.PlayJigsawPuzzle(true, curGamePicAtr);
                            newJigsawMag.isGameRun = false;//设置拼图游戏暂停运作
                            jigsawExplanObj.SetActive(true);//显示玩法说明
                            break;
                        case LittleGameType.PickHole:
                            InitCountdownTime(true);
                            pickHole.PlayPickHole(true, curGamePicAtr);
                            break;
                    }
                    break;
                case "JigsawExplan":
                    OnTouchJigsawExplan();
                    break;
                case "BackToGameHouse":
                    GoBackGameHouse();
                    break;
            }

            if (isChange)
            {
                if (isLeft)
                {
                    // Wraps around: with 5 pictures, left from 1 gives 5 and right from 5 gives 1.
                    curPicIndex = (curPicIndex - 1) < 1 ? totalPicNum : curPicIndex - 1;
                }
                else
                {
                    curPicIndex = (curPicIndex + 1) > totalPicNum ? 1 : curPicIndex + 1;
                }
                ShowPicture(curPicIndex);
                showPicNum.text = curPicIndex + " / " + totalPicNum;
            }
        }

        public void OnTouchJigsawExplan()//点击玩法说明
        {
            InitCountdownTime(true);
            newJigsawMag.isGameRun = true;
            jigsawExplanObj.SetActive(false);
        }

        void InitCountdownTime(bool isStart)
        {
            // The coroutine is started by name because only a name-started coroutine can be
            // stopped by name.
            StopCoroutine("CountdownTime");
            countdownTime.text = totalTime.ToString();
            if (isStart)
            {
                StartCoroutine("CountdownTime");
            }
        }

        IEnumerator CountdownTime()
        {
            // tempT adds up frame times; each time it passes 1 s the shown number drops by one,
            // and at 0 the round fails.
            int time = totalTime;
            countdownTime.text = time.ToString();
            bool isHide = false;
            Color c = countdownTime.color;
            float tempT = 0;
            while (time > 0)
            {
                yield return 0;
                tempT += Time.deltaTime;
                if (tempT > 1f)
                {
                    tempT = 0;
                    countdownTime.text = (--time).ToString();
                }
                if (time == 0)
                {
                    UnFinishGame();
                    break;
                }
                // Alpha bounces between 0.2 and 1: with jia 0.8 it falls from 1 to 0.2 in 1 s, and
                // with jian 1.0 it climbs back in 0.8 s.
                c.a += (isHide ? -Time.deltaTime * jia : Time.deltaTime * jian);
                if (c.a > 0.99f)
                {
                    c.a = 1f;
                    isHide = true;
                }
                else if (c.a < 0.2f)
                {
                    c.a = 0.2f;
                    isHide = false;
                }
                countdownTime.color = c;
            }
        }
        /// <summary>
        /// Called at timeout; pauses both games and shows the failure panel, whose close click
        /// returns to the room.
        /// </summary>
        public void UnFinishGame()
        {
            pickHole.isGameRun = false;
            newJigsawMag.isGameRun = false;
            unFinishGameObj.SetActive(true);
        }
        public void FinishGame()//玩游戏时完成拼图或者捉鱼 调用这个方法
        {
            finishGameObj.SetActive(true);
            // Without this, the still-running countdown would reach 0 and show the failure panel
            // over the success one.
            StopCoroutine("CountdownTime");//停止倒计时协程
            if (curGameType == LittleGameType.PickHole)
            {
                // Finishing picture 3 stores 4, unlocking the next picture; a replay never lowers it.
                PlayerPrefs.SetInt(pickHoleKey, Mathf.Max(PlayerPrefs.GetInt(pickHoleKey), curPicIndex + 1));
            }
        }

        void GoBackGameHouse()
        {
            StopCoroutine("CountdownTime");
            // curGameType stays set, so paging afterwards still uses the same list; for the jigsaw
            // this destroys the puzzle and shows the game house.
            switch (curGameType)
            {
                case LittleGameType.JigsawPuzzle:
                    newJigsawMag.PlayJigsawPuzzle(false);
                    break;
                case LittleGameType.PickHole:
                    pickHole.PlayPickHole(false);
                    break;
            }
        }
        void ShowPicture(int index)
        {
            // Turns the display index into a list index; with no game type chosen, nothing
            // changes.
            index--;
            if (curGameType == LittleGameType.JigsawPuzzle)
            {
                curGamePicAtr = jigsawPuzzleList[index];
            }
            else if (curGameType == LittleGameType.PickHole)
            {
                curGamePicAtr = pickHoleList[index];
            }
            else
            {
                return;
            }
            SetMeshRender();
            SetPicScale();
        }
        void SetPicScale()
        {
            float w = curGamePicAtr.picScale.x;
            float h = curGamePicAtr.picScale.y;
            // Fits the picture in an 8-unit box while keeping its shape: a 1600×900 picScale gives
            // width 8 and height 4.5, and a 900×1600 one gives height 8 and width 4.5.
            float whb = w / h;
            if (w > h)
            {
                w = 8;
                h = w / whb;
            }
            else
            {
                h = 8;
                w = h * whb;
            }
            showPicMR.transform.localScale = new Vector3(w, h, 1f);
            if (curGameType == LittleGameType.PickHole)
            {
                int unlockedNum = PlayerPrefs.GetInt(pickHoleKey);//解锁题目的数量
                // Picture n is locked while the stored count is below n, and the lock overlay is
                // scaled to the picture.
                isShowLock = unlockedNum < curPicIndex;
                showPicLockObj.SetActive(isShowLock);
                lockMengBanTra.localScale = new Vector3(w, h, 1f);
            }
            else
            {
                isShowLock = false;
                showPicLockObj.SetActive(false);
            }
        }
        void SetMeshRender()
        {
            // A property block swaps the texture on this renderer alone without touching the
            // shared material; reading it first keeps properties already set.
            mpb = new MaterialPropertyBlock();
            showPicMR.GetPropertyBlock(mpb);
            mpb.SetTexture("_MainTex", curGamePicAtr.picTex);
            showPicMR.SetPropertyBlock(mpb);
            mpb = null;
        }

        public void GotoGameCenter(bool isGo)
        {
            gameHouse.SetActive(isGo);
            if (isGo)
            {
                curPicIndex = 1;
                showPicNum.text = curPicIndex + " / " + totalPicNum;
                ShowPicture(curPicIndex);
                gameBeforePlayerPos = player.position;
                gameBeforePlayerRot = player.eulerAngles;
                //游戏状态
                player.position = gotoGameStatusPos + new Vector3(-eye.localPosition.x, 0, -eye.localPosition.z);
                player.eulerAngles = gotoGameStatusRot + new Vector3(0, -eye.localEulerAngles.y, 0);
            }
            else
            {
                player.position = gameBeforePlayerPos;
                player.eulerAngles = gameBeforePlayerRot;
            }
        }
    }
}

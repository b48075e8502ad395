/*
 * Builds the museum's games setup under one scene root and plays both mini-games with the rig.
 * GameCenter owns the games room, the picture pages, the lock, the countdown and the finish and
 * time-out panels. NewJigsawMag and PickHole each instantiate a board from the inactive prefab
 * root once a picture is chosen. The constructor wires every object the three tests touch and
 * places the clickable boxes at distinct positions so that each can be aimed at. The tests click
 * paths found under the root, read the shown picture from the renderer's property block, and drag
 * jigsaw pieces with the trigger. Pick-hole progress is seeded in PlayerPrefs under
 * "GamePickHole".
 */
using System.Linq;
using HVRCORE;
using Museum.DaVinci;
using UnityEngine;
using Xunit;

namespace Museum.Tests
{
    public class GamesTests : EngineTest
    {
        readonly Rig rig;
        readonly GameObject root, prefabs;
        readonly GameCenter center;
        readonly NewJigsawMag jigsaw;
        readonly PickHole pickHole;

        static LittleGamePicAtr Pic(string name)
        {
            // Every picture is 4 by 3 with a 1 by 1 texture; the jigsaw test checks that ratio on
            // a piece.
            return new LittleGamePicAtr { picName = name, picScale = new Vector3(4, 3, 0), picTex = new Texture2D(1, 1) };
        }

        // The museum's game buttons, the games room and both games; their prefabs stay under the inactive root.
        public GamesTests()
        {
            rig = new Rig();
            root = SceneRoot("Museum_Davinci");
            prefabs = SceneRoot("Prefabs");
            // BackToMuseum must return the player here after GameCenter has moved it to
            // gotoGameStatusPos.
            rig.player.transform.position = new Vector3(3, 0, -7);
            Box("GotoPickHole", root, new Vector3(0, 10, 0));
            Box("GotoJigsawPuzzle", root, new Vector3(1, 10, 0));
            center = root.AddComponent<GameCenter>();
            // Ten seconds of countdown: the jigsaw test expects "10" before the start, "9" 1.2 s
            // after it, and the time-out panel after 11 s.
            center.totalTime = 10;
            center.player = rig.player.transform;
            center.eye = rig.eye.transform;
            center.gotoGameStatusPos = new Vector3(0, 0, 50);
            GameObject house = center.gameHouse = Obj("GameHouse", root);
            string[] buttons = { "GamePicLeft", "GamePicRight", "GamePicChoose", "BackToMuseum" };
            // Four boxes along x at height 20, named as the paths the tests click under GameHouse.
            for (int i = 0; i < buttons.Length; i++) Box(buttons[i], house, new Vector3(i, 20, 0));
            center.showPicNum = Obj("PicNum", house).AddComponent<TextMesh>();
            center.showPicMR = Obj("Pic", house).AddComponent<MeshRenderer>();
            center.showPicLockObj = Obj("Lock", house);
            center.lockMengBanTra = Obj("Shade", center.showPicLockObj).transform;
            center.countdownTime = Obj("Countdown", root).AddComponent<TextMesh>();
            Box("CloseFinishGame", center.finishGameObj = Obj("Finish", root), new Vector3(0, 30, 0));
            Box("CloseUnFinishGame", center.unFinishGameObj = Obj("UnFinish", root), new Vector3(1, 30, 0));
            center.jigsawExplanObj = Box("JigsawExplan", root, new Vector3(2, 30, 0));
            // Two jigsaw pictures and three pick-hole pictures, paged as "1 / 2" and "1 / 3".
            center.jigsawPuzzleList.AddRange(new[] { Pic("J1"), Pic("J2") });
            center.pickHoleList.AddRange(new[] { Pic("Pic1"), Pic("Pic2"), Pic("Pic3") });

            GameObject games = Obj("Games", root);
            jigsaw = games.AddComponent<NewJigsawMag>();
            jigsaw.controllerMove = rig.move;
            jigsaw.gamePlayObj = Obj("GamePlay", root);
            Box("BackToGameHouse", jigsaw.gamePlayObj, new Vector3(3, 30, 0));
            // The chosen board is instantiated as this object's first child, and the jigsaw test
            // expects it gone after the game is closed.
            jigsaw.jigsawPuzzleObj = Obj("JigsawPuzzle", root, new Vector3(0, 0, 10));
            GameObject board = jigsaw.gamePrefabs = Obj("Jigsaw", prefabs);
            var game = board.AddComponent<Game_Jigsaw>();
            game.Target = Obj("Target", board);
            // A flat 1 by 1 target area; the jigsaw test finds 16 pieces in Simpan and a
            // same-named slot under Target for each.
            game.Target.AddComponent<MeshFilter>().mesh.bounds = new Bounds(Vector3.zero, new Vector3(1, 1, 0));
            game.Target.AddComponent<MeshRenderer>();
            game.Simpan = Obj("Simpan", board);
            game.PreObjPiece = Obj("Piece", prefabs);
            game.PreObjPiece.AddComponent<MeshRenderer>();
            // The unit collider lets the rig's ray find each piece while dragging.
            game.PreObjPiece.AddComponent<BoxCollider>().size = Vector3.one;

            pickHole = games.AddComponent<PickHole>();
            // The pick-hole game shares the jigsaw's play object, so both sit under the same
            // BackToGameHouse box.
            pickHole.gamePlayObj = jigsaw.gamePlayObj;
            pickHole.pickHoleObj = Obj("PickHoleGame", root, new Vector3(0, -10, 0));
            Obj("PicNum", pickHole.pickHoleObj).AddComponent<TextMesh>();
            // Two pictures with two holes each, twinned; a miss on a picture shows 'No'.
            GameObject pick = Obj("PickHole", Obj("PickHoleCanvas", Obj("Pic1", prefabs))), no = Obj("No", pick);
            no.SetActive(false);
            CheckHole[] Picture(string name, float x)
            {
                // The 1.5-unit picture box carries a CheckHole holding only 'No', so a click on
                // the picture itself shows 'No'.
                Box(name, pick, new Vector3(x, 0, 0), 1.5f).AddComponent<CheckHole>().no = no;
                return new[] { 0.3f, -0.3f }.Select(y =>
                {
                    // Holes sit 0.3 right of the picture's centre, 0.3 above or below it, and 0.05
                    // off its plane in z.
                    var hole = Box("Hole", pick.transform.Find(name).gameObject, new Vector3(x + 0.3f, y, -0.05f)).AddComponent<CheckHole>();
                    (hole.yes = Obj("Yes", hole.gameObject)).SetActive(false);
                    return hole;
                }).ToArray();
            }
            CheckHole[] left = Picture("Picture1", -1), right = Picture("Picture2", 1);
            // Hole i of each picture is the twin of hole i of the other, so finding one shows
            // 'Yes' on both and the total is 2, not 4.
            for (int i = 0; i < 2; i++)
            {
                left[i].otherhole = right[i];
                right[i].otherhole = left[i];
            }
            // The prefab is "Pic1", two levels above PickHole, which is why the tests look for
            // "Pic1(Clone)/PickHoleCanvas/PickHole".
            pickHole.gamePrefabs = new[] { pick.transform.parent.parent.gameObject };
            root.SetActive(true);
            // Lets the components start before any test clicks.
            Run(0.1f);
        }

        void Click(string path) { rig.Click(root.transform.Find(path).gameObject); }

        /// <summary>
        /// Reads the texture from the renderer's property block, where the tests expect GameCenter
        /// to set it, not from its material.
        /// </summary>
        Texture Shown()
        {
            var block = new MaterialPropertyBlock();
            center.showPicMR.GetPropertyBlock(block);
            return block.GetTexture("_MainTex");
        }

        // Drags with the trigger from the piece to the slot.
        void Drag(Transform piece, Transform slot)
        {
            rig.Aim(piece.position);
            Engine.Frame(0.02f);
            rig.Press(ButtonType.Trigger);
            rig.Aim(slot.position);
            Run(0.1f);
            // While the trigger is held, the piece must follow the ray to within 1 cm of the slot;
            // what happens on release is left to the caller's assertions.
            Assert.True(Vector3.Distance(piece.position, slot.position) < 0.01f);
            rig.Release(ButtonType.Trigger);
        }

        [Fact]
        public void GamesRoomPagesPicturesAndReturnsThePlayer()
        {
            Click("GotoPickHole");
            Assert.True(center.gameHouse.activeSelf);
            // Entering a game moves the player to the games room position.
            Assert.Equal(center.gotoGameStatusPos, rig.player.transform.position);
            Assert.Equal("1 / 3", center.showPicNum.text);
            Assert.Same(center.pickHoleList[0].picTex, Shown());
            Assert.False(center.showPicLockObj.activeSelf);
            // Left from picture 1 wraps to picture 3, which is still locked with no game finished.
            Click("GameHouse/GamePicLeft");
            Assert.Equal("3 / 3", center.showPicNum.text);
            Assert.Same(center.pickHoleList[2].picTex, Shown());
            Assert.True(center.showPicLockObj.activeSelf);
            Click("GameHouse/GamePicRight");
            Assert.Equal("1 / 3", center.showPicNum.text);
            Click("GameHouse/GamePicLeft"); // the locked picture 3 again
            // BackToMuseum works even with a locked picture selected and returns the player to
            // where it stood.
            Click("GameHouse/BackToMuseum");
            Assert.False(center.gameHouse.activeSelf);
            Assert.Equal(new Vector3(3, 0, -7), rig.player.transform.position);

            // The other game starts its pages over at its own first picture.
            Click("GotoJigsawPuzzle");
            Assert.Equal("1 / 2", center.showPicNum.text);
            Assert.Same(center.jigsawPuzzleList[0].picTex, Shown());
            Assert.False(center.showPicLockObj.activeSelf);
        }

        [Fact]
        public void JigsawPiecesSnapToTheirSlotsUntilFinishedOrTimedOut()
        {
            Click("GotoJigsawPuzzle");
            Click("GameHouse/GamePicChoose");
            Assert.True(center.jigsawExplanObj.activeSelf);
            // Until the explanation is clicked, the countdown holds at "10".
            Run(2);
            Assert.Equal("10", center.countdownTime.text);
            Click("JigsawExplan");
            Run(1.2f);
            Assert.Equal("9", center.countdownTime.text);

            // The board clone is the first child of jigsawPuzzleObj: Target holds the slots and
            // Simpan the pieces, matched by name.
            Transform board = jigsaw.jigsawPuzzleObj.transform.GetChild(0), slots = board.Find("Target"), pieces = board.Find("Simpan");
            Assert.Equal(16, pieces.childCount);
            Transform first = pieces.Find("0");
            Assert.Equal(4 / 3f, first.lossyScale.x / first.lossyScale.y, 3); // the picture's 4 by 3
            Vector3 start = first.position;
            Drag(first, slots.Find("1"));
            // A piece dropped on another slot goes back to where it started.
            Assert.Equal(start, first.position);
            // The finish panel must stay hidden until the last of the 16 pieces is placed.
            foreach (Transform piece in pieces)
            {
                Assert.False(center.finishGameObj.activeSelf);
                Drag(piece, slots.Find(piece.name));
                Assert.True(Vector3.Distance(slots.Find(piece.name).position, piece.position) < 1e-5f);
            }
            Assert.True(center.finishGameObj.activeSelf);
            string left = center.countdownTime.text;
            Run(2);
            // Finishing stops the countdown.
            Assert.Equal(left, center.countdownTime.text);
            Click("Finish/CloseFinishGame");
            Run(0.6f);
            Assert.False(center.finishGameObj.activeSelf);
            Assert.True(center.gameHouse.activeSelf);
            // After closing the finish panel and running 0.6 s, the board must be gone.
            Assert.Equal(0, jigsaw.jigsawPuzzleObj.transform.childCount);

            // Leaving mid-game stops the countdown.
            Click("GameHouse/GamePicChoose");
            Click("JigsawExplan");
            Run(5);
            Click("GamePlay/BackToGameHouse");
            Assert.True(center.gameHouse.activeSelf);
            // The time since the start now passes the 10 s limit (5 + 6 = 11), yet no time-out
            // panel appears because the game was left.
            Run(6);
            Assert.False(center.unFinishGameObj.activeSelf);

            Click("GameHouse/GamePicChoose");
            Click("JigsawExplan");
            // 11 s exceeds the 10 s total, so the time-out panel shows and the game no longer
            // runs.
            Run(11);
            Assert.True(center.unFinishGameObj.activeSelf);
            Assert.False(jigsaw.isGameRun);
        }

        [Fact]
        public void PickHoleCountsFoundHolesAndUnlocksTheNextPicture()
        {
            Click("GotoPickHole");
            Click("GameHouse/GamePicChoose");
            Assert.False(center.gameHouse.activeSelf);
            var num = pickHole.pickHoleObj.transform.Find("PicNum").GetComponent<TextMesh>();
            // The text counts found twin pairs over all pairs: two pairs give "0/2".
            Assert.Equal("0/2", num.text);
            Transform pick = pickHole.pickHoleObj.transform.Find("Pic1(Clone)/PickHoleCanvas/PickHole");
            Transform left = pick.Find("Picture1"), right = pick.Find("Picture2");
            GameObject no = pick.Find("No").gameObject;

            rig.Click(left.gameObject);
            Assert.True(no.activeSelf);
            // 'No' is hidden again within 1.1 s.
            Run(1.1f);
            Assert.False(no.activeSelf);
            rig.Click(left.GetChild(0).gameObject);
            Assert.True(left.GetChild(0).Find("Yes").gameObject.activeSelf);
            Assert.True(right.GetChild(0).Find("Yes").gameObject.activeSelf);
            Assert.Equal("1/2", num.text);
            // The twin of a found hole counts no more.
            rig.Click(right.GetChild(0).gameObject);
            Assert.Equal("1/2", num.text);
            // Right hole 1 is the twin of the still unfound left hole 1, so it completes the count
            // and opens the finish panel.
            rig.Click(right.GetChild(1).gameObject);
            Assert.Equal("2/2", num.text);
            Assert.True(center.finishGameObj.activeSelf);

            Click("Finish/CloseFinishGame");
            Run(0.6f);
            Assert.True(center.gameHouse.activeSelf);
            // Finishing picture 1 unlocks picture 2, while picture 3 stays locked.
            Click("GameHouse/GamePicRight");
            Assert.False(center.showPicLockObj.activeSelf);
            Click("GameHouse/GamePicRight");
            Assert.True(center.showPicLockObj.activeSelf);

            // Picture 2 was finished elsewhere: a replay of picture 1 keeps picture 3 unlocked.
            PlayerPrefs.SetInt("GamePickHole", 3);
            // From picture 3, Right wraps to picture 1.
            Click("GameHouse/GamePicRight");
            Click("GameHouse/GamePicChoose");
            // Looked up again, because choosing a picture instantiates a new board clone.
            left = pickHole.pickHoleObj.transform.Find("Pic1(Clone)/PickHoleCanvas/PickHole/Picture1");
            rig.Click(left.GetChild(0).gameObject);
            rig.Click(left.GetChild(1).gameObject);
            Click("Finish/CloseFinishGame");
            Run(0.6f);
            // Left from picture 1 wraps to picture 3.
            Click("GameHouse/GamePicLeft");
            Assert.False(center.showPicLockObj.activeSelf);
        }
    }
}

/*
 * Starts and stops a jigsaw round. Each call destroys any previous puzzle. Starting hides the game
 * house, shows the play objects and spawns a fresh prefab copy under the puzzle root. That copy's
 * Game_Jigsaw gets the controller mover and the chosen picture.
 */
using UnityEngine;

namespace Museum.DaVinci
{
    public class NewJigsawMag : MonoBehaviour
    {
        public GameObject gamePlayObj;
        public GameObject jigsawPuzzleObj;
        public GameObject gamePrefabs;
        Transform game;
        public bool isGameRun;
        public ControllerMove controllerMove;

        void Start()
        {
            isGameRun = false;
            jigsawPuzzleObj.SetActive(isGameRun);
            gamePlayObj.SetActive(isGameRun);
        }
        public void PlayJigsawPuzzle(bool isPlay, LittleGamePicAtr lgpa = null)
        {
            if (game != null)
            {
                Destroy(game.gameObject);
            }
            isGameRun = isPlay;
            // Looks up the scene's GameCenter on each call, so one must exist; its game house
            // shows only while no round runs.
            GameObject.FindObjectOfType<GameCenter>().gameHouse.SetActive(!isGameRun);
            gamePlayObj.SetActive(isGameRun);
            jigsawPuzzleObj.SetActive(isGameRun);
            if (isGameRun)
            {
                // Parent, position, rotation and scale are reset so the copy sits exactly on the
                // puzzle root.
                game = Instantiate(gamePrefabs).transform;
                game.parent = jigsawPuzzleObj.transform;
                game.localPosition = Vector3.zero;
                game.localEulerAngles = Vector3.zero;
                game.localScale = Vector3.one;
                Game_Jigsaw dj = game.GetComponent<Game_Jigsaw>();
                dj._controllerMove = controllerMove;
                dj.GameInitialize(lgpa);
            }
        }
    }
}

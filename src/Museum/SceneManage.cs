/*
 * Maps a SceneType value to a scene name and starts loading it asynchronously through Unity's
 * SceneManager. SceneType.None uses the caller-supplied name instead, and any value without its
 * own case falls back to the Logo scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Museum
{
    public static class SceneManage
    {
        public static void LoadScene(SceneType st, string name = null)
        {
            string scene;

            switch (st)
            {
                // Only this case reads the name argument; for example LoadScene(SceneType.None,
                // "Login") loads the Login scene.
                case SceneType.None:
                    scene = name;
                    break;
                case SceneType.Login:
                    scene = "Login";
                    break;
                case SceneType.Museum_Hall:
                    scene = "Museum_Hall";
                    break;
                case SceneType.Museum_Davinci:
                    scene = "Museum_Davinci";
                    break;
                case SceneType.Museum_Picasso:
                    scene = "Museum_Picasso";
                    break;
                case SceneType.Museum_Monet:
                    scene = "Museum_Monet";
                    break;
                case SceneType.Museum_Vangogh:
                    scene = "Museum_Vangogh";
                    break;
                case SceneType.Museum_Vermeer:
                    scene = "Museum_Vermeer";
                    break;
                case SceneType.Museum_Parpercut:
                    scene = "Museum_Parpercut";
                    break;
                case SceneType.Museum_Porcelainbluewhite:
                    scene = "Museum_Porcelainbluewhite";
                    break;
                default:
                    scene = "Logo";
                    break;
            }

            // The returned AsyncOperation is not kept, so callers cannot wait on the load; the
            // scene must be listed in the build settings for loading by name to work.
            SceneManager.LoadSceneAsync(scene);
        }
    }
}

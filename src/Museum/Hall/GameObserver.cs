using UnityEngine;

namespace Museum.Hall
{
    /// <summary>
    /// The hall's shared objects.
    /// </summary>
    public class GameObserver : MonoBehaviour
    {
        public static GameObserver Inst;
        public LoadingUI loadingUI;

        private void Awake()
        {
            Inst = this;
        }
    }
}

/*
 * Fades a logo image in at scene start and then moves to the hall scene. Start launches the Show
 * coroutine, which raises the image alpha each frame, holds at full opacity and then schedules
 * ChangeScene with Invoke. Hide is the reverse fade and ends by loading the Davinci scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Museum
{
    public class LogoFading : MonoBehaviour
    {
        public float timeShow = 3;
        public float timeHide = 2;
        public Image logo;

        private void Start()
        {
            // The coroutine is started by its string name, so renaming Show breaks this call
            // without a compile error.
            StartCoroutine("Show");
        }

        IEnumerator Show()
        {
            bool isRun = true;
            var c = logo.color;
            c.a = 0;
            logo.color = c;

            while (isRun)
            {
                // Alpha grows by timeShow per second: with timeShow 3 it goes from 0 to 1 in about
                // a third of a second, then holds for one second.
                c.a += Time.deltaTime * timeShow;
                logo.color = c;

                if (c.a >= 1)
                {
                    c.a = 1;
                    logo.color = c;
                    yield return new WaitForSeconds(1);
                    isRun = false;
                }

                yield return 0;
            }

            // Invoke also looks the method up by name, so the scene change comes about two seconds
            // after the loop ends, on top of the one-second hold.
            Invoke("ChangeScene", 2);
        }

        void ChangeScene()
        {
            SceneManage.LoadScene(SceneType.Museum_Hall);
        }

        IEnumerator Hide()
        {
            bool isRun = true;
            var c = logo.color;
            c.a = 1;
            logo.color = c;

            while (isRun)
            {
                // With timeHide 2 the alpha falls from 1 to 0 in about half a second.
                c.a -= Time.deltaTime * timeHide;
                logo.color = c;

                if (c.a <= 0)
                {
                    c.a = 0;
                    logo.color = c;
                    isRun = false;
                }

                yield return 0;
            }

            SceneManage.LoadScene(SceneType.Museum_Davinci);
        }
    }
}

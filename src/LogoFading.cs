/*
 * Plays a splash sequence while the next scene loads. Each logo image fades in over timeShow
 * seconds, stays fully visible for one second, then fades out over timeHide seconds before the
 * next one starts. TurnScene loads scene 1 in the background with activation held back. Once the
 * last logo has faded out, isGo is set and the loaded scene is allowed to activate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
public class LogoFading : MonoBehaviour
{

	public Image[] logo;
	public float timeShow = 3f;
	public float timeHide = 2f;
	private int curIndex = 0;
	private AsyncOperation async;
	private bool isGo = false;

	void Start()
	{  

		foreach (Image item in logo)
		{
			item.gameObject.SetActive(false);
		}
		StartCoroutine("Show");
		StartCoroutine("TurnScene");
	}

	IEnumerator TurnScene()
	{
		async = SceneManager.LoadSceneAsync(1);
		async.allowSceneActivation = false;
		// Unity stops load progress at 0.9 while activation is disallowed, so the 0.89 test waits
		// until loading is complete.
		while (!async.isDone)
		{
			if (async.progress < 0.89f)
			{
				yield return 0;
				continue;
			}
			if (!isGo)
			{
				yield return 0;
				continue;
			}
			async.allowSceneActivation = true;
			break;
		}
	}
	IEnumerator Show()
	{
		logo[curIndex].gameObject.SetActive(true);

		bool isRun = true;

		//颜色 阿尔法通道
		Color c = logo[curIndex].color;
		c.a = 0;
		logo[curIndex].color = c;

		while (isRun)
		{

			// Alpha rises by deltaTime/timeShow each frame. With timeShow 3 at 60 fps that is
			// about 0.0056 per frame, so the logo is fully opaque after about 180 frames.
			c.a += Time.deltaTime / timeShow;
			logo[curIndex].color = c;
			if (c.a >= 1)
			{
				c.a = 1;
				logo[curIndex].color = c;
				// Holds the fully visible logo for one second before the loop ends.
				yield return new WaitForSeconds(1);
				isRun = false;
			}

			yield return 0;
		}

		StartCoroutine("Hide");
	}

	IEnumerator Hide()
	{
		bool isRun = true;

		//颜色 阿尔法通道
		Color c = logo[curIndex].color;
		c.a = 1;
		logo[curIndex].color = c;

		while (isRun)
		{

			// Fades out in the same way over timeHide seconds. With the default of 2, that takes
			// about 120 frames at 60 fps.
			c.a -= Time.deltaTime / timeHide;
			logo[curIndex].color = c;
			if (c.a <= 0)
			{
				c.a = 0;
				logo[curIndex].color = c;
				isRun = false;
			}

			yield return 0;
		}

		logo[curIndex].gameObject.SetActive(false);
		// Advances to the next logo. After the last one, it releases the scene switch in TurnScene
		// instead.
		curIndex++;
		if (curIndex < logo.Length)
		{
			StartCoroutine("Show");
		}
		else
		{
			isGo = true;
		}




	}
}

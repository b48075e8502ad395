using System.Collections.Generic;
using UnityEngine;
using Museum;

/// <summary>
/// Controls clickable sound markers that are children of this object, all sharing one AudioSource.
/// About every inteneTime seconds, markers within 3 units of the listener are shown and the rest
/// are hidden. Clicking a visible marker named "sound" moves the source to that marker's
/// _soundTran, then plays, pauses or switches the clip and swaps the marker texture between play
/// and pause. Update clears the playing flags and restores the play texture when the clip ends or
/// when the listener moves more than 5 units from the source.
/// </summary>
public class SoundManager : MonoBehaviour
{

	public Transform _audioListenerTran;
	private List<MeshRenderer> _soundsrenderList = new List<MeshRenderer>();
	public float inteneTime = 0.3f;
	private float timeCount = 0;
	public AudioSource _audioSource;
	public Texture pauseSoundTex;
	private MeshRenderer curSoundRender;
	public Texture playSoundTex;
	private bool _soundAudioPlay;
	private bool _soundDistPlay;



	void OnEnable()
	{
		InputClick.clickSth += OnClickHit;
	}

	void OnDisable()
	{
		InputClick.clickSth -= OnClickHit;
	}

	void Start()
	{
		for (int i = 0; i < this.transform.childCount; i++)
		{
			// Every child is expected to have a MeshRenderer, because Update reads each entry
			// without a null check.
			_soundsrenderList.Add(this.transform.GetChild(i).GetComponent<MeshRenderer>());
		}
	}

	void Update()
	{
		timeCount += Time.deltaTime;
		// Visibility is rechecked only after inteneTime has passed. With 0.3 that is roughly every
		// 18 frames at 60 fps, not every frame.
		if (timeCount > inteneTime)
		{
			timeCount = 0;
			for (int i = 0; i < _soundsrenderList.Count; i++)
			{
				if (Vector3.Distance(this._audioListenerTran.position, _soundsrenderList[i].transform.position) < 3)
				{
					_soundsrenderList[i].enabled = true;
				}
				else
				{
					_soundsrenderList[i].enabled = false;
				}
			}
		}

		// The end of the clip is detected by comparing the playback time with the clip length.
		if (_soundAudioPlay && _audioSource.time >= _audioSource.clip.length)
		{
			_soundAudioPlay = false;
			curSoundRender.material.SetTexture("_MainTex", playSoundTex);
		}

		// Markers hide at 3 units, but playback goes on until the listener is 5 units away.
		if (_soundDistPlay && Vector3.Distance(_audioSource.transform.position, _audioListenerTran.position) > 5)
		{
			_audioSource.Stop();
			_soundDistPlay = false;
			curSoundRender.material.SetTexture("_MainTex", playSoundTex);
		}
	}

	public void OnClickHit(RaycastHit hit)
	{
		// A marker that is hidden by distance cannot be clicked.
		if (hit.collider.name.Equals("sound") && hit.collider.GetComponent<MeshRenderer>().enabled)
		{
			PlaySound _ps = hit.collider.GetComponent<PlaySound>();

			if (_audioSource.isPlaying)//音源正在播放
			{
				// A gap above 0.0001 means the source sits at another marker, so the source moves
				// here and the new clip starts.
				if (Vector3.Distance(_audioSource.transform.position, _ps._soundTran.position) > 0.0001f)//音源不在这个声源 停止上一个播放
				{
					_audioSource.transform.position = _ps._soundTran.position;
					_audioSource.Stop();
					_audioSource.clip = _ps.sound;
					_audioSource.Play();
					_soundDistPlay = true;//声场检测
					_soundAudioPlay = true;

					if (curSoundRender)
					{
						curSoundRender.material.SetTexture("_MainTex", playSoundTex);
					}

					curSoundRender = hit.collider.GetComponent<MeshRenderer>();
					curSoundRender.material.SetTexture("_MainTex", pauseSoundTex);


					if (curSoundRender.GetComponent<Animator>())
					{
						Destroy(curSoundRender.GetComponent<Animator>());
					}
				}
				else//暂停操作
				{
					// Clicking the marker that is playing pauses it. Both flags stay true, so the
					// next click can resume.
					curSoundRender.material.SetTexture("_MainTex", playSoundTex);
					_audioSource.Pause();
				}
			}
			else//音源没有播放
			{
				// If the source is paused partway through a clip, the current clip and marker are
				// kept. Otherwise the clicked marker's clip is chosen.
				if (_soundAudioPlay)//暂停状态
				{
					if (_audioSource.clip.length <= _audioSource.time)//已经有音源 但切换
					{
						curSoundRender = hit.collider.GetComponent<MeshRenderer>();
						_audioSource.clip = _ps.sound;
					}
				}
				else
				{
					curSoundRender = hit.collider.GetComponent<MeshRenderer>();
					_audioSource.clip = _ps.sound;
				}

				if (_soundDistPlay)
				{
					// Same test as above, repeated for the distance flag, which Update clears
					// after it stops playback.
					if (_audioSource.clip.length <= _audioSource.time)//已经有音源 但切换
					{
						curSoundRender = hit.collider.GetComponent<MeshRenderer>();
						_audioSource.clip = _ps.sound;
					}
				}
				else
				{
					curSoundRender = hit.collider.GetComponent<MeshRenderer>();
					_audioSource.clip = _ps.sound;
				}

				if (Vector3.Distance(_audioSource.transform.position, _ps._soundTran.position) > 0.0001f)
				{//音源不在这个声源位置
					_audioSource.Stop();
					_audioSource.clip = _ps.sound;
					_audioSource.Play();

					if (curSoundRender)
					{
						curSoundRender.material.SetTexture("_MainTex", playSoundTex);
					}
					curSoundRender = hit.collider.GetComponent<MeshRenderer>();
				}
				else
				{
					// After Pause, Play resumes from the paused time.
					_audioSource.Play();
				}

				_audioSource.transform.position = _ps._soundTran.position;
				_soundDistPlay = true;
				_soundAudioPlay = true;

				curSoundRender.material.SetTexture("_MainTex", pauseSoundTex);
				// The marker's Animator is destroyed once the marker has been played, so it does
				// not come back.
				if (curSoundRender.GetComponent<Animator>())
				{
					Destroy(curSoundRender.GetComponent<Animator>());
				}
			}



		}
	}


}

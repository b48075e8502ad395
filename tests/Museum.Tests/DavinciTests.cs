/*
 * Plays the Da Vinci museum's booth guide and its clickable sound icons through the engine loop.
 * The booth test wires a DavinciManage to play and pause buttons, an eye transform and one
 * AudioSource. It then moves the eye to check that booth A's clip plays from that booth, pauses
 * and resumes, and stops when the eye walks away. The sound test gives a SoundManager the rig's
 * eye as listener. It checks which PlaySound icons show, which clip plays and where, and how each
 * icon's texture follows the source.
 */
using Museum.DaVinci;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Museum.Tests
{
    public class DavinciTests : EngineTest
    {
        /// <summary>
        /// One channel at 44100 Hz with 44100 * 60 samples, so every clip lasts 60 s; the sound
        /// test relies on this when it runs 61 s to reach the end.
        /// </summary>
        static AudioClip Clip(string name) { return AudioClip.Create(name, 44100 * 60, 1, 44100, false); }

        // Booth/painting/pic, the picture on layer 9 with a collider.
        static EachBoothCtr Booth(GameObject root, string id, Vector3 at, AudioClip clip)
        {
            GameObject booth = Obj("Booth" + id, root, at);
            var ctr = booth.AddComponent<EachBoothCtr>();
            ctr.articleId = id;
            ctr.introducClip = clip;
            Box("pic", Obj("painting", booth, at), at, 1).layer = 9;
            return ctr;
        }

        [Fact]
        public void BoothGuidePlaysPausesAndPausesOutOfRange()
        {
            GameObject root = SceneRoot("Museum_Davinci");
            var manage = root.AddComponent<DavinciManage>();
            Button play = Obj("Play", root).AddComponent<Button>(), pause = Obj("Pause", root).AddComponent<Button>();
            manage.playSoundBtn = play;
            manage.pauseSoundBtn = pause;
            manage.specialEventBtn = Obj("Special", root).AddComponent<Button>();
            // The eye starts 1 m in front of booth A at the origin and about 5.1 m from booth B.
            Transform eye = manage.eye = Obj("Eye", root, new Vector3(0, 0, -1)).transform;
            AudioSource source = manage.introducSource = Obj("Guide", root).AddComponent<AudioSource>();
            AudioClip clip = Clip("A");
            EachBoothCtr a = Booth(root, "A", Vector3.zero, clip);
            // Booth B has no clip; the last step puts the eye 1 m from it and expects neither
            // button to show.
            Booth(root, "B", new Vector3(5, 0, 0), null);
            root.SetActive(true);
            Run(0.1f);
            Assert.True(play.gameObject.activeSelf);
            Assert.False(pause.gameObject.activeSelf);

            play.onClick.Invoke();
            Run(1);
            Assert.True(source.isPlaying);
            Assert.Same(clip, source.clip);
            // The shared source is moved under the booth being played.
            Assert.Same(a.transform, source.transform.parent);
            Assert.True(pause.gameObject.activeSelf);
            Assert.False(play.gameObject.activeSelf);

            pause.onClick.Invoke();
            // The time is read right after the pause, and the next 0.5 s must leave it unchanged.
            float time = source.time;
            Run(0.5f);
            Assert.False(source.isPlaying);
            Assert.Equal(time, source.time);
            Assert.True(play.gameObject.activeSelf);

            // Play again resumes where it stopped; walking away pauses it and hides both buttons.
            play.onClick.Invoke();
            Run(0.5f);
            Assert.True(source.isPlaying && source.time > time);
            eye.position = new Vector3(0, 0, -3);
            Run(0.1f);
            // At 3 m from booth A the guide pauses, so the range limit lies between the 1 m start
            // and 3 m.
            Assert.False(source.isPlaying);
            Assert.False(play.gameObject.activeSelf || pause.gameObject.activeSelf);

            eye.position = new Vector3(5, 0, -1);
            Run(0.1f);
            Assert.False(play.gameObject.activeSelf || pause.gameObject.activeSelf);
        }

        [Fact]
        public void SoundIconsShowNearbyAndPlayPauseStop()
        {
            var rig = new Rig();
            GameObject root = SceneRoot("Sounds");
            var sounds = root.AddComponent<SoundManager>();
            sounds._audioListenerTran = rig.eye.transform;
            AudioSource source = sounds._audioSource = Obj("Source", null, new Vector3(0, 0, -50)).AddComponent<AudioSource>();
            Texture playTex = sounds.playSoundTex = new Texture2D(1, 1), pauseTex = sounds.pauseSoundTex = new Texture2D(1, 1);
            // Each icon is a box whose PlaySound names the box itself as the sound's position,
            // with a renderer whose enabled flag tells whether the icon is shown.
            MeshRenderer Icon(Vector3 at)
            {
                GameObject g = Box("sound", root, at);
                var ps = g.AddComponent<PlaySound>();
                ps.sound = Clip("s");
                ps._soundTran = g.transform;
                return g.AddComponent<MeshRenderer>();
            }
            // The two icons differ only by 8 m in x; after 0.5 s only the one at x 0 may be shown.
            MeshRenderer near = Icon(new Vector3(0, 1, 2)), far = Icon(new Vector3(8, 1, 2));
            root.SetActive(true);
            Run(0.5f);
            Assert.True(near.enabled);
            Assert.False(far.enabled);

            // A click on the hidden far icon must not start the source.
            rig.Click(far.gameObject);
            Assert.False(source.isPlaying);
            rig.Click(near.gameObject);
            Assert.True(source.isPlaying);
            Assert.Same(near.GetComponent<PlaySound>().sound, source.clip);
            // The source starts 50 m away, so this shows that it was moved to the clicked icon.
            Assert.Equal(near.transform.position, source.transform.position);
            Assert.Same(pauseTex, near.material.GetTexture("_MainTex"));
            Run(61); // to the clip's end
            // Once the source reaches the clip's end, the icon shows the play texture again, and
            // the next click starts the clip over.
            Assert.Same(playTex, near.material.GetTexture("_MainTex"));
            rig.Click(near.gameObject);
            Assert.True(source.isPlaying);

            rig.Click(near.gameObject);
            Assert.False(source.isPlaying);
            Assert.Same(playTex, near.material.GetTexture("_MainTex"));

            rig.Click(near.gameObject);
            Assert.True(source.isPlaying);
            // Moving the player 6 m back stops the source and rewinds it to 0, unlike the pause
            // above, which kept the time.
            rig.player.transform.position = new Vector3(0, 0, -6);
            Run(0.1f);
            Assert.False(source.isPlaying);
            Assert.Equal(0, source.time);
            Assert.Same(playTex, near.material.GetTexture("_MainTex"));
        }
    }
}

/*
 * Shared test scaffolding. EngineTest gives each test a reset engine and a private temporary
 * folder, plus helpers to build scene objects, step frames and call context-menu methods. Rig
 * wires up the player's controller objects and feeds button input through a HandController. Server
 * runs the stub museum server as a child process and routes web requests to it through http_proxy.
 * Scenes are laid out under an inactive root and switched on only once every field is set. Server
 * state is static and shared by all tests, and the assembly attribute turns off parallel test
 * runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using HVRCORE;
using Museum;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Museum.Tests
{
    /// <summary>
    /// Each test starts the player afresh with its own persistentDataPath.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, and
        /// Dispose deletes it again.
        /// </summary>
        protected readonly string temp = Directory.CreateTempSubdirectory("museum-test").FullName;
        /// <summary>
        /// Set by the Application.quitting handler below, so a test can check whether the code
        /// under test asked to quit.
        /// </summary>
        protected bool quit;

        protected EngineTest()
        {
            // Runs before SetPaths and before any scene is built, so each test starts from a reset
            // engine. The persistent data folder goes inside temp, and the source folder is the
            // repository's src.
            Engine.Reset();
            Engine.SetPaths(Path.Combine(temp, "files"), Path.Combine(Root, "src"));
            // The lambda captures this instance and sets its own quit flag.
            Application.quitting += () => quit = true;
        }

        public virtual void Dispose()
        {
            // Resets again on the way out, then deletes temp recursively, along with anything the
            // code under test wrote there.
            Engine.Reset();
            Directory.Delete(temp, true);
        }

        public static string Root
        {
            get
            {
                // Walks up from the test binary's folder until one holds Museum.slnx. If no folder
                // does, dir ends up null and the loop throws a NullReferenceException.
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Museum.slnx"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        protected internal static GameObject Obj(string name, GameObject parent = null, Vector3 position = default(Vector3))
        {
            // The world position is set after parenting, so under a moved parent the local
            // position differs. The default argument puts the object at the origin.
            var g = new GameObject(name);
            if (parent != null) g.transform.parent = parent.transform;
            g.transform.position = position;
            return g;
        }

        protected static void Near(Vector3 expected, Vector3 actual)
        {
            // Compares by distance with a 1e-3 tolerance, so float rounding in transforms does not
            // fail the check. The message shows both vectors.
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
        }

        /// <summary>An object the ray can hit: a box collider of the given size.</summary>
        protected static GameObject Box(string name, GameObject parent, Vector3 position, float size = 0.2f)
        {
            GameObject g = Obj(name, parent, position);
            // The box is thin in z (0.01), so it acts as a flat panel facing the controller that
            // Aim places one unit back along -z.
            g.AddComponent<BoxCollider>().size = new Vector3(size, size, 0.01f);
            return g;
        }

        /// <summary>A scene is laid out under an inactive root, wired, then activated.</summary>
        protected internal static GameObject SceneRoot(string name)
        {
            var g = new GameObject(name);
            // Stays inactive until the caller calls SetActive(true), so components added in the
            // meantime have their fields assigned before they wake.
            g.SetActive(false);
            return g;
        }

        protected static void Run(float seconds, float dt = 0.05f)
        {
            // Steps fixed frames while t < seconds. For example, Run(0.2f) with dt 0.05 gives
            // about four frames, and float accumulation can add one more.
            for (float t = 0; t < seconds; t += dt) Engine.Frame(dt);
        }

        /// <summary>Runs frames until the condition holds; web answers take real time.</summary>
        protected static void RunUntil(Func<bool> condition, float seconds = 20)
        {
            // Times out on wall-clock time, not engine time, because answers come from a real
            // server process. The condition is checked first, so if it already holds no frame
            // runs. Each pass checks the timeout, advances one 0.05 s frame and sleeps 2 ms.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Engine.Frame(0.05f);
                System.Threading.Thread.Sleep(2);
            }
        }

        /// <summary>Calls the method that the editor's context menu names.</summary>
        protected static void ContextMenu(MonoBehaviour target, string item)
        {
            // Finds the one method, public or not, whose ContextMenu attribute names this item.
            // Single throws if none or several match. The method is invoked with no arguments, so
            // it must take none.
            target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(m => m.GetCustomAttribute<UnityEngine.ContextMenu>()?.menuItem == item).Invoke(target, null);
        }

        /// <summary>The message panel kept across scenes, as an earlier scene leaves it.</summary>
        protected static DontDestroy Messages()
        {
            // The panel is activated only after mesgUI and mesgText are assigned.
            GameObject root = SceneRoot("DontDestroy");
            var dd = root.AddComponent<DontDestroy>();
            dd.mesgUI = Obj("mesg", root);
            dd.mesgText = dd.mesgUI.AddComponent<UnityEngine.UI.Text>();
            root.SetActive(true);
            return dd;
        }
    }

    /// <summary>
    /// The player's rig: camera rig, right controller with its pointer, ControllerMove and the teleport arc.
    /// </summary>
    public class Rig
    {
        /// <summary>
        /// Installed as the static right controller below. Press and Release go through it.
        /// </summary>
        public readonly HandController hand = new HandController();
        public GameObject player, eye, controller, quitUI, point, landingMark;
        public ControllerMove move;

        public Rig()
        {
            // These are static fields, so each new Rig replaces the controller and camera
            // transform used everywhere.
            HVRController.m_RightController = hand;
            VRLaserPointer.isShowLiner = true;
            GameObject root = EngineTest.SceneRoot("Rig");
            player = EngineTest.Obj("Player", root);
            eye = EngineTest.Obj("Eye", player);
            HVRLayoutCore.m_CamCtrObj = eye.transform;
            controller = EngineTest.Obj("Controller", player);
            controller.AddComponent<VRLaserPointer>().liner = EngineTest.Obj("Liner", controller);
            point = EngineTest.Obj("Point", root);
            landingMark = EngineTest.Obj("LandingMark", root);
            quitUI = EngineTest.Obj("QuitUI", root);
            // MyParabola gets the same player, eye and landing mark, and ControllerMove reaches
            // the arc through myMoveParabola.
            var parabola = controller.AddComponent<MyParabola>();
            parabola.player = player.transform;
            parabola.eye = eye.transform;
            parabola.landingMark = landingMark;
            move = controller.AddComponent<ControllerMove>();
            move.pointTran = point.transform;
            move.gameRayOri = controller.transform;
            move.myMoveParabola = parabola;
            move.quitUI = quitUI;
            // Activated only after every reference is set. Then one frame runs so the rig has been
            // through a frame before the test uses it.
            root.SetActive(true);
            Engine.Frame(0.02f);
        }

        /// <summary>Points the controller at a spot from one metre in front of it.</summary>
        public void Aim(Vector3 at)
        {
            // Identity rotation faces +z, so standing one unit back along -z puts the target
            // straight ahead. For example, a target at (2,1,3) puts the controller at (2,1,2).
            controller.transform.rotation = Quaternion.identity;
            controller.transform.position = at - new Vector3(0, 0, 1);
        }

        /// <summary>
        /// Each press or release runs a frame, so the input change is seen before the next step.
        /// </summary>
        public void Press(ButtonType button) { hand.Press(button); Engine.Frame(0.02f); }
        public void Release(ButtonType button) { hand.Release(button); Engine.Frame(0.02f); }

        /// <summary>Points at the object and taps the touchpad.</summary>
        public void Click(GameObject target)
        {
            Aim(target.transform.position);
            // A frame between aiming and pressing lets the pointer take up the new target first.
            Engine.Frame(0.02f);
            Press(ButtonType.Touchpad);
            Release(ButtonType.Touchpad);
        }
    }

    /// <summary>
    /// stubs/MuseumServer on a free loopback port, reached through http_proxy, with its assets copied to a temporary folder.
    /// </summary>
    public static class Server
    {
        /// <summary>
        /// Static, so one server process serves every test. It is non-null only while the server
        /// runs.
        /// </summary>
        static Process process;
        /// <summary>
        /// Chosen once in Setup and reused, so a restart after Stop listens on the port that
        /// http_proxy already names.
        /// </summary>
        static string port;
        public static string assets, data;

        public static void Start()
        {
            // Starting twice does nothing.
            if (process != null) return;
            if (port == null) Setup();
            // The build configuration is read from the name of the folder above the test binaries,
            // so the server build comes from the same configuration.
            string config = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string dll = Path.Combine(EngineTest.Root, "stubs", "MuseumServer", "bin", config, "net10.0", "MuseumServer.dll");
            process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { dll, port, assets, data }, RedirectStandardOutput = true });
            // Blocks until the server prints a line containing "listening". If its output ends
            // first, ReadLine returns null and Contains throws.
            while (!process.StandardOutput.ReadLine().Contains("listening")) { }
            // The rest of the output is drained in the background, so a full pipe never blocks the
            // child.
            _ = process.StandardOutput.ReadToEndAsync();
        }

        /// <summary>Until the next Start, which serves on the same port, nothing answers.</summary>
        public static void Stop()
        {
            // Needs a prior Start. Otherwise process is null and Kill throws.
            process.Kill();
            process.WaitForExit();
            process = null;
        }

        static void Setup()
        {
            // Runs once per test process. It copies the stub assets into a fresh temp folder so
            // the server can change them without touching the repository, and it creates an empty
            // data folder.
            string root = EngineTest.Root, temp = Directory.CreateTempSubdirectory("museum-server").FullName;
            assets = Path.Combine(temp, "assets");
            data = Path.Combine(temp, "data");
            Directory.CreateDirectory(data);
            string source = Path.Combine(root, "stubs", "MuseumServer", "assets");
            foreach (string f in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(assets, Path.GetRelativePath(source, f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            // Binding port 0 lets the OS pick a free loopback port. The listener is then stopped
            // so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            // When the test process exits, the server is killed and the temp folder removed.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { process?.Kill(); Directory.Delete(temp, true); };
            // The code under test sends its web requests through this proxy, so they reach the
            // stub server.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
        }

        /// <summary>The last code the SMS gateway stand-in sent to the phone.</summary>
        public static string LastCode(string phone)
        {
            // sms.txt holds one "phone code" line per message, and the last line for this phone
            // wins. For example, the line "555 1234" gives "1234" for phone "555". The trailing
            // space keeps one phone from matching a longer one it is a prefix of. Last throws if
            // no line matches.
            return File.ReadAllLines(Path.Combine(data, "sms.txt")).Last(l => l.StartsWith(phone + " ")).Split(' ')[1];
        }
    }
}

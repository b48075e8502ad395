using System;
using System.IO;
using UnityEngine;

// Does the engine's part: registers the build's scenes, lays out scene 0 (the activation scene),
// runs frames and prints what its TextMesh shows.
string files = Path.Combine(Path.GetTempPath(), "museum-example", "Android", "data", "com.museum", "files");
Directory.CreateDirectory(files);
Engine.SetPaths(files);

TextMesh tm = null;
Engine.SetScenes(
    ("Activation", () =>
    {
        var root = new GameObject("Activation");
        root.SetActive(false);
        var decrypt = root.AddComponent<Decrypt>();
        decrypt.Gamename = "Museum";
        decrypt.TM = tm = root.AddComponent<TextMesh>();
        root.SetActive(true);
    }),
    ("Logo", () => { }), ("Login", () => { }), ("Museum_Hall", () => { }), ("Museum_Davinci", () => { }));

bool quit = false;
Application.quitting += () => quit = true;
UnityEngine.SceneManagement.SceneManager.LoadScene(0);
for (int i = 0; i < 150 && !quit; i++) Engine.Frame(0.02f);
Console.WriteLine(tm.text);

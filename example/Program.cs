// The engine's part, as Unity would play it with the stand-in: builds one scene, sends Awake, then reads
// standard input a line at a time. A number is one frame of that many seconds; any other line is a
// message to GameManager's scripts with an optional whole number or true/false. Prints the final state.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

Camera.main = new GameObject("Main Camera").AddComponent<Camera>();
Terrain.activeTerrain = new GameObject("Terrain").AddComponent<Terrain>();
Text fpsText = new GameObject("FPS").AddComponent<Text>();
GameObject bgPause = new GameObject("BgPause");
GameObject cf = new GameObject("CF");
cf.SetActive(false);
Time.timeScale = 0; // the pause panel is open

GameObject gameManager = new GameObject("GameManager");
AdjustSettingsManager settings = gameManager.AddComponent<AdjustSettingsManager>();
settings.fpsText = fpsText;
settings.useFpsText = true;
settings.colorGradient = new Gradient {
    colorKeys = new[] { new GradientColorKey(new Color(1, 0, 0, 1), 0), new GradientColorKey(new Color(0, 1, 0, 1), 1) }
};
pauseMenu menu = gameManager.AddComponent<pauseMenu>();
menu.bgPause = bgPause;
menu.CF = cf;

gameManager.SendMessage("Awake");
string line;
while ((line = Console.ReadLine()) != null) {
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) { continue; }
    if (float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) {
        Time.deltaTime = seconds;
        gameManager.SendMessage("Update");
    } else if (words.Length == 1) {
        gameManager.SendMessage(words[0]);
    } else if (int.TryParse(words[1], out int number)) {
        gameManager.SendMessage(words[0], number);
    } else {
        gameManager.SendMessage(words[0], bool.Parse(words[1]));
    }
}

Color color = fpsText.color;
Console.WriteLine("Shadow distance: " + QualitySettings.shadowDistance);
Console.WriteLine("Render distance: " + Camera.main.farClipPlane);
Console.WriteLine("Terrain detail distance: " + Terrain.activeTerrain.detailObjectDistance);
Console.WriteLine("Soft vegetation: " + QualitySettings.softVegetation);
Console.WriteLine("Texture limit: " + QualitySettings.masterTextureLimit);
Console.WriteLine("Pixel light count: " + QualitySettings.pixelLightCount);
Console.WriteLine($"FPS text: {fpsText.text}, colour ({color.r:0.00}, {color.g:0.00}, {color.b:0.00}, {color.a:0.00}), size {fpsText.fontSize}");
Console.WriteLine("Time scale: " + Time.timeScale);
Console.WriteLine("Loaded level: " + Application.loadedLevel);
Console.WriteLine("BgPause active: " + bgPause.activeSelf + ", CF active: " + cf.activeSelf);

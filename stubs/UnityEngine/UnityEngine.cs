// A plain stand-in for the Unity engine, not the engine: only the members that src/ calls, and the few
// that the engine's part needs (making a scene, sending Awake, Update and messages), so the scripts run here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Unity's RangeAttribute keeps its arguments in public min and max fields; this stub ignores
    /// both.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute {
        public RangeAttribute(float min, float max) { }
    }

    public class GameObject {
        private readonly List<Component> components = new List<Component>();
        public string name;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) { this.name = name; }

        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Calls the named method, public or private, on each component that has one.
        /// </summary>
        public void SendMessage(string methodName, object value = null) {
            bool received = false;
            foreach (Component component in components) {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (method == null) { continue; }
                method.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
                received = true;
            }
            if (!received) {
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
            }
        }
    }

    public class Component { }

    public class MonoBehaviour : Component { }

    public class Camera : Component {
        /// <summary>
        /// A plain settable field here, so the scene assigns it. In Unity, Camera.main is a
        /// read-only property that finds the enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main;
        public float farClipPlane = 1000;
    }

    public class Terrain : Component {
        public static Terrain activeTerrain;
        public float detailObjectDistance = 80;
    }

    public static class Time {
        /// <summary>
        /// Settable here, so the caller chooses each frame's length. In Unity, deltaTime is
        /// read-only and measured by the engine.
        /// </summary>
        public static float deltaTime;
        public static float timeScale = 1;
    }

    public static class Application {
        public static int loadedLevel { get; private set; }

        /// <summary>
        /// Only records the index and logs it; Unity's LoadLevel replaces the running scene.
        /// </summary>
        public static void LoadLevel(int index) {
            loadedLevel = index;
            Debug.Log("Loading level " + index);
        }
    }

    public static class Debug {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class QualitySettings {
        public static float shadowDistance = 150;
        public static bool softVegetation = true;
        public static int masterTextureLimit;
        public static int pixelLightCount = 4;
    }

    /// <summary>
    /// Kept in a plain text file beside the program, a key and its value a line, written on each change.
    /// </summary>
    public static class PlayerPrefs {
        private static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static readonly Dictionary<string, string> prefs = File.Exists(path)
            ? File.ReadAllLines(path).Select(line => line.Split('\t', 2)).ToDictionary(pair => pair[0], pair => pair[1])
            : new Dictionary<string, string>();

        /// <summary>
        /// Rewrites the whole file on every set and every delete that removes a key. Unity keeps
        /// changes in memory until PlayerPrefs.Save or quit.
        /// </summary>
        private static void Write() {
            File.WriteAllLines(path, prefs.Select(pair => pair.Key + "\t" + pair.Value));
        }

        public static void SetString(string key, string value) {
            prefs[key] = value;
            Write();
        }

        public static string GetString(string key) { return prefs.TryGetValue(key, out string value) ? value : ""; }
        public static void SetFloat(string key, float value) { SetString(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static float GetFloat(string key) { return float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0; }
        public static void SetInt(string key, int value) { SetString(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static int GetInt(string key) { return int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0; }

        public static void DeleteKey(string key) {
            if (prefs.Remove(key)) { Write(); }
        }
    }

    public static class Mathf {
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color Lerp(Color a, Color b, float t) {
            t = Math.Clamp(t, 0, 1);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public struct GradientColorKey {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time) {
            this.color = color;
            this.time = time;
        }
    }

    public class Gradient {
        public GradientColorKey[] colorKeys = { new GradientColorKey(new Color(1, 1, 1, 1), 0) };

        /// <summary>
        /// Linear between the keys, held at the first and last.
        /// </summary>
        public Color Evaluate(float time) {
            if (time <= colorKeys[0].time) { return colorKeys[0].color; }
            for (int i = 1; i < colorKeys.Length; i++) {
                GradientColorKey from = colorKeys[i - 1], to = colorKeys[i];
                if (time <= to.time) { return Color.Lerp(from.color, to.color, (time - from.time) / (to.time - from.time)); }
            }
            return colorKeys[colorKeys.Length - 1].color;
        }
    }
}

namespace UnityEngine.UI {
    public class Text : Component {
        public string text;
        public Color color;
        public int fontSize;
    }
}

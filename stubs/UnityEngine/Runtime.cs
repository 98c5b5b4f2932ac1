// Stand-in for the Unity engine (not Unity's code): logging, the screen, preferences and screenshots.
// The renderer is not rebuilt: debug lines are not drawn and a screenshot is a blank picture.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        static Screen() { SetResolution(640, 480, false); }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static bool HasKey(string key) { return ints.ContainsKey(key); }
        public static int GetInt(string key) { int value; return ints.TryGetValue(key, out value) ? value : 0; }
        public static void SetInt(string key, int value) { ints[key] = value; }
    }

    public static class Application
    {
        // Writes a blank PNG of the screen's size.
        public static void CaptureScreenshot(string filename)
        {
            using (Bitmap picture = new Bitmap(Screen.width, Screen.height))
            {
                picture.Save(filename, ImageFormat.Png);
            }
        }
    }
}

// Stand-in for UnityEngine's Application, Screen, QualitySettings and SceneManagement (written for this project; not Unity's code).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    public static class Application {
        static string myDataPath;
        const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAKAAAABaCAIAAACwpMoFAAAAQElEQVR42u3BAQ0AAADCoPdPbQ8HFAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA8GOpGgABnzC42wAAAABJRU5ErkJggg==";

        public static string persistentDataPath {
            get => myDataPath ??= Path.GetFullPath("data");
            set => myDataPath = value;
        }

        public static event Action quitting;

        public static void Quit() {
            PlayerPrefs.Save();
            quitting?.Invoke();
        }

        public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);

        // Nothing is drawn: writes a blank 160x90 PNG and prints where.
        public static void CaptureScreenshot(string path) {
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(path, Convert.FromBase64String(BlankPng));
            Console.Out.WriteLine(path);
        }
    }

    public static class Screen {
        public static bool fullScreen { get; set; } = true;
    }

    public static class QualitySettings {
        static int myLevel;

        public static int GetQualityLevel() => myLevel;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => myLevel = index;
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public int buildIndex { get; internal set; }
    }

    // Scenes are built in code: the host registers one builder per build index.
    public static class SceneManager {
        static readonly Dictionary<int, Action> myBuilders = new Dictionary<int, Action>();
        internal static int activeIndex;

        public static void RegisterBuilder(int buildIndex, Action build) => myBuilders[buildIndex] = build;

        // Inside a frame the load happens at the end of that frame; outside one, at once.
        public static void LoadScene(int buildIndex) {
            if (Engine.inFrame) Engine.pendingScene = buildIndex;
            else Engine.LoadNow(buildIndex);
        }

        public static Scene GetActiveScene() => new Scene { buildIndex = activeIndex };

        internal static void Build(int buildIndex) {
            if (myBuilders.TryGetValue(buildIndex, out Action build)) build();
        }
    }
}

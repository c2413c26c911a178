// Stand-in for the Unity engine (not a part of the program): Debug, Application, PlayerPrefs, Input,
// Mathf, Color, Resources, Texture2D, AsyncOperation and the inspector attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Escribir(LogType.Log, message, Environment.StackTrace);
        public static void LogWarning(object message) => Escribir(LogType.Warning, message, Environment.StackTrace);
        public static void LogError(object message) => Escribir(LogType.Error, message, Environment.StackTrace);
        public static void LogException(Exception exception) =>
            Escribir(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);

        static void Escribir(LogType tipo, object message, string stackTrace)
        {
            string texto = message?.ToString() ?? "Null";
            Console.WriteLine(tipo == LogType.Log ? texto : "[" + tipo + "] " + texto);
            Application.Notificar(texto, stackTrace ?? "", tipo);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static readonly int hiloPrincipal = Environment.CurrentManagedThreadId;

        internal static void Notificar(string texto, string traza, LogType tipo)
        {
            logMessageReceivedThreaded?.Invoke(texto, traza, tipo);
            if (Environment.CurrentManagedThreadId == hiloPrincipal) logMessageReceived?.Invoke(texto, traza, tipo);
        }

        /// <summary>UNITY_PERSISTENT_DATA_PATH when set, else ~/.config/unity3d/Programa, as Unity does on Linux.</summary>
        public static string persistentDataPath
        {
            get
            {
                string ruta = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(ruta))
                    ruta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Programa");
                Directory.CreateDirectory(ruta);
                return ruta;
            }
        }

        /// <summary>
        /// Reports the entry assembly's version cut to three parts, whereas Unity returns the
        /// version string set in the player settings.
        /// </summary>
        public static string version => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString(3);

        /// <summary>No browser here: the URL is printed.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> valores;
        static string archivo;

        static Dictionary<string, string> Valores()
        {
            string ruta = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
            if (valores != null && ruta == archivo) return valores;
            archivo = ruta;
            valores = new Dictionary<string, string>();
            if (File.Exists(ruta))
                foreach (string linea in File.ReadAllLines(ruta))
                {
                    int i = linea.IndexOf('\t');
                    if (i > 0) valores[Uri.UnescapeDataString(linea.Substring(0, i))] = Uri.UnescapeDataString(linea.Substring(i + 1));
                }
            return valores;
        }

        public static bool HasKey(string key) => Valores().ContainsKey(key);
        public static string GetString(string key) => Valores().TryGetValue(key, out string v) ? v : "";
        /// <summary>
        /// Changes stay in memory until Save is called. Unity also writes preferences out when the
        /// application quits, but nothing here saves them when the program ends, so values set
        /// without Save are lost.
        /// </summary>
        public static void SetString(string key, string value) => Valores()[key] = value;

        public static void Save() =>
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"),
                Valores().Select(kv => Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value)));
    }

    public enum KeyCode { Tab = 9, Return = 13, Delete = 127, KeypadEnter = 271 }

    public static class Input
    {
        static readonly HashSet<KeyCode> pulsadas = new HashSet<KeyCode>();
        static HashSet<KeyCode> esteFrame = new HashSet<KeyCode>();

        /// <summary>Stand-in only: the host presses a key; it reads as down during the next frame.</summary>
        public static void PressKey(KeyCode key) => pulsadas.Add(key);

        public static bool GetKeyDown(KeyCode key) => esteFrame.Contains(key);

        internal static void NuevoFrame()
        {
            esteFrame = new HashSet<KeyCode>(pulsadas);
            pulsadas.Clear();
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Round(float f) => (float)Math.Round(f);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color blue => new Color(0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f);
        public static Color magenta => new Color(1f, 0f, 1f);

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public class Texture2D : Object
    {
        readonly byte[] png;

        internal Texture2D(byte[] png) => this.png = png;

        /// <summary>
        /// Hands back a copy of the file's bytes as they were read, with no pixel data behind them,
        /// whereas Unity encodes the texture's pixels into a new PNG.
        /// </summary>
        public byte[] EncodeToPNG() => (byte[])png.Clone();
    }

    public static class Resources
    {
        /// <summary>Loads Assets/Resources/{path}.png beside the program as a Texture2D.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string archivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Resources", path + ".png");
            // Any type other than Texture2D gives null, and only a .png file is looked for.
            // Unity's Resources.Load finds assets of any type.
            if (typeof(T) != typeof(Texture2D) || !File.Exists(archivo)) return null;
            return (T)(Object)new Texture2D(File.ReadAllBytes(archivo)) { name = path };
        }
    }

    public class AsyncOperation
    {
        public virtual bool isDone { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) => this.header = header;
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { }
}

// Stand-in for the Unity engine: only the members that the scripts in src/ use, doing their work
// plainly, and the frame step (Engine.frame) that a host calls where the engine would run its loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString()
        {
            return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
        }
    }

    public static class Time
    {
        /// <summary>
        /// A writable field here, whereas Unity's Time.deltaTime is read-only and set by the
        /// engine.
        /// </summary>
        public static float deltaTime;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        // The maximum is excluded, as with the engine's integer Range.
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public static class Debug
    {
        public static void LogException(Exception exception)
        {
            Console.WriteLine(exception.GetType().Name + ": " + exception.Message);
        }
    }

    public class Texture2D
    {
        public int width;
        public int height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Takes the size from the PNG header (IHDR); no pixels are decoded.
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24)
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    // The system clipboard, where a host reads what was copied.
    public static class GUIUtility
    {
        /// <summary>
        /// A plain field here, unlike Unity, where this property reads and writes the operating
        /// system's clipboard.
        /// </summary>
        public static string systemCopyBuffer;
    }

    public class TextEditor
    {
        public string text;
        bool selected;

        public void SelectAll()
        {
            selected = true;
        }

        public void Copy()
        {
            if (selected)
            {
                GUIUtility.systemCopyBuffer = text;
            }
        }
    }

    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    public class GameObject
    {
        public string name;
        public bool active = true;

        public GameObject(string name)
        {
            this.name = name;
        }

        public void SetActive(bool value)
        {
            active = value;
        }

        public MonoBehaviour AddComponent(Type componentType)
        {
            // Unlike Unity, which calls Awake and OnEnable as a component is added to an active
            // object, this stub calls neither; Start is the first message a script gets, from
            // Engine.frame.
            MonoBehaviour behaviour = (MonoBehaviour)Activator.CreateInstance(componentType);
            behaviour.gameObject = this;
            Engine.behaviours.Add(behaviour);
            return behaviour;
        }
    }

    public class MonoBehaviour
    {
        public GameObject gameObject;
        internal bool started;

        // Runs the coroutine up to its first yield now; the rest runs in later frames.
        public void StartCoroutine(IEnumerator routine)
        {
            // Returns nothing here, where Unity returns a Coroutine handle. Also unlike Unity, the
            // routine keeps running after its GameObject is deactivated.
            Engine.step(routine);
        }
    }

    /// <summary>
    /// The engine's player loop. A host calls frame once a frame with that frame's time.
    /// </summary>
    public static class Engine
    {
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<IEnumerator> routines = new List<IEnumerator>();

        /// <summary>
        /// True while a coroutine waits for a request to answer.
        /// </summary>
        public static bool busy
        {
            get { return routines.Count > 0; }
        }

        // Drops every behaviour and coroutine, as loading a new scene does.
        public static void clear()
        {
            behaviours.Clear();
            routines.Clear();
            GUIUtility.systemCopyBuffer = null;
        }

        public static void frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.gameObject.active && !behaviour.started)
                {
                    behaviour.started = true;
                    call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.gameObject.active && behaviour.started)
                {
                    call(behaviour, "FixedUpdate");
                    call(behaviour, "Update");
                }
            }
            // Coroutines go on after Update once the request they wait for has answered.
            foreach (IEnumerator routine in routines.ToArray())
            {
                UnityEngine.Networking.UnityWebRequestAsyncOperation operation = routine.Current as UnityEngine.Networking.UnityWebRequestAsyncOperation;
                if (operation == null || operation.isDone)
                {
                    routines.Remove(routine);
                    step(routine);
                }
            }
        }

        internal static void step(IEnumerator routine)
        {
            try
            {
                if (routine.MoveNext())
                {
                    routines.Add(routine);
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        static void call(MonoBehaviour behaviour, string method_name)
        {
            MethodInfo method = behaviour.GetType().GetMethod(method_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text;
    }

    public class UnityWebRequestAsyncOperation
    {
        internal Task task;

        public bool isDone
        {
            get { return task.IsCompleted; }
        }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// A 30-second timeout applies to every request here, while Unity's UnityWebRequest.timeout
        /// defaults to 0, meaning no timeout.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        string url;
        WWWForm form;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public bool isNetworkError;
        public bool isHttpError;

        public static UnityWebRequest Post(string url, WWWForm form)
        {
            return new UnityWebRequest { url = url, form = form };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = send() };
        }

        // WEB_BASE_URL, when set, replaces the scheme and host of the URL and keeps its path.
        async Task send()
        {
            string address = url;
            string base_url = Environment.GetEnvironmentVariable("WEB_BASE_URL");
            if (!string.IsNullOrEmpty(base_url))
            {
                address = base_url.TrimEnd('/') + new Uri(url).PathAndQuery;
            }
            try
            {
                using (HttpResponseMessage response = await client.PostAsync(address, new FormUrlEncodedContent(form.fields)))
                {
                    isHttpError = (int)response.StatusCode >= 400;
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
        }

        /// <summary>
        /// Empty here, while Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        public string text;
        public Color32 color;
    }

    public class RawImage
    {
        public Color32 color;
        public Texture2D texture;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI
    {
        public string text;
    }
}

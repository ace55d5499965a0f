// Stand-in for the Unity player, which is not on this machine and is not rebuilt: the members of UnityEngine and
// UnityEngine.UI that the game's code and the example call, and a host loop (Player) that runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// This stub destroys at once, with OnDestroy and all children, while Unity delays actual
        /// destruction until after the current Update loop. A component passed in fails the cast
        /// here, whereas Unity removes just that component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Player.Destroy((GameObject)obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            ((GameObject)obj).keep = true;
        }

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null)) return ReferenceEquals(b, null) || b.destroyed;
            if (ReferenceEquals(b, null)) return a.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            Player.Run(this, routine);
        }

        public void StartCoroutine(string methodName)
        {
            StartCoroutine((IEnumerator)Player.Call(this, methodName, new object[0]));
        }
    }

    public class GameObject : Object
    {
        public GameObject parent;
        internal bool active = true, keep;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Player.objects.Add(this);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy { get { return active && (ReferenceEquals(parent, null) || parent.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.name = name;
            component.gameObject = this;
            components.Add(component);
            Player.Call(component, "Awake", new object[0]);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public static GameObject Find(string name)
        {
            return Player.objects.FirstOrDefault(o => o.name == name && !o.destroyed && o.activeInHierarchy);
        }

        public void SendMessage(string methodName)
        {
            Send(methodName, new object[0]);
        }

        public void SendMessage(string methodName, object value)
        {
            Send(methodName, new object[] { value });
        }

        void Send(string methodName, object[] args)
        {
            bool received = false;
            foreach (Component component in components.ToArray())
                if (Player.Method(component, methodName, args.Length) != null)
                {
                    received = true;
                    Player.Call(component, methodName, args);
                }
            if (!received) Debug.Log("SendMessage " + methodName + " has no receiver on " + name + "!");
        }

        internal bool IsUnder(GameObject other)
        {
            for (GameObject o = this; !ReferenceEquals(o, null); o = o.parent)
                if (ReferenceEquals(o, other)) return true;
            return false;
        }
    }

    public class RectTransform : Component
    {
    }

    public class Animator : Component
    {
        /// <summary>
        /// Does nothing in this stub; Unity sets the trigger so the controller can take a
        /// transition.
        /// </summary>
        public void SetTrigger(string name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MultilineAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored here; Unity adds the required component when a class carrying the
        /// attribute is added.
        /// </summary>
        public RequireComponent(Type type)
        {
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            return Player.down == key;
        }
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; }

        // Records the level, then unloads the objects of the level before but those kept with DontDestroyOnLoad.
        public static void LoadLevel(string name)
        {
            // Unlike Unity, nothing is built from a scene file: only the name changes and the old
            // objects go, so the caller must make the level's objects.
            loadedLevelName = name;
            foreach (GameObject o in Player.objects.ToArray())
            {
                GameObject root = o;
                while (!ReferenceEquals(root.parent, null)) root = root.parent;
                if (!root.keep) Player.Destroy(o);
            }
            Debug.Log("Loaded level " + name);
        }

        public static void Quit()
        {
            // Only sets the flag the host loop checks; in a built Unity player, Quit shuts the
            // application down.
            Debug.Log("Application.Quit");
            Player.HasQuit = true;
        }
    }

    public static class Debug
    {
        // A release build: nothing sets it.
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class WaitForSeconds
    {
        internal DateTime until;

        /// <summary>
        /// Counts wall-clock time, while Unity's WaitForSeconds counts scaled game time.
        /// </summary>
        public WaitForSeconds(float seconds)
        {
            until = DateTime.Now.AddSeconds(seconds);
        }
    }

    // A real HTTP GET, begun when it is made.
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task task;
        public string text = "";
        public string error;

        public WWW(string url)
        {
            task = Fetch(url);
        }

        async Task Fetch(string url)
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone { get { return task.IsCompleted; } }

        public void Dispose()
        {
        }
    }

    // The host loop that Unity runs; not one of Unity's own names.
    public static class Player
    {
        internal static List<GameObject> objects = new List<GameObject>();
        static List<Routine> routines = new List<Routine>();
        internal static KeyCode? down;
        static KeyCode? pressed;
        public static bool HasQuit;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
        }

        public static List<GameObject> Objects { get { return objects.ToList(); } }

        public static bool Waiting { get { return routines.Count > 0; } }

        // The key is down in the next frame.
        public static void Press(KeyCode key)
        {
            pressed = key;
        }

        public static void Frame()
        {
            down = pressed;
            pressed = null;
            List<Routine> waiting = routines.ToList();
            // Start for every script shown before the Updates, those that a Start shows too.
            for (MonoBehaviour b = NotStarted(); b != null; b = NotStarted())
            {
                b.started = true;
                Call(b, "Start", new object[0]);
            }
            foreach (MonoBehaviour b in Shown())
                if (b.started && Shows(b)) Call(b, "Update", new object[0]);
            foreach (Routine r in waiting)
                if (routines.Contains(r) && Ready(r.body.Current)) Step(r);
            down = null;
        }

        // Destroys every object, those kept on loading too.
        public static void Reset()
        {
            foreach (GameObject o in objects.ToArray()) Destroy(o);
            routines.Clear();
            pressed = null;
            HasQuit = false;
            Application.loadedLevelName = null;
        }

        static List<MonoBehaviour> Shown()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        static MonoBehaviour NotStarted()
        {
            return Shown().FirstOrDefault(b => !b.started);
        }

        static bool Shows(MonoBehaviour b)
        {
            return !b.gameObject.destroyed && b.gameObject.activeInHierarchy;
        }

        static bool Ready(object wait)
        {
            if (wait is WaitForSeconds) return DateTime.Now >= ((WaitForSeconds)wait).until;
            if (wait is WWW) return ((WWW)wait).isDone;
            return true;
        }

        internal static void Run(MonoBehaviour owner, IEnumerator body)
        {
            Routine r = new Routine { owner = owner, body = body };
            routines.Add(r);
            Step(r);
        }

        static void Step(Routine r)
        {
            bool more = false;
            try
            {
                more = r.body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e.GetType().Name + ": " + e.Message);
            }
            if (!more) routines.Remove(r);
        }

        internal static void Destroy(GameObject go)
        {
            foreach (GameObject o in objects.ToArray())
                if (!o.destroyed && o.IsUnder(go))
                {
                    o.destroyed = true;
                    foreach (Component c in o.components)
                    {
                        c.destroyed = true;
                        Call(c, "OnDestroy", new object[0]);
                    }
                }
            objects.RemoveAll(o => o.destroyed);
            routines.RemoveAll(r => r.owner.gameObject.destroyed);
        }

        internal static MethodInfo Method(object target, string name, int arguments)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == arguments);
                if (m != null) return m;
            }
            return null;
        }

        // Calls a method by name, as Unity does for its messages; what it throws is logged and the loop goes on.
        internal static object Call(object target, string name, object[] args)
        {
            MethodInfo m = Method(target, name, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
                return null;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class InputField : Component
    {
        public string text = "";
    }
}

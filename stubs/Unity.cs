// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI): plain objects holding the
// members that the plug-in and the game stand-in call. Nothing is drawn.
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// The copy keeps the original's name and its components' Awake is not run here, whereas
        /// Unity adds a (Clone) suffix to the name and wakes the copy's components;
        /// worldPositionStays is ignored.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            // Copies the components and the children too, sharing none.
            var copy = (GameObject)original.MemberwiseClone();
            copy.components = original.components.Select(c => c.Copy()).ToList();
            copy.components.ForEach(c => c.gameObject = copy);
            copy.transform.children = new();
            copy.transform.SetParent(parent);
            foreach (var child in original.transform.children) Instantiate(child.gameObject, copy.transform, worldPositionStays);
            return copy;
        }

        public static void DestroyImmediate(Object obj)
        {
            // A GameObject passed here stays as it is, unlike Unity, which destroys it along with
            // its children.
            if (obj is Component c) c.gameObject.components.Remove(c);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            // Every object here belongs to the UI, so its transform is a RectTransform.
            components.Add(new RectTransform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>()
            .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal List<Transform> children = new();
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        // As in Unity, a transform counts as a child of itself.
        public bool IsChildOf(Transform other) => this == other || parent != null && parent.IsChildOf(other);
    }

    public class RectTransform : Transform
    {
        public Rect rect;
        public Vector2 anchoredPosition, offsetMax;
    }

    public struct Rect { public float width; }

    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;

        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    }

    public struct Vector3 { public static Vector3 zero; }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick = new();

        internal override Component Copy()
        {
            var copy = (Button)base.Copy();
            copy.onClick = new() { persistent = new(onClick.persistent) };
            return copy;
        }

        public class ButtonClickedEvent
        {
            // The game's layout sets up persistent calls; a copy keeps them, not the listeners.
            internal List<(Object Target, string Method)> persistent = new();
            readonly List<Action> listeners = new();

            public int GetPersistentEventCount() => persistent.Count;
            public string GetPersistentMethodName(int index) => persistent[index].Method;
            public void AddListener(Action call) => listeners.Add(call);

            public void Invoke()
            {
                foreach (var (target, method) in persistent) target.GetType().GetMethod(method).Invoke(target, null);
                foreach (var call in listeners) call();
            }
        }
    }

    public class Text : MonoBehaviour { public string text; }
}

// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI): a plain object tree with only the
// members that src/ calls and the few that the example needs to build the scene. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>Copies the object with its components and children under parent; for a component,
        /// returns the copy's component.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = true) where T : Object
        {
            // Unity's Instantiate places the copy relative to worldPositionStays, but this stub
            // ignores that flag. Unity also points references between copied objects at the
            // copies, while here the cloned components keep their references to the original's
            // objects.
            if (original is GameObject gameObject) return (T)(Object)gameObject.CopyUnder(parent);
            var component = (Component)(Object)original;
            var copy = component.gameObject.CopyUnder(parent);
            return (T)(Object)copy.components[component.gameObject.components.IndexOf(component)];
        }

        /// <summary>
        /// This stub only unparents a GameObject, and a component throws a cast exception here.
        /// Unity destroys either kind of object after the current frame.
        /// </summary>
        public static void Destroy(Object obj) => ((GameObject)obj).transform.SetParent(null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, where Unity gives a new GameObject a plain
            // Transform.
            AddComponent<RectTransform>();
        }

        public Transform transform => (Transform)components[0];

        /// <summary>
        /// This stub only sets the flag, while Unity also runs OnEnable or OnDisable on the
        /// object's scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>The object's components, then each child's, depth-first.</summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();

        internal GameObject CopyUnder(Transform parent)
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            foreach (var component in components.Skip(1))
            {
                var componentCopy = component.Copy();
                componentCopy.gameObject = copy;
                copy.components.Add(componentCopy);
            }
            copy.transform.SetParent(parent);
            foreach (var child in transform.children) child.gameObject.CopyUnder(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponentInChildren<T>() => gameObject.GetComponentsInChildren<T>().FirstOrDefault();

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parent;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public class RectTransform : Transform { }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// This stub returns the current folder instead of Unity's per-application data folder.
        /// </summary>
        public static string persistentDataPath => Directory.GetCurrentDirectory();
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}

namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : Behaviour { }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
    }
}

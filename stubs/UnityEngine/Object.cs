// Stand-in for the Unity engine (not Unity): the scene, its objects and their components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Takes a game object out of the scene and stops its components' routines.</summary>
        public static void Destroy(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject != null) Frames.Remove(gameObject);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public GameObject()
        {
            Frames.scene.Add(this);
        }

        /// <summary>Attaches the component, calls its Awake at once and its Start before the next frame.</summary>
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Frames.Added(component);
            return component;
        }

        public static GameObject Find(string name)
        {
            return Frames.scene.Find(gameObject => gameObject.name == name);
        }

        /// <summary>Calls the method of that name on each component that has one; a missing one is no error.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (MonoBehaviour component in components.ToArray())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, Frames.AnyInstance);
                if (method != null) method.Invoke(component, new[] { value });
            }
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }

        public void StartCoroutine(IEnumerator routine)
        {
            Frames.Run(this, routine);
        }
    }

    public enum SendMessageOptions
    {
        DontRequireReceiver = 1
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}

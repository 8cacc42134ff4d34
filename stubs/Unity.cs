// Stands in for the Unity engine: a plain stand-in with only what the plugin and the host's part call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// This stub only tests for null. Unity's Object also converts to false once its native
        /// object has been destroyed.
        /// </summary>
        public static implicit operator bool(Object obj) => obj != null;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        // Unity sends a new component Awake, then Start before its first frame.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            SendMessage(component, "Awake");
            // This stub calls Start at once, inside AddComponent. Unity defers Start until after
            // the current call, so code here can see Start's effects earlier than it would in
            // Unity.
            SendMessage(component, "Start");
            return component;
        }

        internal static void SendMessage(object target, string methodName)
        {
            target.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.Invoke(target, null);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Its own components, then its children's, depth first, in the order they were parented.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            // includeInactive is ignored because nothing here can be inactive. In Unity, passing
            // false skips inactive children.
            return components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public void SetParent(Transform parent)
        {
            // This stub only appends to the new parent's children. Unlike Unity, it records no
            // parent and leaves any earlier parent's list untouched.
            parent.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Renderer : Component
    {
    }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Shader : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            GameObject.SendMessage(instance, "Awake");
            return instance;
        }
    }

    // Holds the asset paths that the placeholder bundle lists; each asset is made on its first load.
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            foreach (var path in new StreamReader(stream).ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                bundle.assets[path] = null;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object, new()
        {
            var path = name.Replace('\\', '/');
            if (!assets.TryGetValue(path, out var asset))
            {
                return null;
            }
            return (T)(assets[path] = asset ?? new T { name = Path.GetFileNameWithoutExtension(path) });
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        // The game's assets by key; the host puts them here.
        public static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            // A key that is not present gives a null result here. Addressables instead fails the
            // operation for an unknown key.
            return new AsyncOperationHandle<T> { Result = assets.GetValueOrDefault(key) as T };
        }
    }

    public struct AsyncOperationHandle<T>
    {
        internal T Result;

        public T WaitForCompletion() => Result;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

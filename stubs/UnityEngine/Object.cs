// Stand-in for UnityEngine's scene objects: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform. A destroyed object compares equal to null, as in Unity; the
// message methods (Awake, OnEnable, OnDisable, Start, Update, FixedUpdate) are called by
// reflection; the scene is the list of GameObjects that are not prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var copy = Instantiate(original);
            var t = copy is GameObject g ? g.transform : ((Component)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        /// <summary>Copies the whole hierarchy with its components; references inside it point into the copy.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>();
            var copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            var comps = map.Values.OfType<Component>().Where(c => !(c is Transform)).ToList();
            foreach (var c in comps)
            {
                for (var type = c.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is object v && map.TryGetValue(v, out var mapped)) f.SetValue(c, mapped);
                c.OnCloned(map);
            }
            foreach (var c in comps) c.Refresh();
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.activeSelf = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localScale = source.transform.localScale;
            foreach (Transform child in source.transform)
            {
                var c = CopyHierarchy(child.gameObject, map).transform;
                c.SetParent(copy.transform, false);
                c.localPosition = child.localPosition;
                c.localRotation = child.localRotation;
            }
            foreach (var comp in source.components.Where(c => !(c is Transform)))
            {
                var clone = comp.CloneFor(copy);
                copy.components.Add(clone);
                map[comp] = clone;
            }
            return copy;
        }

        /// <summary>
        /// Destruction happens at once: the object compares equal to null and its components leave
        /// their lists within this call, and this method sends no OnDestroy, unlike Unity, which
        /// destroys at the end of the frame and sends OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!Alive(obj)) return;
            if (obj is GameObject g)
            {
                foreach (var c in g.GetComponentsInChildren<Component>(true)) { c.destroyed = true; c.Refresh(); }
                foreach (var t in g.GetComponentsInChildren<Transform>(true)) { t.gameObject.destroyed = true; GameObject.all.Remove(t.gameObject); }
                g.transform.SetParent(null, false);
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                c.Refresh();
                c.gameObject.components.Remove(c);
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        /// <summary>A prefab is kept out of the scene: it is not found, drawn, hit or updated.</summary>
        internal bool prefab;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            all.Add(this);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool InScene => !destroyed && !transform.root.gameObject.prefab;

        public void SetActive(bool value)
        {
            activeSelf = value;
            foreach (var c in GetComponentsInChildren<Component>(true)) c.Refresh();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            c.Refresh();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T c) return c;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                result.AddRange(t.gameObject.components.OfType<T>());
                foreach (Transform child in t) Walk(child);
            }
            Walk(transform);
            return result.ToArray();
        }

        /// <summary>An active scene object by name, or by a path of names "a/b/c" that ends at it.</summary>
        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            return all.FirstOrDefault(g => g.InScene && g.activeInHierarchy && MatchesPath(g.transform, parts));
        }

        internal static bool MatchesPath(Transform t, string[] parts)
        {
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != parts[i]) return false;
            return true;
        }

        /// <summary>
        /// An unknown tag gives null in this stub, unlike Unity, which throws for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => all.FirstOrDefault(g => g.InScene && g.activeInHierarchy && g.tag == tag);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        bool awoken, live;
        internal bool started;
        internal bool Live => live;

        internal virtual Component CloneFor(GameObject owner)
        {
            // Every field is copied, private and unserialized ones too, and the clone shares lists
            // and arrays with its source, unlike Unity, which copies only serialized fields and
            // gives the clone its own collections.
            var c = (Component)MemberwiseClone();
            c.gameObject = owner;
            c.awoken = c.live = c.started = false;
            return c;
        }

        internal virtual void OnCloned(Dictionary<object, object> map) { }

        /// <summary>Sends Awake, OnEnable and OnDisable as the object and component come and go.</summary>
        internal void Refresh()
        {
            var active = !destroyed && gameObject.InScene && gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Send("Awake");
            }
            var shouldLive = active && (!(this is Behaviour b) || b.enabled);
            if (shouldLive == live) return;
            live = shouldLive;
            Send(live ? "OnEnable" : "OnDisable");
        }

        internal object Send(string message)
        {
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var m = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m.Invoke(this, null);
            }
            return null;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Refresh();
            }
        }
    }

    public class Coroutine { }

    public class WaitForFixedUpdate { }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            PlayerLoop.Start(this, routine);
            return new Coroutine();
        }
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        /// <summary>
        /// Moving under an inactive parent, or out from under one, sends no OnEnable or OnDisable
        /// here, and world scale is not kept, unlike Unity, where reparenting updates activity and
        /// worldPositionStays also keeps the scale.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var pos = position;
            var rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => TransformPoint(Vector3.zero);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentTransform == null ? v : parentTransform.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(localRotation) * ((parentTransform == null ? p : parentTransform.InverseTransformPoint(p)) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.World) rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            else localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public static class Resources
    {
        /// <summary>Every live object of the type, inactive ones and prefabs included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            GameObject.all.SelectMany(g => new Object[] { g }.Concat(g.components)).OfType<T>().ToArray();
    }
}

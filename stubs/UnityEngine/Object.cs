// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform and RectTransform (hierarchy, active state, Instantiate, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
#pragma warning disable 660, 661
    /// <summary>
    /// Base of every engine object. A destroyed object is false as a bool and equals null.
    /// </summary>
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object exists) => exists is not null && !exists.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            if (x is null) return y is null || y.destroyed;
            if (y is null) return x.destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        /// <summary>
        /// Clones the object's GameObject tree with its components and field values. References
        /// into the cloned tree point to the clone's counterparts; others are kept.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject or a Component is handled here, while Unity's Instantiate also
            // clones other objects such as assets.
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, parent, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component c && c is not Transform)
                {
                    if (c is Behaviour b) ((Behaviour)pair.Value).enabledField = b.enabledField;
                    for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                        CopyFields(t, c, pair.Value, map);
                }
            }
            Engine.Refresh(clone, true);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.active = source.active;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            ((RectTransform)go.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
            go.transform.Reparent(parent);
            foreach (Component c in source.components)
                if (c is not Transform) map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        private static void CopyFields(Type type, object from, object to, Dictionary<Object, Object> map)
        {
            // Copies private fields too unless they are [NonSerialized], while Unity's Instantiate
            // copies only serialized fields (public or [SerializeField]), so there a plain private
            // field keeps its initializer.
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsDefined(typeof(NonSerializedAttribute)) && CloneValue(f.GetValue(from), map, out object value))
                    f.SetValue(to, value);
        }

        /// <summary>
        /// Objects are remapped, arrays, lists and [Serializable] classes copied; other references
        /// are not serialized, so the clone keeps what its constructor gave it.
        /// </summary>
        private static bool CloneValue(object value, Dictionary<Object, Object> map, out object result)
        {
            result = value;
            // A null field stays null in the clone here, while Unity's serializer gives a null
            // field of a [Serializable] class type a new instance.
            if (value == null || value is string || value.GetType().IsValueType) return true;
            if (value is Object o)
            {
                result = map.TryGetValue(o, out Object c) ? c : o;
                return true;
            }
            Type t = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    CloneValue(array.GetValue(i), map, out object e);
                    copy.SetValue(e, i);
                }
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    CloneValue(item, map, out object e);
                    copy.Add(e);
                }
                result = copy;
                return true;
            }
            if (!t.IsDefined(typeof(SerializableAttribute), false) || value is Delegate || t.Namespace?.StartsWith("System") == true) return false;
            result = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            for (; t != typeof(object); t = t.BaseType) CopyFields(t, value, result, map);
            return true;
        }

        /// <summary>
        /// The object goes at the end of the frame: OnDisable, OnDestroy, then it equals null.
        /// </summary>
        public static void Destroy(Object obj) => Engine.toDestroy.Add(obj);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Engine.objects)
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go.components)
                    if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }
    }
#pragma warning restore 660, 661

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        /// <summary>
        /// Every GameObject's transform is a RectTransform.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            // Unity gives a new GameObject a plain Transform, so a cast to RectTransform that
            // works here can fail there.
            transform = (Transform)Attach(new RectTransform());
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parentTransform is null || transform.parentTransform.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Engine.Refresh(this, true);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = Attach((Component)Activator.CreateInstance(componentType, true));
            Engine.Refresh(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// The first active object of that name.
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// This object's and its descendants' components, depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components)
                if (c is T x) found.Add(x);
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                Engine.Refresh(this);
            }
        }

        public bool isActiveAndEnabled => enabledField && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// The engine calls Awake, OnEnable, Start, Update, LateUpdate, OnDisable and OnDestroy by
    /// reflection (see Engine).
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool lifeAwoken, lifeStarted, lifeOn;

        /// <summary>
        /// Runs the routine at once up to its first yield; fails on an inactive object.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition);
            set => localPosition = parentTransform is null ? value : Vector3.InverseScale(Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position), parentTransform.lossyScale);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        /// <summary>
        /// Internal here, while Unity's lossyScale is public.
        /// </summary>
        internal Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value, Vector3.up); }
        public Vector3 up => rotation * Vector3.up;

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>
        /// With worldPositionStays the world position, rotation and scale are kept, else the local
        /// ones.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            Reparent(parent);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                localScale = parent is null ? s : Vector3.InverseScale(s, parent.lossyScale);
            }
            Engine.Refresh(gameObject, true);
        }

        internal void Reparent(Transform parent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // Stores the size as sizeDelta, which matches Unity only when the anchors meet on that
            // axis; Unity subtracts the parent's size times the anchor spread.
            if (axis == Axis.Horizontal) sizeDelta.x = size;
            else sizeDelta.y = size;
        }
    }
}

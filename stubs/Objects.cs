// Stand-in for the Unity engine (not the real thing): objects, components, the transform
// hierarchy, behaviours with coroutines and invokes, and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        /// <summary>A destroyed object compares equal to null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// This gives only the name, while Unity's Object.ToString also adds the object's type in
        /// parentheses.
        /// </summary>
        public override string ToString() => name;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            Engine.Instantiate(original, position, rotation);

        /// <summary>Removes a game object at the end of the frame.</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Removes a game object after t seconds of scaled time.</summary>
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj as GameObject, t);

        public static T FindObjectOfType<T>() where T : class => Engine.FindFirst<T>();
        public static T FindFirstObjectByType<T>() where T : class => Engine.FindFirst<T>();
        public static T FindAnyObjectByType<T>() where T : class => Engine.FindFirst<T>();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        int objectLayer;

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.Register(this);
        }

        public Transform transform { get; }

        public int layer
        {
            get => objectLayer;
            set
            {
                if (value < 0 || value > 31) throw new ArgumentException("A layer is 0..31: " + value);
                objectLayer = value;
            }
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Components that wake up with the object get their Awake now.</summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            // Turning the object off only clears the flag here and calls no OnDisable, while Unity
            // calls OnDisable on the object's enabled behaviours.
            if (value) Engine.Awaken(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            Engine.Awaken(this);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
            {
                if (c is T found) return found;
            }
            return null;
        }

        /// <summary>This object first, then its active children, depth first.</summary>
        public T GetComponentInChildren<T>() where T : class
        {
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                if (!child.gameObject.activeSelf) continue;
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>This object first, then its parents up to the root.</summary>
        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public static GameObject Find(string name) => Engine.FindObject(o => o.name == name);

        public static GameObject FindGameObjectWithTag(string tag) => Engine.FindObject(o => o.tag == tag);
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() where T : class => gameObject.GetComponentInParent<T>();
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    /// <summary>
    /// Position, rotation and scale relative to the parent. Setting the parent keeps the local
    /// values.
    /// </summary>
    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                // The local values are kept, so the world position, rotation and scale move with
                // the new parent. Unity's parent setter keeps the world pose and changes the local
                // values instead.
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform root => parent == null ? this : parent.root;

        Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(parent.rotation) * (value - parent.position);
                Vector3 scale = parent.lossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.LookRotation(worldPosition - position);
        }

        /// <summary>Turns by Euler angles around the object's own axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
    }

    /// <summary>A UI element's place on the canvas.</summary>
    public class RectTransform : Component
    {
        /// <summary>
        /// Here RectTransform is a separate component, while in Unity it takes the place of the
        /// object's Transform. So anchoredPosition has no link to transform.position or to the
        /// parent chain.
        /// </summary>
        public Vector2 anchoredPosition;
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now, the rest in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        /// <summary>Calls the method of that name after time seconds of scaled time.</summary>
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);

        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeTime;
        internal int resumeFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped here, while Unity keeps it in the attribute's header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>
        /// The text is dropped here, while Unity keeps it in the attribute's tooltip field.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }
}

// Stand-in for the Unity player itself: the scene, its frame loop in Unity's order, the
// copying that Instantiate does, and the host's part that tests and the example drive
// (run frames, tap or hold an object, blank placeholder art). Not Unity API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;

namespace UnityEngine
{
    public static class Host
    {
        public const float FrameTime = 0.02f;

        // Ends every object, tween, coroutine and listener: a new scene for the next test.
        public static void Reset()
        {
            foreach (GameObject go in Scene.objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            Scene.objects.Clear();
            Scene.coroutines.Clear();
            Scene.invokes.Clear();
            Scene.doomed.Clear();
            Scene.contacts.Clear();
            TweenEngine.Clear();
            Application.ClearListeners();
            Input.pressedThisFrame = Input.releasedThisFrame = false;
            Time.time = 0f;
        }

        // One frame: Start, FixedUpdate and contacts, Update, tweens, coroutines and Invoke, Destroy.
        public static void Frame()
        {
            Time.deltaTime = FrameTime;
            Time.fixedDeltaTime = FrameTime;
            Time.time += FrameTime;
            foreach (MonoBehaviour mb in Scene.Behaviours())
            {
                if (Scene.Ready(mb) && !mb.started)
                {
                    mb.started = true;
                    Scene.Send(mb, "Start");
                }
            }
            Scene.Each("FixedUpdate");
            Scene.Physics();
            Scene.Each("Update");
            TweenEngine.Update(FrameTime);
            Scene.RunCoroutines();
            Scene.RunInvokes();
            Scene.RunDestroys();
            Input.pressedThisFrame = false;
            Input.releasedThisFrame = false;
        }

        public static void Run(float seconds)
        {
            for (float t = 0f; t < seconds - FrameTime / 2f; t += FrameTime)
            {
                Frame();
            }
        }

        // Runs frames until the condition holds; false if it did not within maxSeconds.
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (float t = 0f; !condition(); t += FrameTime)
            {
                if (t > maxSeconds)
                {
                    return false;
                }
                Frame();
            }
            return true;
        }

        // A finger on the object and off again, as Unity delivers a touch.
        public static void Tap(GameObject target)
        {
            Hold(target, 0f);
        }

        // Pressed on the object (or anywhere, for null), held for a time, then released.
        public static void Hold(GameObject target, float seconds)
        {
            if (!ReferenceEquals(target, null) && (target == null || !target.activeInHierarchy))
            {
                throw new InvalidOperationException("Not on screen: " + target?.name);
            }
            Input.pressedThisFrame = true;
            Scene.Mouse(target, "OnMouseEnter");
            Scene.Mouse(target, "OnMouseDown");
            Frame();
            Run(seconds);
            Input.releasedThisFrame = true;
            Scene.Mouse(target, "OnMouseUp");
            Scene.Mouse(target, "OnMouseUpAsButton");
            Scene.Mouse(target, "OnMouseExit");
            Frame();
        }

        public static Sprite MakeSprite(string name) => new Sprite(name);

        public static AudioClip MakeClip(string name, float length) => new AudioClip(name, length);
    }

    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour target, string method, float at)> invokes =
            new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(Object target, float at)> doomed = new List<(Object, float)>();
        internal static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static List<MonoBehaviour> Behaviours() => objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();

        internal static bool Ready(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        internal static void Each(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (Ready(mb) && mb.started)
                {
                    Send(mb, message);
                }
            }
        }

        // Finds a message method as Unity does: on the type or a base class, private or not.
        private static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            }
            methods[(type, name)] = found;
            return found;
        }

        // Calls the message if the behaviour has it; an exception is logged and the frame goes on, as in Unity.
        internal static void Send(MonoBehaviour mb, string message, object argument = null)
        {
            MethodInfo method = Find(mb.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(mb, method.GetParameters().Length == 1 ? new[] { argument } : null);
                if (result is IEnumerator routine)
                {
                    StartCoroutine(mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Application.Raise(e.InnerException.ToString(), LogType.Exception);
            }
        }

        internal static void Mouse(GameObject target, string message)
        {
            // Mouse messages reach the object's enabled behaviours whether or not the object has a
            // collider, and nothing in front of it can block them. Unity instead raycasts from the
            // pointer and sends OnMouse messages only to the collider it hits.
            if (!ReferenceEquals(target, null) && target != null && target.activeInHierarchy)
            {
                foreach (MonoBehaviour mb in target.components.OfType<MonoBehaviour>().ToList())
                {
                    if (Ready(mb))
                    {
                        Send(mb, message);
                    }
                }
            }
        }

        private static void SendAll(GameObject target, string message, object argument)
        {
            foreach (MonoBehaviour mb in target.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.awoken && !mb.destroyed)
                {
                    Send(mb, message, argument);
                }
            }
        }

        // Awake and OnEnable for a component of an object that is active in the scene.
        internal static void Wake(Component c)
        {
            if (c is ParticleSystem ps && ps.playOnAwake)
            {
                ps.Play();
            }
            if (c is MonoBehaviour mb)
            {
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                if (mb.enabled && !mb.enabledSent && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.enabledSent = true;
                    Send(mb, "OnEnable");
                }
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                Wake(c);
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                coroutines.RemoveAll(c => c.owner == mb);
                if (mb.enabledSent)
                {
                    mb.enabledSent = false;
                    Send(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        // Runs a coroutine to its next yield and notes when it resumes.
        private static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Application.Raise(e.ToString(), LogType.Exception);
                    more = false;
                    c.stack.Clear();
                    c.stack.Push(top);
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        coroutines.Remove(c);
                    }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        c.resumeAt = Time.time + wait.seconds;
                        break;
                    case Coroutine other:
                        c.waitingFor = other;
                        break;
                    default:
                        // Any other yielded value, null included, resumes at the next frame's
                        // coroutine step. Unity resumes WaitForEndOfFrame at the end of the same
                        // frame and WaitForFixedUpdate after the physics step, so neither gets its
                        // own timing here.
                        c.resumeAt = Time.time + Host.FrameTime / 2f;
                        break;
                }
                return;
            }
        }

        private const float FrameEpsilon = 1e-5f;

        internal static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done || !coroutines.Contains(c))
                {
                    continue;
                }
                if (c.waitingFor != null)
                {
                    if (!c.waitingFor.done)
                    {
                        continue;
                    }
                    c.waitingFor = null;
                }
                else if (Time.time + FrameEpsilon / 2f < c.resumeAt)
                {
                    continue;
                }
                Advance(c);
            }
        }

        internal static void RunInvokes()
        {
            foreach (var call in invokes.Where(i => i.at <= Time.time + FrameEpsilon).ToList())
            {
                invokes.Remove(call);
                if (call.target != null)
                {
                    Send(call.target, call.method);
                }
            }
        }

        internal static void DestroyLater(Object obj, float delay)
        {
            doomed.Add((obj, Time.time + delay));
        }

        internal static void RunDestroys()
        {
            foreach (var entry in doomed.Where(d => d.at <= Time.time + FrameEpsilon).ToList())
            {
                doomed.Remove(entry);
                DestroyNow(entry.target);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                go.transform.parent?.children.Remove(go.transform);
                go.transform.parentTransform = null;
                Forget(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb && mb.enabledSent)
                {
                    Deactivate(mb);
                }
                Forget(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                // A Transform passed to Destroy lands here and is only marked destroyed. Unity
                // refuses to destroy a Transform and logs an error.
                obj.destroyed = true;
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            coroutines.RemoveAll(co => co.owner == mb);
            mb.enabledSent = false;
            Send(mb, "OnDisable");
        }

        private static void Forget(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                {
                    Forget(child.gameObject);
                }
                go.components.ToList().ForEach(Forget);
                objects.Remove(go);
            }
            else if (obj is MonoBehaviour mb)
            {
                coroutines.RemoveAll(co => co.owner == mb);
                invokes.RemoveAll(i => i.target == mb);
                if (mb.awoken)
                {
                    Send(mb, "OnDestroy");
                }
            }
            obj.destroyed = true;
        }

        // Each fixed step: bodies move by their velocity, then overlapping colliders get
        // OnTriggerEnter2D (if either is a trigger) or OnCollisionEnter2D, and OnCollisionExit2D when they part.
        internal static void Physics()
        {
            List<Component> all = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).ToList();
            foreach (Rigidbody2D body in all.OfType<Rigidbody2D>())
            {
                // Only velocity moves a body here: there is no gravity, drag or collision
                // response. In Unity, a dynamic Rigidbody2D falls under gravity and is pushed
                // apart from the colliders it hits.
                body.transform.position += (Vector3)(body.velocity * Time.fixedDeltaTime);
            }
            List<Collider2D> colliders = all.OfType<Collider2D>().Where(c => c.enabled).ToList();
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i];
                    Collider2D b = colliders[j];
                    Rigidbody2D bodyA = a.attachedRigidbody;
                    Rigidbody2D bodyB = b.attachedRigidbody;
                    if ((bodyA != null || bodyB != null) && bodyA != bodyB && a.Overlaps(b))
                    {
                        now.Add((a, b));
                    }
                }
            }
            foreach ((Collider2D a, Collider2D b) in now.Where(p => !contacts.Contains(p)).ToList())
            {
                bool trigger = a.isTrigger || b.isTrigger;
                Contact(a, b, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trigger);
                Contact(b, a, trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D", trigger);
            }
            foreach ((Collider2D a, Collider2D b) in contacts.Where(p => !now.Contains(p)).ToList())
            {
                // Trigger pairs that part get no OnTriggerExit2D, and no Stay message is sent for
                // pairs that stay together. Unity sends OnTriggerExit2D, OnTriggerStay2D and
                // OnCollisionStay2D for these cases.
                if (a != null && b != null && !a.isTrigger && !b.isTrigger)
                {
                    Contact(a, b, "OnCollisionExit2D", false);
                    Contact(b, a, "OnCollisionExit2D", false);
                }
            }
            contacts.Clear();
            contacts.UnionWith(now);
        }

        private static void Contact(Collider2D self, Collider2D other, string message, bool trigger)
        {
            object argument = trigger ? other : new Collision2D(other);
            if (self == null || other == null)
            {
                return;
            }
            SendAll(self.gameObject, message, argument);
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
            {
                SendAll(body.gameObject, message, argument);
            }
        }

        internal static T[] FindAll<T>() where T : Object =>
            objects.ToList().SelectMany(o => o.components.Cast<Object>().Prepend(o)).OfType<T>().Where(o => o != null).ToArray();

        // Instantiate: copies the hierarchy and each component's serialized fields, points
        // references inside the copied hierarchy at their copies, then wakes the copy.
        internal static T Copy<T>(T original, Transform parent, (Vector3 position, Quaternion rotation)? place) where T : Object
        {
            GameObject source = original is GameObject g ? g : ((Component)(Object)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map.ToList())
            {
                if (pair.Key is Component c)
                {
                    CopyFields(c, pair.Value, c.GetType(), map);
                }
            }
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            if (place.HasValue)
            {
                copy.transform.position = place.Value.position;
                copy.transform.rotation = place.Value.rotation;
            }
            if (copy.activeInHierarchy)
            {
                Activate(copy);
            }
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name) { tag = source.tag };
            go.SetActiveSilently(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized;
                    if (serialized && TryClone(f.GetValue(source), f.FieldType, map, out object value))
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        private static bool TryClone(object value, Type type, Dictionary<object, object> map, out object result)
        {
            result = value;
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            // A field of any value type is copied as it stands. That includes a custom struct
            // without [Serializable], which Unity would leave at its default in the copy. Object
            // references held inside a struct also keep pointing at the originals, where Unity's
            // copy would point them at their copies within the cloned hierarchy.
            if (value == null || value is string || type.IsValueType)
            {
                return true;
            }
            if (value is Object o)
            {
                result = map.TryGetValue(o, out object mapped) ? mapped : o;
                return true;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    TryClone(array.GetValue(i), copy.GetType().GetElementType(), map, out object element);
                    copy.SetValue(element, i);
                }
                result = copy;
                return true;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    TryClone(item, type.GetGenericArguments()[0], map, out object element);
                    copy.Add(element);
                }
                result = copy;
                return true;
            }
            if (value.GetType().IsSerializable)
            {
                result = value.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(value.GetType(), true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
                CopyFields(value, result, value.GetType(), map);
                return true;
            }
            return false;
        }
    }
}

using EduUtils.Visual;
using UnityEngine;

namespace EduUtils.Events
{
    /// <summary>The mouse events a GenericMouseEvent reports; names that mean the same event share its value.</summary>
    public enum MouseEventType
    {
        CLICK = 0,
        Click = CLICK,
        CLICKED = CLICK,
        OnClick = CLICK,
        MouseClick = CLICK,
        UP_INSIDE = CLICK,

        DOWN = 1,
        ClickDown = DOWN,
        MouseDown = DOWN,
        MOUSE_IN = DOWN,

        UP = 2,
        ENTER = 3,
        EXIT = 4
    }

    /// <summary>Turns Unity's mouse messages on its object into MouseEvent calls with the object's T as target.</summary>
    public class GenericMouseEvent<T> : MonoBehaviour
    {
        public delegate void MouseDelegate(T target, MouseEventType type);

        public event MouseDelegate MouseEvent;

        private T Target
        {
            get
            {
                if (gameObject is T self)
                {
                    return self;
                }
                return GetComponent<T>();
            }
        }

        private void Raise(MouseEventType type)
        {
            MouseEvent?.Invoke(Target, type);
        }

        private void OnMouseDown()
        {
            Raise(MouseEventType.DOWN);
        }

        private void OnMouseUp()
        {
            Raise(MouseEventType.UP);
        }

        private void OnMouseUpAsButton()
        {
            Raise(MouseEventType.CLICK);
        }

        private void OnMouseEnter()
        {
            if (MouseEventProccessor.Instance.captureMouseMouveEvents)
            {
                Raise(MouseEventType.ENTER);
            }
        }

        private void OnMouseExit()
        {
            if (MouseEventProccessor.Instance.captureMouseMouveEvents)
            {
                Raise(MouseEventType.EXIT);
            }
        }
    }

    /// <summary>Mouse events with the GameObject itself as target.</summary>
    public class MouseEventSystem : GenericMouseEvent<GameObject>
    {
    }

    /// <summary>Mouse events with the object's ObjectSequence as target.</summary>
    public class SequenceMouseEvent : GenericMouseEvent<ObjectSequence>
    {
    }

    /// <summary>Holds the mouse settings shared by every GenericMouseEvent; made on its own object when first needed.</summary>
    public class MouseEventProccessor : MonoBehaviour
    {
        private static MouseEventProccessor instance;

        public bool captureMouseMouveEvents;

        public static MouseEventProccessor Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("MouseEventProccessor").AddComponent<MouseEventProccessor>();
                }
                return instance;
            }
        }
    }

    /// <summary>Reports the triggers and collisions its object's collider enters.</summary>
    public class ColliderEventSystem : MonoBehaviour
    {
        public delegate void ColliderDelegate(ColliderEventSystem target, Collider2D other);

        public event ColliderDelegate TriggerEntered;
        public event ColliderDelegate ColliderEntered;

        private void OnTriggerEnter2D(Collider2D other)
        {
            TriggerEntered?.Invoke(this, other);
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            ColliderEntered?.Invoke(this, collision.collider);
        }
    }

    /// <summary>Reports once that the ParticleSystem on its object has finished.</summary>
    public class ParticleSystemEvent : MonoBehaviour
    {
        public delegate void ParticlySystemDoneDelegate(ParticleSystemEvent target);

        public event ParticlySystemDoneDelegate ParticleSystemDone;

        private ParticleSystem particles;
        private bool done;

        private void Update()
        {
            if (done)
            {
                return;
            }
            if (particles == null)
            {
                particles = GetComponent<ParticleSystem>();
            }
            if (particles != null && particles.IsAlive())
            {
                return;
            }
            done = true;
            ParticleSystemDone?.Invoke(this);
            OnDone();
        }

        protected virtual void OnDone()
        {
        }
    }
}

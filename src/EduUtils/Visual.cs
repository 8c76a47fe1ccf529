/*
 * Small scene helpers. ObjectSequence keeps one of its children active: setCurrentChildIndex
 * switches the chosen child on and the rest off, and Awake applies the stored index when children
 * are already set. ParticleSystemCleaner removes an effect's object after its particles finish.
 * The remaining types wrap arrays for serialization, address grid cells by row and column, fetch
 * or add a component and list a transform's children.
 */
using EduUtils.Events;
using UnityEngine;

namespace EduUtils.Visual
{
    /// <summary>Shows one of its children at a time.</summary>
    public class ObjectSequence : MonoBehaviour
    {
        public GameObject[] children;

        private uint currentChildIndex;
        private Component[] savedComponents;

        public GameObject CurrentChild
        {
            // The index is 0 until setCurrentChildIndex is called. The getter throws while
            // children is null or empty.
            get { return children[currentChildIndex]; }
        }

        public uint CurrentChildIndex
        {
            get { return currentChildIndex; }
        }

        public Component[] SavedComponents
        {
            get
            {
                if (savedComponents == null)
                {
                    savedComponents = new Component[children.Length];
                    for (int i = 0; i < children.Length; i++)
                    {
                        // Built once, on first read, from the first MonoBehaviour on each child,
                        // or null where there is none. Later changes to children are not
                        // reflected.
                        savedComponents[i] = children[i].GetComponent<MonoBehaviour>();
                    }
                }
                return savedComponents;
            }
        }

        private void Awake()
        {
            // Skipped while children is unset, so the children keep their own active states until
            // setCurrentChildIndex is first called.
            if (children != null && children.Length > 0)
            {
                setCurrentChildIndex(currentChildIndex);
            }
        }

        public void setCurrentChildIndex(int index)
        {
            // A negative index casts to a very large uint, and the lookup below throws.
            setCurrentChildIndex((uint)index);
        }

        public void setCurrentChildIndex(uint index)
        {
            // The chosen child is switched on first, so an out-of-range index throws before
            // anything changes and currentChildIndex keeps its old value.
            children[index].SetActive(true);
            for (int i = 0; i < children.Length; i++)
            {
                if (i != index)
                {
                    children[i].SetActive(false);
                }
            }
            currentChildIndex = index;
        }
    }

    /// <summary>A ParticleSystemEvent that destroys its object once the particles are done.</summary>
    public class ParticleSystemCleaner : ParticleSystemEvent
    {
        protected override void OnDone()
        {
            // Runs after the base class has raised ParticleSystemDone, so listeners still see the
            // object before it goes.
            Destroy(gameObject);
        }
    }

    /// <summary>An array that Unity can show as one row of a jagged array.</summary>
    [System.Serializable]
    public class MultiDimensionalArray<T>
    {
        public T[] elements;

        public MultiDimensionalArray(int size)
        {
            elements = new T[size];
        }

        public int Length
        {
            get { return elements.Length; }
        }

        public T this[int index]
        {
            get { return elements[index]; }
        }

        public T this[uint index]
        {
            get { return elements[index]; }
        }
    }

    /// <summary>
    /// These concrete, non-generic subclasses give Unity's serializer a field type it can store.
    /// Their parameterless constructors make an empty row.
    /// </summary>
    [System.Serializable]
    public class MultiDimensionalGameObjectArray : MultiDimensionalArray<GameObject>
    {
        public MultiDimensionalGameObjectArray() : base(0) { }

        public MultiDimensionalGameObjectArray(int size) : base(size) { }
    }

    [System.Serializable]
    public class MultiDimensionalSpriteArray : MultiDimensionalArray<ObjectSequence>
    {
        public MultiDimensionalSpriteArray() : base(0) { }

        public MultiDimensionalSpriteArray(int size) : base(size) { }
    }

    [System.Serializable]
    public class MultiDimensionalAudioClipArray : MultiDimensionalArray<AudioClip>
    {
        public MultiDimensionalAudioClipArray() : base(0) { }

        public MultiDimensionalAudioClipArray(int size) : base(size) { }
    }

    /// <summary>A cell of a GridRep: row x, column y.</summary>
    public class GridPoint
    {
        public int x;
        public int y;

        public GridPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>A grid whose children are its rows and whose rows' children are its cells.</summary>
    public class GridRep : MonoBehaviour
    {
        public GameObject getChild(GridPoint point)
        {
            // point.x picks the row, which is the transform's child, and point.y picks the cell
            // within it. An index out of range throws from GetChild.
            return transform.GetChild(point.x).GetChild(point.y).gameObject;
        }
    }

    public static class GameObjectExtension
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            // Unity's == treats a missing component as null, so the component is added only when
            // absent.
            T component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }
    }

    public static class TransformExtension
    {
        public static GameObject[] GetChildrenAsGameObjects(this Transform transform)
        {
            // Direct children only, in sibling order; grandchildren are not included.
            GameObject[] result = new GameObject[transform.childCount];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = transform.GetChild(i).gameObject;
            }
            return result;
        }
    }
}

/*
 * Draws random whole numbers without repeats, and shuffles arrays in place. Randomizer holds a
 * RandomRule and chooses between a plain draw and a repeating draw. With autoReset, it also clears
 * the drawn list once every allowed number has come out. RandomRule rebuilds its pool from
 * min..max on each call, leaving out blocked numbers and, for plain draws, drawn ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EduUtils.GameUtil
{
    /// <summary>Draws whole numbers from a range, each once until the rule is reset.</summary>
    public class Randomizer
    {
        public RandomRule randomRule;

        private readonly bool autoReset;

        public Randomizer(int min, int max, bool autoReset = false)
        {
            randomRule = new RandomRule(min, max);
            this.autoReset = autoReset;
        }

        /// <summary>
        /// Covers the indices 0..Count-1. An empty collection gives max -1, so the pool is empty
        /// and every draw returns 0.
        /// </summary>
        public Randomizer(ICollection collection, bool autoReset = false) : this(0, collection.Count - 1, autoReset)
        {
        }

        public int getRandom(bool canRepeat = false)
        {
            if (canRepeat)
            {
                return randomRule.DrawAny();
            }
            // Without autoReset, an exhausted rule keeps drawing from every unblocked number:
            // range 1..3 gives, say, 2, 3, 1 and then any of the three.
            if (autoReset && !randomRule.hasNumbersLeft())
            {
                randomRule.Reset();
            }
            return randomRule.Draw();
        }
    }

    /// <summary>The range of a Randomizer, the numbers it may never draw and the ones drawn since the last reset.</summary>
    public class RandomRule
    {
        private readonly int min;
        private readonly int max;
        /// <summary>
        /// Reset clears drawn only; blocked numbers stay out for the rule's whole life.
        /// </summary>
        private readonly List<int> blocked = new List<int>();
        private readonly List<int> drawn = new List<int>();
        /// <summary>
        /// Holds the last number Pick returned, from whichever pool it came; -1 until the first
        /// draw.
        /// </summary>
        private int lastBlock = -1;

        public RandomRule(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        public void Reset()
        {
            drawn.Clear();
        }

        public bool hasNumbersLeft()
        {
            return Numbers(true).Count > 0;
        }

        public void addBlock(int number)
        {
            if (!blocked.Contains(number))
            {
                blocked.Add(number);
            }
        }

        public int getLastBlock()
        {
            return lastBlock;
        }

        internal int Draw()
        {
            List<int> pool = Numbers(true);
            if (pool.Count == 0)
            {
                pool = Numbers(false);
            }
            int number = Pick(pool);
            if (!drawn.Contains(number))
            {
                drawn.Add(number);
            }
            return number;
        }

        internal int DrawAny()
        {
            return Pick(Numbers(false));
        }

        private int Pick(List<int> pool)
        {
            // Random.Range with ints excludes its upper bound, so the index runs 0..Count-1. An
            // empty pool, where every number is blocked, yields min.
            lastBlock = pool.Count > 0 ? pool[Random.Range(0, pool.Count)] : min;
            return lastBlock;
        }

        private List<int> Numbers(bool withoutDrawn)
        {
            List<int> numbers = new List<int>();
            for (int n = min; n <= max; n++)
            {
                if (!blocked.Contains(n) && !(withoutDrawn && drawn.Contains(n)))
                {
                    numbers.Add(n);
                }
            }
            return numbers;
        }
    }

    public static class ArrayUtils
    {
        public static void randomize<T>(ref T[] array)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                // j runs 0..i inclusive, so an element may stay in place, as a Fisher-Yates
                // shuffle needs.
                int j = Random.Range(0, i + 1);
                T temp = array[i];
                array[i] = array[j];
                array[j] = temp;
            }
        }
    }

    /// <summary>Marks a serialized field the inspector shows but does not let anyone edit.</summary>
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}

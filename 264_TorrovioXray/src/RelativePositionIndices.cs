/*
 * Sorted map from a relative position to the objects found at that position, kept in ascending key
 * order by SortedList. AddInstance and RemoveInstance keep each key's list non-empty.
 * IndexOfInstance reports where an object sits only when it is alone at its position. Equals
 * compares positions and their object sets without regard to order inside a list.
 */
using System.Collections.Generic;

namespace Torrovio.Xray
{
    public class RelativePositionIndices : SortedList<int, List<object>>
    {
        public RelativePositionIndices()
        {
        }

        /// <summary>
        /// Copies every list into a new one, so changing a list in the copy leaves the source's
        /// list alone; the objects themselves are shared.
        /// </summary>
        public RelativePositionIndices(SortedList<int, List<object>> other)
        {
            for (int i = 0; i < other.Count; i++)
            {
                int relativePosition = other.Keys[i];
                List<object> instances = new List<object>(other[relativePosition]);
                Add(relativePosition, instances);
            }
        }

        public int IndexOfInstance(object instance)
        {
            // The result is the index in key order, not the key. Example: {2:[a], 5:[b, c]} gives
            // 0 for a, and -1 for b since its position is shared.
            for (int i = 0; i < Count; i++)
            {
                List<object> list = Values[i];

                if (list != null && list.Contains(instance))
                {
                    if (list.Count > 1)
                    {
                        return -1;
                    }
                    return i;
                }
            }

            return -1;
        }

        public void AddInstance(int relativePosition, object instance)
        {
            List<object> instanceList = null;

            if (!ContainsKey(relativePosition))
            {
                instanceList = new List<object>();
                Add(relativePosition, instanceList);
            }
            else
            {
                instanceList = this[relativePosition];
            }

            // An object already in the list is added again; duplicates are not checked.
            instanceList.Add(instance);
        }

        public void RemoveInstance(object instance)
        {
            // Only the first occurrence is removed, and a key whose list becomes empty is dropped.
            for (int i = 0; i < Count; i++)
            {
                List<object> list = this.Values[i];

                if (list != null && list.Contains(instance))
                {
                    list.Remove(instance);

                    if (list.Count == 0)
                    {
                        list = null;
                        this.RemoveAt(i);
                    }

                    return;
                }
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is RelativePositionIndices))
            {
                return false;
            }

            RelativePositionIndices other = obj as RelativePositionIndices;

            if (Count != other.Count)
            {
                return false;
            }

            int minCount = System.Math.Min(Count, other.Count);
            for (int i = 0; i < minCount; i++)
            {
                // We compare the keys first because if we are missing or 
                // shifted, this is what we want to compare
                if (Keys[i] != other.Keys[i])
                {
                    return false;
                }

                // if the keys match, we can compare the value lists to
                // see if we have the exact same set

                bool foundInstance = Values[i].Count == other.Values[i].Count;
                foreach (var instance in Values[i])
                {
                    if (!other.Values[i].Contains(instance))
                    {
                        foundInstance = false;
                        break;
                    }
                }
                // Checking both directions with equal counts makes [a, b] equal [b, a] but not [a,
                // a] and [a, b].
                foundInstance = foundInstance && other.Values[i].TrueForAll(Values[i].Contains);

                if (!foundInstance)
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

/*
 * Keeps items in a binary heap stored in a list, so Peek and Dequeue give the smallest item first.
 * When IsDescending is set they give the largest first, because every CompareTo result has its
 * sign flipped. Enqueue sifts a new item up from the end. Dequeue moves the last item into the
 * vacated root and sifts it down, and Remove rebuilds the heap through Enqueue. Count and
 * enumeration read the list directly, so enumeration yields heap order, not sorted order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.Scripts.Maps
{
    public class PriorityQueue<T> : IEnumerable<T> where T:IComparable<T> {
        List<T> list;
        /// <summary>
        /// Set only by constructors, so the ordering direction is fixed for the queue's lifetime.
        /// </summary>
        public readonly bool IsDescending;

        public PriorityQueue() {
            list = new List<T>();
        }

        public PriorityQueue(bool isdesc) : this()
        {
            IsDescending = isdesc;
        }

        public PriorityQueue(int capacity) : this(capacity, false) {
        }

        public PriorityQueue(IEnumerable<T> collection) : this(collection, false){
        }

        public PriorityQueue(int capacity, bool isdesc) {
            list = new List<T>(capacity);
            IsDescending = isdesc;
        }

        /// <summary>
        /// Inserts items one by one, so building from n items costs n sift-ups.
        /// </summary>
        public PriorityQueue(IEnumerable<T> collection, bool isdesc) : this() {
            this.IsDescending = isdesc;

            foreach (T item in collection) {
                Enqueue(item);
            }
        }

        #region IEnumerable<T> Members
        public int Count {
            get { return list.Count; }
        }

        public IEnumerator<T> GetEnumerator() {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        #endregion

        /// <summary>
        /// This removes the item and rebuilds the heap, so later Dequeue results stay in order.
        /// </summary>
        public void Remove(T x) {
            // List.Remove drops only the first item equal to x. When nothing matches, the heap is
            // left as it is.
            if (list.Remove(x)) {
                T[] items = list.ToArray();
                list.Clear();
                foreach (T item in items) {
                    Enqueue(item);
                }
            }
        }

        public void Enqueue(T x) {
            list.Add(x);

            // existing index
            int i = Count - 1;

            // Sift-up by moving a hole: parents that would come after x slide down into the hole
            // until x's slot is found. Example with [1,3,5] and x=2: the hole starts at index 3,
            // parent 3 slides down, parent 1 stops the climb, giving [1,2,5,3].
            while (i > 0) {
                // parent index
                int pi = (i - 1) / 2;
                if ((IsDescending ? -1 : 1) * list[pi].CompareTo(x) <= 0)
                    break;

                list[i] = list[pi];

                i = pi;
            }

            if (Count > 0) {
                list[i] = x;
            }
        }

        public T Dequeue() {
            // assumes pq is not empty; up to calling code
            var front = Peek();

            // last element
            var last = list[Count - 1];
            list.RemoveAt(Count - 1);

            // existing index
            int i = 0;

            int lci, rci;
            // Sift-down: the hole left at the root moves toward the leaves while a child comes
            // before last. Example from [1,2,5,3]: front is 1 and last 3 is removed, leaving
            // [1,2,5]. Child 2 beats 5 and beats 3, so it moves up, and 3 fills index 1, giving
            // [2,3,5].
            while (i * 2 + 1 < Count) {
                // left child index
                lci = i * 2 + 1;

                // right child index
                rci = i * 2 + 2;

                // pick the child that comes first in order
                int ci = rci < Count && (IsDescending ? -1 : 1) * list[rci].CompareTo(list[lci]) < 0 ? rci : lci;

                // On a tie the hole stops here, so last takes the slot rather than the equal
                // child.
                if ((IsDescending ? -1 : 1) * list[ci].CompareTo(last) >= 0) {
                    break;
                }

                // shift child up
                list[i] = list[ci];

                i = ci;
            }

            // When the queue held one item, removing last empties it, and nothing may be written
            // back to index 0.
            if (Count > 0) {
                list[i] = last;
            }

            return front;
        }

        public T Peek() {
            if (Count == 0) {
                // Dequeue relies on this throw for the empty case, before any list access.
                throw new InvalidOperationException("Queue is empty.");
            }

            return list[0];
        }

        public void Clear() {
            list.Clear();
        }
    }
}

/*
 * Holds the bindings of type T that wrap values of type A, looked up by value equality. Removal
 * calls Destroyed first so that a binding can release its links before it leaves the list.
 * ToRemove lets callers mark bindings during iteration; Cleanup then removes them all and empties
 * the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities;
using Maps;
using Supplies;

namespace AI.Bot.Packets.Bindings {
    public class ResourceCollection<A, T> : IEnumerable<T> where T : Resource<A> {
        protected readonly List<T> Resources = new List<T>();
        public readonly List<T> ToRemove = new List<T>();

        public T AddResource(A value) {
            // Uses reflection, so T needs a public constructor that takes one A, as each binding
            // here has; without one, CreateInstance throws at runtime.
            var resource = Activator.CreateInstance(typeof(T), value) as T;
            Resources.Add(resource);
            return resource;
        }

        public void AddResource(T resource) {
            Resources.Add(resource);
        }

        /// <summary>
        /// When no binding wraps the value, GetResource returns null and the overload below returns
        /// without doing anything.
        /// </summary>
        public void RemoveResource(A value) {
            var resource = GetResource(value);

            RemoveResource(resource);
        }

        public void RemoveResource(T resource) {
            if (resource == null) return;
            resource.Destroyed();
            Resources.Remove(resource);
        }

        /// <summary>
        /// Linear search that returns the first binding whose value Equals the argument, or null.
        /// </summary>
        public T GetResource(A value) {
            foreach (var resource in Resources) {
                if (resource.GetValue().Equals(value)) {
                    return resource;
                }
            }

            return null;
        }

        /// <summary>
        /// Both lists are snapshots, so callers may add or remove resources while iterating them.
        /// </summary>
        public List<T> GetOpenResources() {
            return Resources.Where(resource => resource.IsFree()).ToList();
        }

        public List<T> GetTiedResources() {
            return Resources.Where(resource => !resource.IsFree()).ToList();
        }

        public IEnumerator<T> GetEnumerator() {
            return Resources.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public void Cleanup() {
            foreach (var item in ToRemove) {
                RemoveResource(item);
            }

            ToRemove.Clear();
        }
    }
}

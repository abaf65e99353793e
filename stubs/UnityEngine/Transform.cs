// Stand-in for the Unity engine: UnityEngine.Transform, a real hierarchy whose world values compose the parents'.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> ChildList = new List<Transform>();
        private Transform _parent;
        internal Vector3 LocalPositionValue;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public bool hasChanged { get; set; } = true;

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                var current = this;
                while ((object)current._parent != null) current = current._parent;
                return current;
            }
        }

        public int childCount => ChildList.Count;

        public Vector3 localPosition
        {
            get { return LocalPositionValue; }
            set
            {
                LocalPositionValue = value;
                hasChanged = true;
            }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set
            {
                _localRotation = value;
                hasChanged = true;
            }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set
            {
                _localScale = value;
                hasChanged = true;
            }
        }

        public Vector3 position
        {
            get { return (object)_parent == null ? LocalPositionValue : _parent.TransformPoint(LocalPositionValue); }
            set { localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)_parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Multiplies the scales axis by axis and ignores the parents' rotations, unlike Unity,
        /// which takes lossyScale from the full world matrix, so the two differ when a rotated
        /// parent is scaled unevenly.
        /// </summary>
        public Vector3 lossyScale => (object)_parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == _parent) return;
            if ((object)p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot make a transform a child of itself or of its own children.");
                return;
            }

            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            var owner = gameObject;
            var wasActive = owner.activeInHierarchy;

            if ((object)_parent != null) _parent.ChildList.Remove(this);
            else owner.SceneData.Roots.Remove(owner);
            _parent = p;
            if ((object)p != null)
            {
                p.ChildList.Add(this);
                owner.MoveToScene(p.gameObject.SceneData);
            }
            else
            {
                owner.SceneData.Roots.Add(owner);
            }

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                var parentScale = (object)p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }

            hasChanged = true;
            var isActive = owner.activeInHierarchy;
            if (wasActive != isActive) PlayerLoop.OnHierarchyActiveChanged(owner, isActive);
        }

        private static float Divide(float value, float by) => by == 0f ? 0f : value / by;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= ChildList.Count) throw new UnityException("Transform child out of bounds");
            return ChildList[index];
        }

        /// <summary>The child with this name, or the descendant at this path of names separated by '/'; inactive ones too.</summary>
        public Transform Find(string n)
        {
            if (n == null) return null;
            var current = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var child in current.ChildList)
                {
                    if (!child.IsDestroyed && child.name == part)
                    {
                        next = child;
                        break;
                    }
                }

                if ((object)next == null) return null;
                current = next;
            }

            return current;
        }

        public Transform FindChild(string n) => Find(n);

        public bool IsChildOf(Transform parent)
        {
            for (var current = this; (object)current != null; current = current._parent)
            {
                if ((object)current == parent) return true;
            }

            return false;
        }

        public void DetachChildren()
        {
            foreach (var child in ChildList.ToArray()) child.SetParent(null, true);
        }

        public int GetSiblingIndex() =>
            (object)_parent != null ? _parent.ChildList.IndexOf(this) : gameObject.SceneData.Roots.IndexOf(gameObject);

        public void SetSiblingIndex(int index)
        {
            if ((object)_parent != null)
            {
                var list = _parent.ChildList;
                list.Remove(this);
                list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
            }
            else
            {
                var list = gameObject.SceneData.Roots;
                list.Remove(gameObject);
                list.Insert(Math.Max(0, Math.Min(index, list.Count)), gameObject);
            }
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Vector3 TransformPoint(Vector3 position)
        {
            var local = LocalPositionValue + _localRotation * Vector3.Scale(_localScale, position);
            return (object)_parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var local = (object)_parent == null ? position : _parent.InverseTransformPoint(position);
            var unrotated = Quaternion.Inverse(_localRotation) * (local - LocalPositionValue);
            return new Vector3(Divide(unrotated.x, _localScale.x), Divide(unrotated.y, _localScale.y), Divide(unrotated.z, _localScale.z));
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);
        public Vector3 InverseTransformVector(Vector3 vector) => InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position += translation;
            else position += TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            if ((object)relativeTo != null) position += relativeTo.TransformDirection(translation);
            else position += translation;
        }

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var turn = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = _localRotation * turn;
            else rotation = turn * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(direction, worldUp);
        }

        public IEnumerator GetEnumerator() => ChildList.ToArray().GetEnumerator();

        // Copies the hierarchy place and values of the transform this one replaces on its GameObject.
        internal virtual void TakeOver(Transform old)
        {
            LocalPositionValue = old.LocalPositionValue;
            _localRotation = old._localRotation;
            _localScale = old._localScale;
            _parent = old._parent;
            if ((object)_parent != null) _parent.ChildList[_parent.ChildList.IndexOf(old)] = this;
            foreach (var child in old.ChildList)
            {
                child._parent = this;
                ChildList.Add(child);
            }

            old.ChildList.Clear();
            old._parent = null;
        }

        // Used by Instantiate: copies the local values of another transform.
        internal virtual void CopyLocalValues(Transform source)
        {
            LocalPositionValue = source.LocalPositionValue;
            _localRotation = source._localRotation;
            _localScale = source._localScale;
        }

        // Used by Instantiate: links a fresh clone under a parent without any callbacks.
        internal void AttachUnder(Transform p)
        {
            var owner = gameObject;
            owner.SceneData.Roots.Remove(owner);
            _parent = p;
            p.ChildList.Add(this);
            owner.SceneData = p.gameObject.SceneData;
        }

        // Removes this transform from its parent (or its scene's roots) when its GameObject is destroyed.
        internal void Unlink()
        {
            if ((object)_parent != null) _parent.ChildList.Remove(this);
            else gameObject.SceneData?.Roots.Remove(gameObject);
        }
    }
}

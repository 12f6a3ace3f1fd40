// Stand-in for the Unity engine: Transform, an object's place in the tree and its position
// (world position = parent's world position + localPosition; scale and rotation are stored, never applied).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get { return (object)_parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = (object)_parent == null ? value : value - _parent.position; }
        }

        // Setting it keeps the world position, as in Unity.
        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return (object)_parent == null ? this : _parent.root; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        // Moves the object under parent (last child), or to the scene's roots for null; OnEnable/OnDisable run
        // if that changes whether it is active.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            if ((object)_parent != null)
                _parent.children.Remove(this);
            else
                Engine.roots.Remove(gameObject);
            _parent = parent;
            if ((object)parent != null)
                parent.children.Add(this);
            else if (gameObject.inScene)
                Engine.roots.Add(gameObject);
            if (worldPositionStays)
                position = world;
            if (wasActive != gameObject.activeInHierarchy)
                Engine.Refresh(gameObject);
        }

        // A direct child by name, or a path "a/b" of children; inactive ones too.
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                    return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name) { return Find(name); }

        public void Translate(Vector3 translation) { localPosition += translation; }

        // Over a snapshot of the children, so the loop body may move or destroy them.
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }
}

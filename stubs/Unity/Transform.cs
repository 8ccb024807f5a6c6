// Stand-in for Unity's Transform and RectTransform (not Unity): a parent/child hierarchy with
// position and scale. Rotation is kept as a value but does not turn child positions (2D game).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
        [SerializeField] internal Vector3 m_LocalEuler;

        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentRef != null) t = t.parentRef; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        // As in Unity, by index over the live children: a child removed during the loop moves the
        // rest up, so the next one is skipped.
        public IEnumerator GetEnumerator() { for (int i = 0; i < children.Count; i++) yield return children[i]; }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 lossyScale => parentRef == null ? m_LocalScale : Vector3.Scale(parentRef.lossyScale, m_LocalScale);
        public Vector3 position
        {
            get => parentRef == null ? m_LocalPosition : parentRef.position + Vector3.Scale(parentRef.lossyScale, m_LocalPosition);
            set
            {
                if (parentRef == null) { m_LocalPosition = value; return; }
                Vector3 s = parentRef.lossyScale, d = value - parentRef.position;
                m_LocalPosition = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Vector3 localEulerAngles { get => m_LocalEuler; set => m_LocalEuler = value; }
        public Vector3 eulerAngles
        {
            get => parentRef == null ? m_LocalEuler : parentRef.eulerAngles + m_LocalEuler;
            set => m_LocalEuler = parentRef == null ? value : value - parentRef.eulerAngles;
        }
        public Quaternion rotation { get => Quaternion.Euler(eulerAngles); set => eulerAngles = value.eulerAngles; }

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == this || (newParent != null && newParent.IsChildOf(this))) return;
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            bool wasRoot = parentRef == null;
            parentRef?.children.Remove(this);
            parentRef = newParent;
            newParent?.children.Add(this);
            if (newParent == null && !wasRoot) Engine.RegisterRoot(gameObject);
            if (newParent != null && wasRoot) Engine.UnregisterRoot(gameObject);
            if (newParent == null) gameObject.sceneRef = SceneManagement.SceneManager.GetActiveScene();
            if (worldPositionStays) position = world;
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive) Engine.OnHierarchyActiveChanged(gameObject, nowActive);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parentRef) if (t == parent) return true;
            return false;
        }

        public Transform Find(string n)
        {
            // Find matches only a direct child's name here; Unity's Transform.Find also takes a
            // slash-separated path such as "Arm/Hand" and walks down it.
            foreach (var c in children) if (c.name == n) return c;
            return null;
        }

        internal string GetPath() => parentRef == null ? name : parentRef.GetPath() + "/" + name;
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
        public Vector2 anchoredPosition
        {
            get => new Vector2(m_LocalPosition.x, m_LocalPosition.y);
            set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
        }
    }
}

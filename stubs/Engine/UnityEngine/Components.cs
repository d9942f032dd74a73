// Stand-in for UnityEngine's rendering (data only), camera, resources and plain physics: Rigidbody
// holds values (no simulation), Physics.Raycast tests box colliders, triggers are found in Engine.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; color = source.color; }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        Material[] instances;

        public Material[] sharedMaterials { get => shared; set { shared = value; instances = null; } }

        /// <summary>Per-renderer copies of the shared materials, made on first use.</summary>
        public Material[] materials
        {
            get => (Material[])(instances ??= shared.Select(m => m == null ? null : new Material(m)).ToArray()).Clone();
            set => instances = shared = value;
        }

        public Material material { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public enum MeshTopology { Triangles }

    public class Mesh : Object
    {
        Vector3[] meshVertices = new Vector3[0], meshNormals = new Vector3[0];
        Vector2[] meshUv = new Vector2[0];
        int[] meshTriangles = new int[0];
        public Vector3[] vertices { get => (Vector3[])meshVertices.Clone(); set => meshVertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])meshNormals.Clone(); set => meshNormals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])meshUv.Clone(); set => meshUv = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])meshTriangles.Clone(); set => meshTriangles = (int[])value.Clone(); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => triangles = indices;
    }

    public class Texture2D : Object
    {
        public int width, height;
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite();
    }

    /// <summary>No assets ship: Load finds nothing.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
        public static void UnloadAsset(Object asset) { }
    }

    public class Camera : Behaviour
    {
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();

        /// <summary>A plain projection: 100 pixels a unit around the screen centre.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 d = p - transform.position;
            return new Vector3(Screen.width / 2 + d.x * 100, Screen.height / 2 + d.y * 100, d.z);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
    }

    public class Collider : Behaviour
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        /// <summary>The world box: position plus scaled center, scaled size.</summary>
        internal (Vector3 min, Vector3 max) Bounds()
        {
            Vector3 s = transform.lossyScale, c = transform.position + Vector3.Scale(s, center);
            Vector3 half = Vector3.Scale(s, size) / 2;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            return (c - half, c + half);
        }

        internal bool Overlaps(BoxCollider other)
        {
            var (a0, a1) = Bounds();
            var (b0, b1) = other.Bounds();
            return a0.x < b1.x && b0.x < a1.x && a0.y < b1.y && b0.y < a1.y && a0.z < b1.z && b0.z < a1.z;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        internal bool Overlaps(BoxCollider2D other)
        {
            Vector3 s = transform.lossyScale, so = other.transform.lossyScale;
            Vector3 c = transform.position + Vector3.Scale(s, offset), co = other.transform.position + Vector3.Scale(so, other.offset);
            return Math.Abs(c.x - co.x) * 2 < Math.Abs(size.x * s.x) + Math.Abs(other.size.x * so.x)
                && Math.Abs(c.y - co.y) * 2 < Math.Abs(size.y * s.y) + Math.Abs(other.size.y * so.y);
        }
    }

    public static class Physics
    {
        /// <summary>Tests enabled, non-trigger box colliders of active objects; a box that the ray
        /// starts inside is skipped.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity)
        {
            Vector3 d = direction.normalized;
            foreach (BoxCollider box in Engine.objects.Where(o => o.live).SelectMany(o => o.components.OfType<BoxCollider>()))
            {
                if (!box.enabled || box.isTrigger) continue;
                var (min, max) = box.Bounds();
                float near = 0, far = maxDistance;
                bool inside = true, hit = true;
                float[] os = { origin.x, origin.y, origin.z }, vs = { d.x, d.y, d.z }, los = { min.x, min.y, min.z }, his = { max.x, max.y, max.z };
                for (int axis = 0; axis < 3 && hit; axis++)
                {
                    float o = os[axis], v = vs[axis], lo = los[axis], hi = his[axis];
                    inside &= o >= lo && o <= hi;
                    if (Math.Abs(v) < 1e-9f) { hit = o >= lo && o <= hi; continue; }
                    float t0 = (lo - o) / v, t1 = (hi - o) / v;
                    near = Math.Max(near, Math.Min(t0, t1));
                    far = Math.Min(far, Math.Max(t0, t1));
                    hit = near <= far;
                }
                if (hit && !inside) return true;
            }
            return false;
        }
    }
}

// Stand-in for Unity's rendering pieces: Light (intensity), Mesh (vertices), Material, MeshFilter,
// Renderer / MeshRenderer / SkinnedMeshRenderer (materials, shadow settings; BakeMesh copies the
// skinned mesh's vertices, scaled by the renderer when asked), Vector4, the matrix's column and
// rotation reads, and the UnityEngine.Rendering enums.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
}

namespace UnityEngine
{
    public partial struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
    }

    public partial struct Matrix4x4
    {
        public Vector4 GetColumn(int c) => new Vector4(this[0, c], this[1, c], this[2, c], this[3, c]);

        /// <summary>The rotation of the upper 3x3 part, its scale divided out.</summary>
        public Quaternion rotation
        {
            get
            {
                Vector3 f = GetColumn3(2), u = GetColumn3(1);
                if (f.sqrMagnitude < 1e-12f || u.sqrMagnitude < 1e-12f) return Quaternion.identity;
                return Quaternion.LookRotation(f, u);
            }
        }
    }

    public partial class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int vertexCount => vertices.Length;
    }

    public partial class Material : Object { }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public partial class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>The current pose's vertices in the renderer's space; with useScale its scale is applied.</summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            Vector3[] src = sharedMesh != null ? sharedMesh.vertices : new Vector3[0];
            var v = new Vector3[src.Length];
            Vector3 s = useScale ? transform.lossyScale : Vector3.one;
            for (int i = 0; i < v.Length; i++) v[i] = Vector3.Scale(src[i], s);
            mesh.vertices = v;
        }
    }
}

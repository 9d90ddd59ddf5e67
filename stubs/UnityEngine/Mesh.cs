// Stand-in for UnityEngine.Mesh, MeshFilter and CombineInstance (vertex and triangle lists; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
        public int subMeshIndex;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];

        // Entries without a mesh are skipped (Unity warns about them).
        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            for (int i = 0; i < combine.Length; i++)
            {
                Mesh m = combine[i].mesh;
                if (m == null) { Debug.LogWarning("Combine mesh instance " + i + " is null."); continue; }
                int offset = verts.Count;
                foreach (Vector3 v in m.vertices) verts.Add(useMatrices ? combine[i].transform.MultiplyPoint3x4(v) : v);
                foreach (int t in m.triangles) tris.Add(t + offset);
            }
            vertices = verts.ToArray();
            triangles = tris.ToArray();
        }

        internal Mesh Copy() => new Mesh { name = name + " Instance", vertices = (Vector3[])vertices.Clone(), triangles = (int[])triangles.Clone() };
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        bool instanced;

        public Mesh sharedMesh { get => shared; set { shared = value; instanced = false; } }

        // Reading mesh gives this filter its own copy of the shared mesh (a new empty mesh when there is none).
        public Mesh mesh
        {
            get
            {
                if (!instanced || shared == null)
                {
                    shared = shared == null ? new Mesh() : shared.Copy();
                    instanced = true;
                }
                return shared;
            }
            set => sharedMesh = value;
        }
    }
}

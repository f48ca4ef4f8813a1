// Stand-in for the Unity engine: Mesh, the vertices, colours and triangle lists that it keeps (no drawing).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Color32[] m_Colors = new Color32[0];
        private readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

        public Mesh()
        {
            name = "";
        }

        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get; set; }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Color32[] colors32 { get => (Color32[])m_Colors.Clone(); set => m_Colors = (Color32[])(value ?? new Color32[0]).Clone(); }
        public int[] triangles => m_SubMeshes.SelectMany(t => t).ToArray();

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (triangles == null) throw new ArgumentNullException(nameof(triangles));
            if (triangles.Length % 3 != 0) throw new ArgumentException("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
            if (triangles.Any(i => i < 0 || i >= m_Vertices.Length))
                throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
            while (m_SubMeshes.Count <= submesh) m_SubMeshes.Add(new int[0]);
            // In Unity, setting triangles recalculates bounds by default, and a submesh index at
            // or past subMeshCount is reported as an error. This stub leaves bounds as they were
            // set and adds empty submeshes up to the index.
            m_SubMeshes[submesh] = (int[])triangles.Clone();
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Colors = new Color32[0];
            m_SubMeshes.Clear();
            m_SubMeshes.Add(new int[0]);
            bounds = new Bounds();
        }
    }
}

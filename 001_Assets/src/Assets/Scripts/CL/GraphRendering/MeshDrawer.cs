/*
 * A RawImage subclass that draws a line as a UI mesh of quads, with four vertices per segment.
 * Subclasses decide how many segments a point list makes and where each quad's vertices go. This
 * base builds the triangle list, keeps the vertex and color arrays, and uploads them to its own
 * Mesh. Each change sets a flag and calls SetVerticesDirty, so the canvas later runs
 * UpdateGeometry, which uploads only the flagged parts and hands the finished mesh to the canvas
 * renderer. SetupMesh and then SetupVertsAndColorsArrays must run before any vertex or color call,
 * because both the mesh and the arrays are created there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.GraphRendering
{
    public abstract class MeshDrawer : RawImage
    {
        /// <summary>
        /// Number of vertex slots one point step occupies. It converts point indices into vertex
        /// indices when shifting and coloring.
        /// </summary>
        protected abstract int VertexBetweenPoints { get; }
        
        private Mesh mesh;
        /// <summary>
        /// Static and never assigned in this class. The OnPopulateMesh override ignores its
        /// argument and reads the arrays below instead.
        /// </summary>
        private static VertexHelper vertexHelper;

        protected Vector3[] vertices;
        private List<int> triangles;
        private Color32[] colors;
        
        /// <summary>
        /// All three flags start true, so the first geometry pass uploads vertices, colors and
        /// triangles together.
        /// </summary>
        private bool updateVertices = true;
        private bool updateColors = true;
        private bool updateTriangles = true;

        /// <summary>
        /// While false, UpdateGeometry returns at once and the last uploaded mesh stays on screen.
        /// </summary>
        private bool canUpdate = true;

        
        abstract protected void FillVertices(int start, List<NullableTimedValue> points, float thickness, bool splitPairs);
        abstract protected int GetSegmentNumber(int pointsCount);

        public void SetupMesh(string meshName)
        {
            mesh = new Mesh();
            mesh.name = meshName;
            // HideAndDontSave keeps Unity from showing this runtime mesh in the hierarchy or
            // saving it with the scene.
            mesh.hideFlags = HideFlags.HideAndDontSave;
            SetMeshBounds();
            
            canvasRenderer.materialCount = 1;
            // Material and texture are set directly on the canvas renderer here, because
            // UpdateMaterial is overridden to do nothing.
            canvasRenderer.SetMaterial(materialForRendering, 0);
            canvasRenderer.SetTexture(mainTexture);
        }

        public void SetupVertsAndColorsArrays(int pointsCount)
        {
            // Both arrays are sized from the subclass segment count. For example, a sloped drawer
            // with 10 points has 9 segments, which gives 36 vertices and 36 colors.
            int neededVertCount = GetVertexCount(pointsCount);
            vertices = new Vector3[neededVertCount];
            colors = new Color32[neededVertCount];
        }

        protected override void UpdateGeometry()
        {
            if (!canUpdate)
            {
                return;
            }
            
            //Things have to be done in this order, otherwise there will be about 20 extra updates of geometry
            OnPopulateMesh(vertexHelper);
            
            // The mesh is built directly from the arrays, not through VertexHelper, and is passed
            // whole to the renderer.
            canvasRenderer.SetMesh(mesh);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Each part is uploaded only when its flag is set, and the flag is cleared afterwards.
            // Vertices go first so that the triangle indices set below refer to vertices that
            // already exist.
            if (updateVertices)
            {
                SetNewVertices();
            }
            if (updateColors) {
                mesh.colors32 = colors;
                updateColors = false;
            }
            if (updateTriangles)
            {
                mesh.SetTriangles(triangles, 0);
                updateTriangles = false;
                SetMeshBounds();
            }
        }

        /// <summary>
        /// Left empty so the RawImage base does not replace the material and texture assigned in
        /// SetupMesh.
        /// </summary>
        protected override void UpdateMaterial() { }

        private void UpdateVertices()
        {
            updateVertices = true;
            SetVerticesDirty();
        }
        private void SetNewVertices()
        {
            // A mesh holding more vertices than the new array is cleared first, because its old
            // triangle indices could point past the shorter vertex list.
            if (mesh.vertexCount > vertices.Length)
            {
                mesh.Clear();
            }
            mesh.SetVertices(vertices);
            updateVertices = false;
        }
        private void UpdateTriangles()
        {
            updateTriangles = true;
            SetVerticesDirty();
        }
        private void UpdateColors() {
            updateColors = true;
            SetVerticesDirty();
        }

        //В сравнении с std MeshDrawer нет этого странного простимулированного обновления "if (IsCanvasUpdating())"
        public void CalculateVertices(int start, List<NullableTimedValue> points, float thickness, bool splitPairs)
        {
            // The segment count always comes from the full point list, even when only a tail
            // starting at start is refilled.
            int segmentCount = GetSegmentNumber(points.Count);
            
            // Triangles are checked before the vertices are filled, so the index layout matches
            // the quad count about to be written.
            TrySetTriangles(segmentCount);
            FillVertices(start, points, thickness, splitPairs);
            UpdateVertices();
        }
        public void ShiftAndCalculateNewVertices(int pointsAdded, List<NullableTimedValue> points, float thickness)
        {
            // Drops the vertex slots of the oldest pointsAdded points and moves the rest to the
            // front. For a stepped drawer (8 per point) with 2 points added, everything from index
            // 16 onward is copied to index 0.
            Array.Copy(vertices, pointsAdded * VertexBetweenPoints, vertices, 0, vertices.Length - pointsAdded * VertexBetweenPoints);
            // Assumes evenly spaced times: the gap between the first two points times pointsAdded.
            // For example, a 10 ms gap with 3 points added shifts every kept vertex 30 units left.
            float pointsShift = (points[1].Time - points[0].Time) * pointsAdded; //это нужно для того, чтобы не пересоздавать точки, а просто сдвинуть все на старые, если разница отличная от 0
                
            //вычитаем овзажания, т.к. это координата Х, сами значения добавляются системой таблицей
            for (int i = 0; i < vertices.Length - pointsAdded * VertexBetweenPoints; i++)
            {
                vertices[i].x -= pointsShift;
            }

            // Refilling starts at the last point that was already present, so the segment that
            // joins old and new data is rebuilt along with the new segments.
            CalculateVertices(points.Count - pointsAdded - 1, points, thickness, false);
        }



        private void TrySetTriangles(int segmentCount)
        {
            // The number of triangle-list vertices is four per segment. The list is rebuilt only
            // when this differs from the mesh's current vertex count.
            int trianglesCount = segmentCount * 4;
            if (mesh.vertexCount != trianglesCount)
            {
                SetTriangles(trianglesCount);
            }
        }

        /// <summary>
        /// Each group of four vertices 0..3 becomes two triangles, (0,1,3) and (1,2,3), which
        /// together cover one quad.
        /// </summary>
        private void SetTriangles(int vertexCount)
        {
            triangles = new List<int>();

            for (int i = 0; i < vertexCount; i += 4)
            {
                triangles.Add(i); //Триугольники смотрят по часовой
                triangles.Add(i + 1);
                triangles.Add(i + 3);

                triangles.Add(i + 1);
                triangles.Add(i + 2);
                triangles.Add(i + 3);
            }

            UpdateTriangles();
        }

        
        public void SetColor(Color32 color, int startIndex, int pointsCount)
        {
            //Since the amount of vertexes is far larger than the actually rendered points, it can affect performance seriously.
            
            int neededVertCount = GetVertexCount(pointsCount);
            // Point indices become vertex indices, clamped to the size derived from pointsCount.
            // For a sloped drawer with start 0 and 10 points, the limit is 36, and the end value
            // (10+1)*4 = 44 is clamped down to 36.
            startIndex = Mathf.Clamp(startIndex * VertexBetweenPoints, 0, neededVertCount);
            pointsCount = Mathf.Clamp((pointsCount + 1) * VertexBetweenPoints, 0, neededVertCount);

            for (int i = startIndex; i < pointsCount; i++)
            {
                colors[i] = color;
            }

            UpdateColors();
        }
        
        private void SetMeshBounds()
        {
            // The bounds span the full screen in pixels, centered at its middle, whatever the
            // actual vertex positions are.
            mesh.bounds = new Bounds(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0), new Vector3(Screen.width, Screen.height, 0));
        }

        public void SetCanUpdate(bool isUpdating)
        {
            canUpdate = isUpdating;
        }

        private int GetVertexCount(int pointsCount)
        {
            // Max keeps the count at zero for tiny inputs. For example, 0 points gives -1 segments
            // (sloped) or -2 segments (stepped), and the result is 0 either way.
            return Mathf.Max(0, GetSegmentNumber(pointsCount) * 4);
        }
    }
    
}

/*
 * Draws each gap between neighboring points as a step. The first part is a horizontal bar at the
 * first point's value reaching to the second point's time. The second part is a vertical bar at
 * the second point's time spanning from the first value to the second. Each gap uses two quads,
 * eight vertices in total, in the base vertex array.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public class MeshDrawerStepped : MeshDrawer
    {
        private const int VERTEX_BETWEEN_POINTS = 8;

        protected override int VertexBetweenPoints => VERTEX_BETWEEN_POINTS;
        
        protected override int GetSegmentNumber(int pointsCount)
        {
            // Two quads per gap. For example, 5 points give 8 segments and 32 vertices.
            return (pointsCount - 1) * 2;
        }

        protected override void FillVertices(int start, List<NullableTimedValue> points, float thickness, bool splitPairs)
        {
            Vector2 point1 = Vector2.zero; //these allocations will occur only once
            Vector2 point2 = Vector2.zero; //these allocations will occur only once
            
            int vertI = start * VERTEX_BETWEEN_POINTS;

            int pointAdder = splitPairs ? 2 : 1;
            float halfThickness = thickness * 0.5f;

            for (int j = start; j < points.Count - 1; j += pointAdder)
            {
                // If either end has no value, both quads' slots are skipped and keep their old
                // vertices.
                if (!points[j].HasValue() || !points[j + 1].HasValue())
                {
                    vertI += VERTEX_BETWEEN_POINTS;
                    continue;
                }
                
                
                point1.x = points[j].Time;
                point1.y = (float) points[j].Value;
                point2.x = points[j + 1].Time;
                point2.y = (float) points[j + 1].Value;
                
                // Corners 0 to 3 form the horizontal bar at point1's value, padded by half the
                // thickness on every side. From (0,0) to (10,5) with thickness 2, the corners are
                // (-1,-1), (11,-1), (11,1) and (-1,1).
                vertices[vertI].x = point1.x - halfThickness;
                vertices[vertI].y = point1.y - halfThickness;
                        
                vertices[vertI + 1].x = point2.x + halfThickness;
                vertices[vertI + 1].y = point1.y - halfThickness;
                        
                vertices[vertI + 2].x = point2.x + halfThickness;
                vertices[vertI + 2].y = point1.y + halfThickness;
                        
                vertices[vertI + 3].x = point1.x - halfThickness;
                vertices[vertI + 3].y = point1.y + halfThickness;
                        
                // Corners 4 to 7 form the vertical bar at point2's time. In the same example they
                // are (9,4), (11,4), (11,1) and (9,1).
                vertices[vertI + 4].x = point2.x - halfThickness;
                vertices[vertI + 4].y = point2.y - halfThickness;
                        
                vertices[vertI + 5].x = point2.x + halfThickness;
                vertices[vertI + 5].y = point2.y - halfThickness;

                // This corner is the same position as corner 2 of the horizontal bar, so it is
                // copied rather than recomputed.
                vertices[vertI + 6] = vertices[vertI + 2];
                        
                vertices[vertI + 7].x = point2.x - halfThickness;
                vertices[vertI + 7].y = point1.y + halfThickness;
                        
                vertI += VERTEX_BETWEEN_POINTS;
            }
        }
        
    }
}

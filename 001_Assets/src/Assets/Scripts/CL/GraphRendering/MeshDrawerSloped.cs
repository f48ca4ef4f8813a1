/*
 * Draws each gap between neighboring points as a rectangle of the given thickness lying along the
 * segment, which produces a sloped line. There is one segment per gap and four vertices per
 * segment, written into the base vertex array in the corner order that the base triangle list
 * expects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public class MeshDrawerSloped : MeshDrawer
    {
        private const int VERTEX_BETWEEN_POINTS = 4;

        protected override int VertexBetweenPoints => VERTEX_BETWEEN_POINTS;
        
        protected override int GetSegmentNumber(int pointsCount)
        {
            // One segment per gap between points. For example, 5 points give 4 segments and 16
            // vertices.
            return (pointsCount - 1);
        }

        protected override void FillVertices(int start, List<NullableTimedValue> points, float thickness, bool splitPairs)
        {
            Vector2 point1 = Vector2.zero; //these allocations will occur only once
            Vector2 point2 = Vector2.zero;
            Vector2 firstNormal = Vector2.zero; //Rectangle normal
            
            int vertI = start * VERTEX_BETWEEN_POINTS;
            float magnitude = 0;

            // With splitPairs the loop steps by two, so only the pairs 0-1, 2-3 and so on are
            // drawn.
            int pointAdder = splitPairs ? 2 : 1;
            float halfThickness = thickness * 0.5f;

            for (int j = start; j < points.Count - 1; j += pointAdder)
            {
                // If either end has no value, this quad's slot is skipped and keeps whatever
                // vertices it already held, which leaves a gap in the line.
                if (!points[j].HasValue() || !points[j + 1].HasValue())
                {
                    vertI += VERTEX_BETWEEN_POINTS;
                    continue;
                }
                
                point1.x = points[j].Time;
                point1.y = (float) points[j].Value;
                point2.x = points[j + 1].Time;
                point2.y = (float) points[j + 1].Value;
                // The segment direction rotated a quarter turn, then scaled to half the thickness.
                // Example: from (0,0) to (10,0) with thickness 2, the normal becomes (0,-1),
                // giving vertices 0:(0,1), 1:(10,1), 2:(10,-1), 3:(0,-1).
                firstNormal.x = point2.y - point1.y;
                firstNormal.y = point1.x - point2.x;
                magnitude = 1f / Mathf.Sqrt(firstNormal.x * firstNormal.x + firstNormal.y * firstNormal.y);
                firstNormal *= magnitude * halfThickness;
                        
                vertices[vertI].x = point1.x - firstNormal.x;
                vertices[vertI].y = point1.y - firstNormal.y;
                        
                vertices[vertI + 3].x = point1.x + firstNormal.x;
                vertices[vertI + 3].y = point1.y + firstNormal.y;
                        
                vertices[vertI + 2].x = point2.x + firstNormal.x;
                vertices[vertI + 2].y = point2.y + firstNormal.y;
                        
                vertices[vertI + 1].x = point2.x - firstNormal.x;
                vertices[vertI + 1].y = point2.y - firstNormal.y;

                vertI += VERTEX_BETWEEN_POINTS;
            }
        }
    }
}

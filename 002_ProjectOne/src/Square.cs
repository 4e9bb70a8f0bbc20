using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectOne
{
    /// <summary>
    /// The square a light covers: centred on the light, side = the light's render target size.
    /// </summary>
    public class Square
    {
        Rectangle rect;
        List<Segment> edges;

        public Square(Vector2 center, int side)
        {
            rect = new Rectangle((int)center.X - side / 2, (int)center.Y - side / 2, side, side);
            edges = rect.Edges();
        }

        /// <summary>
        /// True when the segment lies inside the square or crosses its border. Each crossing
        /// (at most two for a straight segment) is returned with the edge it crosses.
        /// </summary>
        public bool ContainsOrIntersects(Segment segment, out Vector2[] intersections, out short num_intersects, out Segment[] int_segs)
        {
            intersections = new Vector2[2];
            int_segs = new Segment[2];
            num_intersects = 0;
            foreach (Segment edge in edges)
            {
                Vector2 hit = edge.intersection(segment.endA, segment.endB);
                if (float.IsNaN(hit.X) || num_intersects == 2) continue;
                intersections[num_intersects] = hit;
                int_segs[num_intersects++] = edge;
            }
            return num_intersects > 0 || (rect.Contains(segment.endA) && rect.Contains(segment.endB));
        }
    }
}

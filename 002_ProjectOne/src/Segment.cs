/*
 * Represents a 2D line segment whose unit direction, normal and length are computed once in the
 * constructor, and answers geometric queries against it: where another segment crosses it, how far
 * and at what angles its ends lie from a point, and whether another segment lies wholly on it. The
 * cached fields are public and never recomputed, so they match the ends only when the segment
 * comes from the two-point constructor.
 */
using System;
using Microsoft.Xna.Framework;

namespace ProjectOne
{
    public struct Segment
    {
        private Vector2 _endA, _endB;
        // Relative slack allowed in the collinearity tests of contains.
        private const float Tolerance = 1e-4f;
        public Vector2 normal, dir;
        public float lenght;

        public Vector2 endA
        {
            get { return _endA; }
        }

        public Vector2 endB
        {
            get { return _endB; }
        }

        public Segment(Vector2 endA, Vector2 endB)
        {
            _endA = endA;
            _endB = endB;
            dir = Vector2.Normalize(_endB - _endA);
            // Turning dir a quarter turn as (-Y, X) gives the unit normal used for side and
            // distance tests.
            normal = new Vector2(-dir.Y, dir.X);
            lenght = (_endA - _endB).Length();
        }

        public Vector2 intersection(Vector2 obstacle_start, Vector2 obstacle_end)
        {
            // NaN components tell the caller there is no intersection.
            Vector2 intersection = new Vector2(float.NaN, float.NaN);
            Vector2 OA = obstacle_start - this.endA;
            Vector2 OB = obstacle_end - this.endA;
            //checks that ray intersects segment
            if (Vector2.Dot(OA, normal) * Vector2.Dot(OB, normal) < 0)
            {
                // The ratio of normal components is the fraction along the obstacle where it meets
                // the line; adding that share of its travel along dir to OA's gives the hit's
                // distance from endA. Example: segment (0,0)-(10,0), obstacle (2,-1)-(4,3): signs
                // -1 and 3 differ, dist = 2 + 2·1/4 = 2.5, hit (2.5,0). An endpoint lying exactly
                // on the line makes the product zero and reports no hit.
                float dist = Vector2.Dot(OA, dir) + Vector2.Dot(OB - OA, dir) * Math.Abs(Vector2.Dot(OA, normal)) / Math.Abs(Vector2.Dot(OB - OA, normal));
                if (dist >= 0)
                {
                    //checks that intersection collides with segment
                    if (dist <= (endB - endA).Length())
                    {
                        intersection = endA + dir * dist;
                    }
                }
            }
            return intersection;
        }

        /// <summary>
        /// Compute the distances to the closest and furtherst extreme points of the segment
        /// </summary>
        /// <param name="source"></param>
        /// <param name="mindist"></param>
        /// <param name="maxdist"></param>
        /// <param name="minangle">Angle between pi and -pi</param>
        /// <param name="maxangle">Angle between pi and -pi</param>
        internal void distances(Vector2 source, out float mindist, out float maxdist, out double minangle, out double maxangle)
        {
            Vector2 endA = source - this._endA;
            Vector2 endB = source - this._endB;
            float projection = Vector2.Dot(endA, dir);
            // projection places the source before endA, past endB, or alongside, where the nearest
            // point is the perpendicular foot and the farther end depends on which half it falls
            // in.
            if (projection < 0)
            {
                mindist = endA.Length();
                maxdist = endB.Length();
            }
            else if (projection > this.lenght)
            {
                mindist = endB.Length();
                maxdist = endA.Length();
            }
            else
            {
                mindist = Math.Abs(Vector2.Dot(endA, normal));
                maxdist = projection > this.lenght / 2 ? endA.Length() : endB.Length();
            }
            //convert our vector into an angle with respect to 0 -> inverse of 'a2vector' math function
            minangle = Math.Atan2(-endA.Y, -endA.X);
            maxangle = Math.Atan2(-endB.Y, -endB.X);
            // Angles point from the source toward each end; a gap above pi means the short arc
            // crosses the ±pi seam, so the larger value becomes minangle, e.g. 3.0 and -3.0 give
            // min 3.0, max -3.0.
            if (Math.Abs(maxangle - minangle) > Math.PI)
            {
                if (maxangle > minangle)
                {
                    double swap = minangle;
                    minangle = maxangle;
                    maxangle = swap;
                }
            }
            else
            {
                if (maxangle < minangle)
                {
                    double swap = minangle;
                    minangle = maxangle;
                    maxangle = swap;
                }
            }

        }

        internal bool contains(Segment segment)
        {
            // If same super line
            if (Math.Abs(Vector2.Dot(this.dir, segment.normal)) <= Tolerance)
            {
                // If part of he line
                if (Math.Abs(Vector2.Dot(segment.endA - this.endA, this.normal)) <= Tolerance * Math.Max(1f, this.lenght))
                {
                    float onSegmentA = Vector2.Dot(segment.endA - this.endA, this.dir);
                    float onSegmentB = Vector2.Dot(segment.endB - this.endA, this.dir);

                    if (onSegmentA >= 0 && onSegmentA <= this.lenght && onSegmentB >= 0 && onSegmentB <= this.lenght)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

}

/*
 * Models a straight 2D segment whose direction, left normal and length are worked out once in the
 * constructors. intersection finds where an obstacle segment crosses it, and distances gives a
 * source point's nearest and farthest distance to it and the angles at which its two ends are
 * seen.
 */
using System;
using Microsoft.Xna.Framework;

namespace LightTest
{
    public struct Segment
    {
        public Segment(Vector2 start, float angle, float length)
        {
            _endA = start;
            // Rotates the unit X vector by angle radians about Z, so angle 0 points along +X, then
            // scales it to length.
            _endB = start + Vector2.Transform(Vector2.UnitX, Matrix.CreateRotationZ(angle)) * length;
            this.dir = Vector2.Normalize(_endB - _endA);
            // dir turned 90° counterclockwise; for example dir (1,0) gives normal (0,1).
            this.normal = new Vector2(-this.dir.Y, this.dir.X);
            this.lenght = (_endA - _endB).Length();
        }

        public Segment(Vector2 endA, Vector2 endB)
        {
            _endA = endA;
            _endB = endB;
            this.dir = Vector2.Normalize(_endB - _endA);
            this.normal = new Vector2(-this.dir.Y, this.dir.X);
            this.lenght = (_endA - _endB).Length();
        }

        Vector2 _endA;
        Vector2 _endB;
        public Vector2 endA
        {
            get
            {
                return this._endA;
            }
        }
        public Vector2 endB
        {
            get
            {
                return this._endB;
            }
        }
        public Vector2 normal;
        public Vector2 dir;
        public float lenght;

        public Vector2 intersection(Vector2 obstacle_start, Vector2 obstacle_end)
        {
            var intersection = new Vector2(float.NaN, float.NaN);
            Vector2 d = obstacle_start - this.endA;
            Vector2 e = obstacle_end - this.endA;
            // The obstacle's ends must lie strictly on opposite sides of this segment's line; an
            // end exactly on the line gives no hit and the NaN vector is returned.
            if (Vector2.Dot(d, this.normal) * Vector2.Dot(e, this.normal) < 0)
            {
                // f is the distance from endA along dir to the crossing. Example: segment
                // (0,0)-(10,0), obstacle (2,-1)-(4,3): d·n=-1, (e-d)·n=4, so f=2+2·0.25=2.5,
                // giving (2.5,0).
                float f = Vector2.Dot(d, this.dir) + Vector2.Dot(e - d, this.dir) * (float)Math.Abs(Vector2.Dot(d, this.normal) / Vector2.Dot(e - d, this.normal));
                if (f >= 0 && f <= (this.endB - this.endA).Length())
                {
                    intersection = this.endA + this.dir * f;
                }
            }
            return intersection;
        }

        internal void distances(Vector2 source, out float mindist, out float maxdist, out double minangle, out double maxangle)
        {
            var lhs = source - _endA;
            var rhs = source - _endB;
            float d = Vector2.Dot(lhs, this.dir);
            // d is the source's projection along dir from endA; below 0 or beyond the length the
            // nearest point is an end, otherwise it is the foot of the perpendicular.
            if (d < 0)
            {
                mindist = lhs.Length();
                maxdist = rhs.Length();
            }
            else if (d > lenght)
            {
                mindist = rhs.Length();
                maxdist = lhs.Length();
            }
            else
            {
                mindist = Math.Abs(Vector2.Dot(lhs, this.normal));
                // Example: segment (0,0)-(10,0), source (3,4): d=3, mindist=4, and since 3<5 the
                // far end is endB, so maxdist=√65.
                maxdist = d > (this.lenght / 2) ? lhs.Length() : rhs.Length();
            }
            // Angles, in -π..π, of the directions from the source to endA and to endB.
            minangle = Math.Atan2((float)(-lhs.Y), (float)(-lhs.X));
            maxangle = Math.Atan2((float)(-rhs.Y), (float)(-rhs.X));
            // Orders the pair so turning counterclockwise from minangle to maxangle covers the
            // smaller arc; when that arc crosses ±π, minangle ends up greater than maxangle.
            if (Math.Abs(maxangle - minangle) > Math.PI)
            {
                if (maxangle > minangle)
                {
                    var a = minangle;
                    minangle = maxangle;
                    maxangle = a;
                }
            }
            else if (maxangle < minangle)
            {
                var a = minangle;
                minangle = maxangle;
                maxangle = a;
            }
        }
    }
}

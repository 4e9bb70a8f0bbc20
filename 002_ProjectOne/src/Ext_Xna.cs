/*
 * Extension helpers for geometry, angles and colors. Rectangle helpers list corners and edges,
 * angle helpers normalise radians before comparing or subtracting, and color helpers convert,
 * parse and premultiply.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    public static class Ext_Xna
    {
        public static List<Segment> Edges(this Rectangle rect)
        {
            var edges = new List<Segment> ();
            // Vertices come as top-left, top-right, bottom-right, bottom-left, so the four edges
            // run around the rectangle and the last closes back to the first.
            var local_vertices = rect.Vertices ();
            edges.Add (new Segment (local_vertices [0], local_vertices [1]));
            edges.Add (new Segment (local_vertices [1], local_vertices [2]));
            edges.Add (new Segment (local_vertices [2], local_vertices [3]));
            edges.Add (new Segment (local_vertices [3], local_vertices [0]));
            return edges;
        }

        public static Color toColor(this MyColor original)
        {
            // Channels of 0..255 are mapped to 0..1 floats.
            return new Color ((float)(original.red / 255f), (float)(original.green / 255f), (float)(original.blue / 255f), (float)(original.alpha / 255f));
        }

        public static Vector2 Offset(this Vector2 vec, float x, float y)
        {
            // Vector2 is a struct, so only this copy moves; the caller's value changes only if it
            // stores the result.
            vec.X += x;
            vec.Y += y;
            return vec;
        }

        public static bool IsBetween(this float value, float minAngle, float maxAngle) {
            if (minAngle >= maxAngle)
                throw new Exception ();
            // All three angles are brought into [0, 2π); C# % keeps the sign, hence the added 2π
            // for negatives.
            value %= MathHelper.TwoPi;
            if (value < 0)
                value += MathHelper.TwoPi;

            minAngle %= MathHelper.TwoPi;
            if (minAngle < 0)
                minAngle += MathHelper.TwoPi;

            maxAngle %= MathHelper.TwoPi;
            if (maxAngle < 0)
                maxAngle += MathHelper.TwoPi;

            // With min below max after normalising the test is strict; otherwise the range wraps
            // through zero and includes its ends, e.g. -0.5 to 0.5 becomes about 5.78 to 0.5 and
            // 0.1 passes.
            if (minAngle < maxAngle)
                return value < maxAngle && value > minAngle;
            return value <= maxAngle || value >= minAngle;
        }

        public static float SubtractAngle (this float value , float angle) {
            value %= MathHelper.TwoPi;
            if (value < 0)
                value += MathHelper.TwoPi;
            angle %= MathHelper.TwoPi;
            if (angle < 0)
                angle += MathHelper.TwoPi;

            // The difference is folded into [-π, π], the short way round, e.g. 0.1 minus 6.18
            // gives -6.08, plus 2π about 0.2.
            var dif = value - angle;
            if (dif > MathHelper.Pi)
                dif -= MathHelper.TwoPi;
            if (dif < -MathHelper.Pi)
                dif += MathHelper.TwoPi ;

            return dif;
        }

        public static int Area(this Rectangle rect)
        {
            return rect.Width * rect.Height;
        }

        public static float WrapAngle(this float angle) {
            angle%=MathHelper.TwoPi;
            // Example: 4 exceeds π and becomes 4 - 2π, about -2.28.
            if(Math.Abs(angle)>MathHelper.Pi)
                angle-=Math.Sign(angle)*2*MathHelper.Pi;

            return angle;
        }

        public static Color Parse(this Color color, string value)
        {
            // Expects four comma-separated bytes wrapped as "{R,G,B,A}", e.g. "{255,128,0,255}":
            // the first character of the first part and any "}" in the last are dropped; fewer
            // than four parts throws.
            var strings = value.Split(',');
            color.R = byte.Parse(strings[0].Remove(0,1));
            color.G = byte.Parse(strings[1]);
            color.B = byte.Parse(strings[2]);
            color.A = byte.Parse(strings[3].Replace("}", ""));
            return color;
        }


        public static Color preMultiplied(this Color color)
        {
            // RGB is scaled by alpha/255 and alpha kept, e.g. (200,100,50,128) becomes about
            // (100,50,25,128).
            return new Color (color.ToVector3() * color.A/255f)
            {
                A = color.A
            };
        }

        public static Color preMultiplied(this Color color, byte A)
        {
            return new Color (color.ToVector3() * A/255f)
            {
                A = A
            };
        }

        public static List<Vector2> Vertices(this Rectangle rect)
        {
            var vertexList = new List<Vector2> ();
            vertexList.Add (new Vector2 ((float)rect.Left, (float)rect.Top));
            vertexList.Add (new Vector2 ((float)rect.Right, (float)rect.Top));
            vertexList.Add (new Vector2 ((float)rect.Right, (float)rect.Bottom));
            vertexList.Add (new Vector2 ((float)rect.Left, (float)rect.Bottom));
            return vertexList;
        }

        public static string pluralize(this string value, int count)
        {
            // An "s" is added only in English, only for counts above one and words not already
            // ending in "s"; a count of 0 stays singular, and "potion" with 3 gives "potions".
            if (Vocab.language_abbrev == "ENG" && count > 1 && !value.EndsWith ("s")) {
                return value + "s";
            }
            return value;
        }
    }
}

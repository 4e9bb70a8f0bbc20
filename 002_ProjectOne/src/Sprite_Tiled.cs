/*
 * Keeps a list of Point3 draw locations alongside an array of source rectangles and a bitmap index
 * given at construction. Callers fill and edit the list with Add, the indexer, Count and RemoveAt.
 * Draw is overridden with an empty body, so the base sprite's own drawing does not run.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    class Sprite_Tiled : Sprite
    {
        List<Point3> DrawLocations = new List<Point3>();
        int bitmapIndex;
        Rectangle[] sourceRects;

        public Sprite_Tiled(Rectangle[] sourceRects, int bitmapIndex)
        {
            this.sourceRects = sourceRects;
            this.bitmapIndex = bitmapIndex;
            initialize();
        }

        public override void initialize()
        {
            base.initialize();
        }

        public override void dispose()
        {
            base.dispose();
        }

        internal void Add(Point3 point3)
        {
            DrawLocations.Add(point3);
        }

        public int Count { get { return DrawLocations.Count; } }

        internal Point3 this[int i] { get { return DrawLocations[i]; } }

        internal void RemoveAt(int i)
        {
            DrawLocations.RemoveAt(i);   
        }

        public override void Draw(int shake)
        {
        }
    }
}

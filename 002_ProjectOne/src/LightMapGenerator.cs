/*
 * Renders per-light shadow maps into square textures centred on each light. The target is cleared
 * and then filled with a base light texture tinted by the light's color. Every obstacle segment
 * that touches the light's square is then covered by a black convex polygon marking the area it
 * hides from the light. For each obstacle, the segment is clipped to the square and rays from the
 * light through its two ends find where they leave the square. Those points, plus any square
 * corners inside the shadow, are turned into a convex hull and reordered into a triangle strip.
 * The camera matrices, vertex declaration, effect, shadow texture and base light are static and
 * shared, so each draw relies on PreparePolygonDraw having set the target and effect first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using RPG;

namespace ProjectOne
{
    class LightMapGenerator
    {
        static Vector3[] vertices = new Vector3[4];
        /// <summary>
        /// Scratch buffer for the four corners of the quad DrawSegment builds; each call overwrites
        /// all four entries before uploading them.
        /// </summary>
        static Vector3[] obs_vertices = new Vector3[4];

        /// <summary>
        /// Set by PreparePolygonDraw for the current light and folded into the effect's World
        /// matrix, so they only describe the most recent light.
        /// </summary>
        static Matrix viewMatrix, projectionMatrix;

        /// <summary>
        /// Position-only layout (one Vector3 per vertex), rebuilt before each buffer is created in
        /// DrawShadow and DrawSegment.
        /// </summary>
        static VertexDeclaration vertexDeclaration;

        /// <summary>
        /// World-space wall segments tested against every light's square; callers fill this list
        /// before generating maps, and destroy empties it.
        /// </summary>
        public static List<Segment> obstacles = new List<Segment>();

        static Vector3 cameraPos;

        /// <summary>
        /// 1x1 texture holding the premultiplied shadow color; it is created by the multi-light
        /// overload and disposed by destroy.
        /// </summary>
        public static Texture2D shadowTex;
        /// <summary>
        /// Loaded under "Base" the first time DrawBox runs with it null, then stretched over the
        /// whole target as the unshadowed light.
        /// </summary>
        public static Texture2D baseLight;

        /// <summary>
        /// Shared BasicEffect; PreparePolygonDraw creates it when it is null or disposed, so after
        /// destroy the next draw recreates it.
        /// </summary>
        public static BasicEffect effect;

        /// <summary>
        /// Releases the shared textures and effect and clears obstacles. The textures and effect
        /// are recreated by the next generation call, while obstacles must be refilled by the
        /// caller.
        /// </summary>
        public static void destroy() {
            MC.Dispose(shadowTex);
            shadowTex = null;

            MC.Dispose(baseLight);
            baseLight = null;

            if (effect != null)
            {
                effect.Dispose();
            }
            effect = null;

            if (obstacles != null)
            {
                obstacles.Clear();
            }
        }

        /// <summary>
        /// Convenience overload that always allocates a new render target for the light.
        /// </summary>
        internal static Texture2D FillShadowVol(LightSource source, float base_intensity, Color shadowColor)
        {
            return FillShadowVol(source, base_intensity, shadowColor, null);
        }
        /// <summary>
        /// Renders one light's shadow map into rt, or into a new target when rt is null or
        /// disposed, and returns that texture without storing it. A light with radius zero or less
        /// instead yields a 1x1 texture filled with shadowColor, and no render target is touched.
        /// </summary>
        public static Texture2D FillShadowVol(LightSource source, float base_intensity, Color shadowColor, RenderTarget2D rt)
        {
            if (source.radius <= 0)
            {
                var tempy = TextureFactory.MakeTexture(Globals.Device, 1, 1, "LmapGen.FillShadowVol");
                tempy.SetData(new Color[] { shadowColor });
                return tempy;
            }
            // The target side is radius * base_intensity * 2, truncated: radius 100 and
            // base_intensity 1.5 give a 300x300 target. A reused rt keeps its own size, and
            // everything below derives the square from rt.Width rather than from the radius.
            if (rt == null || rt.IsDisposed)
            {
                rt = TextureFactory.MakeRenderTarget(Globals.Device, (int)(source.radius * base_intensity * 2), (int)(source.radius * base_intensity * 2), "LightMapGenerator");
            }
            // The square is centred on the light with side equal to the target width, so in the
            // 300 example it spans 150 units either way of the light.
            Square source_square = new Square(new Vector2(source.pos.X, source.pos.Y), rt.Width);
            // The same square as four border segments; their indices 0 to 3 are what the ray
            // search records and what PrepareShadowVerts uses to pick corners.
            List<Segment> edges = Ext_Xna.Edges(new Rectangle(-rt.Width / 2 + (int)source.pos.X, -rt.Height / 2 + (int)source.pos.Y, rt.Width, rt.Height));
            int sizeInBytes = 12;
            // Must run before any drawing: it binds rt, clears it and sets the camera on the
            // shared effect, creating the effect if needed so the later reads of the static field
            // see it.
            PreparePolygonDraw(rt, effect, source, rt.Width);
            float R = base_intensity * source.radius / rt.Height;
            // Paints the tinted base light over the whole target before any shadows are drawn on
            // top.
            DrawBox(effect, edges, sizeInBytes, shadowTex, R, rt.Width, source, shadowColor);
            for (int i = 0; i < obstacles.Count; i++)
            {
                Vector2[] intersections;
                Segment[] int_segs;
                short num_intersects;
                // Only obstacles lying in or crossing the square cast shadows; the out arrays give
                // each crossing point and the square edge it lies on.
                if (source_square.ContainsOrIntersects(obstacles[i], out intersections, out num_intersects, out int_segs))
                {
                    Segment relativeObs = new Segment(obstacles[i].endA, obstacles[i].endB);
                    //reduce obstacle so that it just intersects light square
                    for (short inter = 0; inter < num_intersects; inter++)
                    {
                        // An end on the far side of a crossed edge from the light is outside the
                        // square, so it is replaced by the crossing point. Example: light at
                        // (0,0), a 300 square, and obstacle (100,50)-(300,50) crossing x=150 at
                        // (150,50). endA and the light share a side, so the product is positive
                        // and endB becomes (150,50). The sign of the edge normal cancels out in
                        // the product.
                        if (Vector2.Dot(relativeObs.endA - intersections[inter], int_segs[inter].normal) *
                            Vector2.Dot(source.pos - intersections[inter], int_segs[inter].normal) < 0)
                        {
                            relativeObs = new Segment(intersections[inter], relativeObs.endB);
                        }
                        else
                        {
                            relativeObs = new Segment(relativeObs.endA, intersections[inter]);
                        }
                    }
                    Vector2 a_relative = relativeObs.endA - source.pos;
                    Vector2 b_relative = relativeObs.endB - source.pos;
                    Segment a = new Segment(source.pos, source.pos + Vector2.Normalize(a_relative) * 10000);
                    Segment b = new Segment(source.pos, source.pos + Vector2.Normalize(b_relative) * 10000);
                    Vector2 a_intersect = new Vector2(float.NaN, float.NaN);
                    Vector2 b_intersect = new Vector2(float.NaN, float.NaN);
                    short[] intersect_indx = { -1, -1 };
                    // Casts a 1000-unit ray from the light through each clipped end and keeps the
                    // first of the four edges it meets. A miss gives a NaN point, so each ray
                    // keeps searching until it has a hit. If the square's half-width exceeds 1000,
                    // the ray falls short of every edge.
                    for (short i2 = 0; i2 < 4; i2++)
                    {
                        if (float.IsNaN(a_intersect.X))
                        {
                            a_intersect = edges[i2].intersection(source.pos, source.pos + Vector2.Normalize(a_relative) * 1000);
                            if (!float.IsNaN(a_intersect.X))
                            {
                                intersect_indx[0] = i2;
                            }
                            else
                            {
                                // A miss sets the index to 0 here, so it never stays at -1, and a
                                // later hit overwrites it.
                                intersect_indx[0] = 0;
                            }
                        }
                        if (float.IsNaN(b_intersect.X))
                        {
                            b_intersect = edges[i2].intersection(source.pos, source.pos + Vector2.Normalize(b_relative) * 1000);
                            if (!float.IsNaN(b_intersect.X))
                            {
                                intersect_indx[1] = i2;
                            }
                            else
                            {
                                intersect_indx[1] = 0;
                            }
                        }
                    }
                    List<Vector3> Verts;
                    // Turns the clipped segment, the two exit points and any covered corners into
                    // triangle-strip vertices.
                    PrepareShadowVerts(source, edges, relativeObs, ref a_intersect, ref b_intersect, intersect_indx, out Verts);
                    // Draws the strip in solid black; a strip of fewer than three vertices draws
                    // nothing.
                    DrawShadow(Verts, effect, ref a_intersect, ref b_intersect, sizeInBytes, shadowColor.preMultiplied());

                }
                
                
            }
            // Unbinds rt so the caller can sample it as a texture.
            Globals.Graphics.SetRenderTarget(null);
            return rt;
        }

        /// <summary>
        /// Generates one texture per light, in the same order as sources, each in a freshly made
        /// render target that is not kept here. Lights with radius zero or less get a 1x1 black
        /// texture instead.
        /// </summary>
        public static List<Texture2D> FillShadowVol(List<LightSource> sources, float base_intensity, Color shadowColor)
        {
            List<Texture2D> result = new List<Texture2D>();
            // Created once and kept across calls until destroy.
            if (shadowTex == null)
            {
                shadowTex = RPG.TextureFactory.MakeTexture(Globals.Device, 1, 1, "LmapGen.FillShadowVol");
            }
            // XNA refuses SetData on a texture bound to the device, so it is unbound from slot 0
            // first.
            if (Globals.Device.Textures[0] == shadowTex)
            {
                Globals.Device.Textures[0] = null;
            }
            shadowTex.SetData(new Color[] { shadowColor.preMultiplied() });
            foreach(var source2 in sources)
            {
                LightSource source = source2;
                if (source.radius > 0)
                {
                    // Same sizing rule as the single-light overload: side = (int)(radius *
                    // base_intensity * 2).
                    RenderTarget2D rt = TextureFactory.MakeRenderTarget(Globals.Device, (int)(source.radius * base_intensity * 2), (int)(source.radius * base_intensity * 2), "LightmapGenerator.FillShadowVol");
                    Rectangle screenSquare = new Rectangle(-rt.Width / 2 + (int)source.pos.X, -rt.Height / 2 + (int)source.pos.Y, rt.Width, rt.Height);
                    Square source_square = new Square(new Vector2(source.pos.X, source.pos.Y), rt.Width);
                    List<Segment> edges = Ext_Xna.Edges(screenSquare);
                    int sizeInBytes = 12;
                    PreparePolygonDraw(rt, effect, source, rt.Width);
                    float R = base_intensity * source.radius / rt.Height;
                    DrawBox(effect, edges, sizeInBytes, shadowTex, R, rt.Width, source, shadowColor);
                    for (int i = 0; i < obstacles.Count; i++)
                    {
                        Vector2[] intersections;
                        Segment[] int_segs;
                        short num_intersects;
                        if (source_square.ContainsOrIntersects(obstacles[i], out intersections, out num_intersects, out int_segs))
                        {
                            Segment relativeObs = new Segment(obstacles[i].endA, obstacles[i].endB);
                            //reduce obstacle so that it just intersects light square
                            for (short inter = 0; inter < num_intersects; inter++)
                            {
                                if (Vector2.Dot(relativeObs.endA - intersections[inter], int_segs[inter].normal) *
                                    Vector2.Dot(source.pos - intersections[inter], int_segs[inter].normal) < 0)
                                {
                                    relativeObs = new Segment(intersections[inter], relativeObs.endB);
                                }
                                else
                                {
                                    relativeObs = new Segment(relativeObs.endA, intersections[inter]);
                                }
                            }
                            Vector2 a_relative = relativeObs.endA - source.pos;
                            Vector2 b_relative = relativeObs.endB - source.pos;
                            Segment a = new Segment(source.pos, source.pos + Vector2.Normalize(a_relative) * 10000);
                            Segment b = new Segment(source.pos, source.pos + Vector2.Normalize(b_relative) * 10000);
                            Vector2 a_intersect = new Vector2(float.NaN, float.NaN);
                            Vector2 b_intersect = new Vector2(float.NaN, float.NaN);
                            // In this overload an index stays -1 when its ray meets no edge, and
                            // PrepareShadowVerts then returns no vertices, so that obstacle draws
                            // nothing.
                            short[] intersect_indx = { -1, -1 };
                            for (short i2 = 0; i2 < 4; i2++)
                            {
                                if (float.IsNaN(a_intersect.X))
                                {
                                    a_intersect = edges[i2].intersection(source.pos, source.pos + Vector2.Normalize(a_relative) * 1000);
                                    if (!float.IsNaN(a_intersect.X))
                                    {
                                        intersect_indx[0] = i2;
                                    }

                                }
                                if (float.IsNaN(b_intersect.X))
                                {
                                    b_intersect = edges[i2].intersection(source.pos, source.pos + Vector2.Normalize(b_relative) * 1000);
                                    if (!float.IsNaN(b_intersect.X))
                                    {
                                        intersect_indx[1] = i2;
                                    }
                                }
                            }
                            List<Vector3> Verts;
                            PrepareShadowVerts(source, edges, relativeObs, ref a_intersect, ref b_intersect, intersect_indx, out Verts);
                            DrawShadow(Verts, effect, ref a_intersect, ref b_intersect, sizeInBytes, shadowColor.preMultiplied());

                        }

                    }
                    // Unbinding after each light lets the next light bind its own target and
                    // leaves none bound on return.
                    Globals.Graphics.SetRenderTarget(null);
     
                    result.Add(rt);
                }
                else
                {
                    // Black here, whereas the single-light overload fills with shadowColor.
                    var tempy = RPG.TextureFactory.MakeTexture(Globals.Device, 1, 1,"LmapGen.FillShadowVol");
                    tempy.SetData(new Color[] { Color.Black });
                    result.Add(tempy);
                }
                


            }

            return result;
        }

        /// <summary>
        /// Walks consecutive triples as a triangle strip would, expecting the Z sign of their cross
        /// product to alternate, starting with positive. When a triple breaks the pattern, its last
        /// two vertices are swapped, which flips its winding to match. The list is modified in
        /// place and returned.
        /// </summary>
        static List<Vector3> makeRightHanded(List<Vector3> verts)
        {
            bool clockwise=true;
            for(int i=0; i < verts.Count-2; i++)
            {
                var clockcheck = (Vector3.Cross(verts[i + 1] - verts[i], verts[i + 2] - verts[i])).Z > 0;
                if (clockcheck== clockwise)
                {
                    clockwise = !clockwise;
                }
                else
                {
                    var temp = verts[i + 1];
                    verts[i + 1] = verts[i + 2];
                    verts[i + 2] = temp;
                    clockwise = !clockwise;
                }
                
            }

            return verts;
        }
       /// <summary>
       /// Reports each consecutive triple's winding, true for a positive Z cross product; fewer
       /// than two vertices would make the array length negative.
       /// </summary>
       static bool[]  righthanded(List<Vector3> verts)
        {
            bool[] working = new bool[verts.Count - 2];
            for (int i = 0; i < verts.Count - 2; i++)
            {
                if ((Vector3.Cross(verts[i + 1] - verts[i], verts[i + 2] - verts[i])).Z >0)
                {
                    working[i] = true;
                }
                else
                {
                    working[i] = false;
                }
             
            }
            return working;
        }
        /// <summary>
        /// Collects the corners of the region the obstacle hides inside the square: its two ends,
        /// the points where the rays through them leave the square, and the square corners between
        /// those exits. Insertion order does not matter because the hull step sorts the points.
        /// </summary>
        static void PrepareShadowVerts(LightSource source, List<Segment> edges, Segment obstacle, ref Vector2 a_intersect, ref Vector2 b_intersect, short[] intersect_indx,out List<Vector3> verts)
        {
            verts = new List<Vector3>();
            // A negative index means a ray found no edge; the empty list makes DrawShadow draw
            // nothing.
            if (intersect_indx[0] < 0 || intersect_indx[1] < 0)
            {
                return;
            }
            verts.Add(new Vector3(obstacle.endA, 0.0f));
            verts.Add(new Vector3(obstacle.endB, 0.0f));
            // Exact equality drops an exit point that coincides with an obstacle end, as can
            // happen when clipping put that end on the square's border.
            if (a_intersect != obstacle.endA && a_intersect != obstacle.endB)
            {
                verts.Add(new Vector3(a_intersect, 0.0f));

            }
            if (b_intersect != obstacle.endA && b_intersect != obstacle.endB)
            {
                verts.Add(new Vector3(b_intersect, 0.0f));
            }
            // Exits on the same edge need no corner. Otherwise the corners between them are added,
            // treating edges[k].endB as the corner shared with edges[(k+1)%4].
            if (intersect_indx[0] != intersect_indx[1])
            {
                // Adjacent edges need one corner. If ray A exits edge 1 and ray B exits edge 0,
                // then 1 == (0+1)%4 and edges[0].endB is added; the next test handles the reverse
                // order.
                if (intersect_indx[0] == (intersect_indx[1]+1)%4)
                {
                    verts.Add(new Vector3(edges[intersect_indx[1]].endB, 0.0f));
                }
                else if((intersect_indx[0] + 1) % 4== intersect_indx[1])
                {
                   verts.Add(new Vector3(edges[intersect_indx[0]].endB, 0.0f));
                }
                else
                {
                    // Opposite edges need the two corners on the obstacle's far side from the
                    // light. If edges[i0].endB lies across the obstacle line from the light, it is
                    // taken with edges[i1].endA; otherwise the other two corners are used.
                    if (Vector2.Dot(edges[intersect_indx[0]].endB - obstacle.endA, obstacle.normal) *
                        Vector2.Dot(source.pos - obstacle.endA, obstacle.normal) < 0)
                    {
                        verts.Add(new Vector3(edges[intersect_indx[0]].endB, 0.0f));
                        verts.Add(new Vector3(edges[intersect_indx[1]].endA, 0.0f));

                    }
                    else
                    {
                        verts.Add(new Vector3(edges[intersect_indx[0]].endA, 0.0f));
                        verts.Add(new Vector3(edges[intersect_indx[1]].endB, 0.0f));

                    }
                }
            }
            // At most six points reach this call: two ends, two exits and two corners.
            verts = fixShadowVerts(verts);
        }

        /// <summary>
        /// Orders the points as a closed convex outline, then converts that outline into strip
        /// order; both steps need at least two points.
        /// </summary>
        static List<Vector3> fixShadowVerts(List<Vector3> Verts)
        {
            Verts=makeConvexHull(Verts);
            Verts = makeTriangleStrip2D(Verts);
            return Verts;
        }

        /// <summary>
        /// Takes the closed loop from makeConvexHull, whose last entry repeats the first, and
        /// zigzags inward from both ends. Example: [P0,P1,P2,P3,P0] gives [P0,P1,P3,P2], the
        /// triangles P0-P1-P3 and P1-P3-P2. With an even count the middle entry is added twice:
        /// [P0,P1,P2,P0] gives [P0,P1,P2,P2], whose last triangle has zero area.
        /// </summary>
        static List<Vector3> makeTriangleStrip2D(List<Vector3> Verts)
        {
            int verts_count = Verts.Count;
            List<Vector3> newVerts = new List<Vector3>(Verts.Count-1);
            for (int i = 0; i < verts_count/2; i++)
            {
                if (i != verts_count - 1 - i)
                {
                    newVerts.Add(Verts[verts_count-i-1]);
                }
                newVerts.Add(Verts[i + 1]);
            }
            return newVerts;

        }
        /// <summary>
        /// Monotone-chain hull: points are sorted by X then Y, and the leftmost and rightmost
        /// become fixed ends. The rest are split by the line between those ends, and each side is
        /// scanned left to right, dropping a middle point while the last three bend inward. The
        /// result is first, the lower chain, last, the upper chain right to left, then first again.
        /// The input list is emptied and reused for the result.
        /// </summary>
        static List<Vector3> makeConvexHull(List<Vector3> Verts)
        {

            Verts.Sort(XComparer);
            int last_elem= Verts.Count-1;
            Vector3  first = Verts[0];
            Vector3 last = Verts[last_elem];
            
                Verts.RemoveAt(last_elem);
                Verts.RemoveAt(0);
            List<Vector3> lower_hull = new List<Vector3>();
            List<Vector3> higher_hull = new List<Vector3>();
            while(Verts.Count>0)
            {
                // Points above the first-last line, by interpolated Y, go to the upper chain;
                // points on or below it go to the lower chain. If first and last share an X, the
                // fraction is NaN, the comparison is false, and every point goes to the lower
                // chain.
                if(Verts[0].Y>MathHelper.Lerp(first.Y,last.Y,(Verts[0].X-first.X)/(last.X-first.X)))
                {
                    higher_hull.Add(Verts[0]);
                }
                else
                {
                    lower_hull.Add(Verts[0]);
                }
                Verts.RemoveAt(0);
            }
            // Both chains end at last so that each can be closed against it during the scan.
            higher_hull.Add(last);
            lower_hull.Add(last);
            List<Vector3> LowerHull = new List<Vector3>() { first };
            while (lower_hull.Count > 0)
            {
                LowerHull.Add(lower_hull[0]);
                lower_hull.RemoveAt(0);
                // The lower chain drops the middle point when the last three give a negative Z:
                // for (0,0),(1,1),(2,0), (1,1)x(2,0) has Z = -2, so (1,1) is dropped.
                while (LowerHull.Count>=3 && last3notConvex(LowerHull))
                {
                    LowerHull.RemoveAt(LowerHull.Count-2);
                }
            }
            List<Vector3> HigherHull = new List<Vector3>() { first };
            while (higher_hull.Count > 0)
            {
                HigherHull.Add(higher_hull[0]);
                higher_hull.RemoveAt(0);
                // The upper chain uses the opposite test, so collinear middle points (Z = 0) are
                // dropped here but kept in the lower chain.
                while (HigherHull.Count >= 3 && !last3notConvex(HigherHull))
                {
                    HigherHull.RemoveAt(HigherHull.Count - 2);
                }

            }
            
            HigherHull.Reverse();
            // After reversing, index 0 is last, which already ends the lower chain; the reversed
            // chain still ends with first, closing the loop.
            HigherHull.RemoveAt(0); //the first and last elem are overlap
            Verts.AddRange(LowerHull);
            Verts.AddRange(HigherHull);
            return Verts;
        }

        /// <summary>
        /// Gives the Z sign of (p[n-2]-p[n-3]) x (p[n-1]-p[n-3]) for the last three points; it
        /// needs at least three, which both callers check.
        /// </summary>
        static bool last3notConvex(List<Vector3> lower_hull)
        {
            int end = lower_hull.Count - 1;

            var cross = (lower_hull[end - 1] - lower_hull[end - 2]);
            var cross2 = (lower_hull[end] - lower_hull[end- 2]);
            return (Vector3.Cross(cross, cross2).Z < 0);
        }

        /// <summary>
        /// Ascending X with ties broken by ascending Y, the left-to-right order the hull scan
        /// relies on.
        /// </summary>
        static int XComparer(Vector3 a, Vector3 b)
        {
            if(a.X==b.X)
            {
                return a.Y.CompareTo(b.Y);
            }
            return a.X.CompareTo(b.X);
        }

        /// <summary>
        /// Centres the camera on the light at z = -10, looking at the z = 0 plane with -Y as up, so
        /// world Y grows downward in the image. The orthographic size x size volume from depth 1 to
        /// 200 maps the light's square exactly onto rt. It also binds and clears rt, disables
        /// culling so strips of either winding draw, and sets opaque blending.
        /// </summary>
        static void PreparePolygonDraw(RenderTarget2D rt, Effect effect, LightSource source, float size) {
            cameraPos = new Vector3(source.pos, -10f);
            viewMatrix = Matrix.CreateLookAt(cameraPos, new Vector3(source.pos, 0.0f), new Vector3(0.0f, -1.0f, 0.0f));
            projectionMatrix = Matrix.CreateOrthographic(size, size, 1f, 200f);
            Globals.Device.RasterizerState = RasterizerState.CullNone;
            Globals.Graphics.SetRenderTarget(rt);
            // This clear color is fully covered by DrawBox's full-size opaque sprite.
            Globals.Device.Clear(ClearOptions.Target, Color.DarkSlateBlue, 1f, 0);
            Globals.Device.BlendState = BlendState.Opaque;
            // The parameter is rebound to the new effect so the World assignment below reaches it;
            // view and projection are both folded into World.
            if (effect == null || effect.IsDisposed)
            {
                LightMapGenerator.effect = new BasicEffect(Globals.Device);
                effect = LightMapGenerator.effect;
            }

            (effect as BasicEffect).World = viewMatrix * projectionMatrix;
        }

        /// <summary>
        /// Uploads the strip to a temporary buffer disposed at the end of the using block. It then
        /// draws verts.Count - 2 triangles in solid black at full alpha with opaque blending,
        /// overwriting the lit pixels beneath.
        /// </summary>
        static void DrawShadow(List<Vector3> verts, Effect effect, ref Vector2 a_intersect, ref Vector2 b_intersect, int sizeInBytes, Color shadowColor) {

            
            if (verts.Count > 2)
            {
                vertexDeclaration = new VertexDeclaration(new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0));
                using (VertexBuffer vertexBuffer = new VertexBuffer(Globals.Device, vertexDeclaration, verts.Count, BufferUsage.WriteOnly))
                {
                    vertexBuffer.SetData(verts.ToArray());
                    Globals.Device.BlendState = BlendState.Opaque;
                    (effect as BasicEffect).DiffuseColor = Vector3.Zero;
                    (effect as BasicEffect).Alpha = 1.0f;
                    foreach (EffectPass effectPass in effect.CurrentTechnique.Passes)
                    {
                        effectPass.Apply();

                        Globals.Device.SetVertexBuffer(vertexBuffer);
                     Globals.Device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, verts.Count - 2);
                     // Turns off the device's diagnostics flag once a draw has gone through.
                     if(Globals.Device.PrintDiagnostics)
                            {
                            Globals.Device.PrintDiagnostics = false;
                    }

                    }
                }
                
            }

        }

        /// <summary>
        /// Draws segment a-b as a quad 4 units wide. direction is the unit in-plane perpendicular
        /// to b - a, and each end is pushed 2 units either way, ordered so two strip triangles
        /// cover the quad. a and b must differ, or Normalize has no direction to give.
        /// </summary>
        static void DrawSegment(Vector3 a, Vector3 b, Color c, Effect effect, int sizeInBytes)
        {
            Vector3 direction = Vector3.Cross(Vector3.Normalize(b - a),-Vector3.UnitZ); 
            obs_vertices[0] = b + direction * 2;
            obs_vertices[1] = a + direction * 2;
            obs_vertices[2] = b - direction * 2;
            obs_vertices[3] = a - direction * 2;
            vertexDeclaration = new VertexDeclaration(new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0));
            using (VertexBuffer vertexBuffer = new VertexBuffer(Globals.Device, vertexDeclaration, obs_vertices.Length, BufferUsage.WriteOnly))
            {
                vertexBuffer.SetData(obs_vertices);
                // Sets the color through a named parameter, so the effect must expose one called
                // DiffuseColor.
                effect.Parameters["DiffuseColor"].SetValue(c.ToVector3());
                foreach (EffectPass effectPass in effect.CurrentTechnique.Passes)
                {
                    effectPass.Apply();

                    Globals.Device.SetVertexBuffer(vertexBuffer);
                    Globals.Device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

                    if(Globals.Device.PrintDiagnostics)
                    {
                        Globals.Device.PrintDiagnostics = false;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the base light texture stretched over the whole size x size target, tinted by the
        /// light's color with alpha forced to 1. Opaque blending makes it replace the clear color
        /// entirely.
        /// </summary>
        static void DrawBox(Effect effect, List<Segment> edges, int sizeInBytes, Texture2D cleanTex, float R, int size, LightSource source, Color shadowColor)
        {
            if (baseLight == null)
            {
                Cache.Systems.Remove("Base");
                baseLight = Cache.System("Base");
            }
            Globals.SpriteBatch.Begin("LightMapGenerator.DrawBox",  SpriteSortMode.Deferred, BlendState.Opaque);
            Globals.SpriteBatch.Draw(baseLight, new Rectangle(0, 0, size, size), new Color(new Vector4(source.color.ToVector3(), 1.0f)));
            Globals.SpriteBatch.End();

        }

    }
}

/*
 * Sets up a headless Rhino document with the plug-in's layers and makes it the active document,
 * then runs two demonstrations on it in order. DrawPlan builds a two-room plan in integer
 * millimetres. It also thickens that plan's lines into wall outlines, passes both to the 2D and 3D
 * Rhino plan builders with a millimetre conversion, and prints what comes back. ParseLibraryPlan
 * then adds metre-scale curves and points straight to the document, parses only those new objects,
 * and prints the validity flag and room areas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Geometry;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using RhinoUtils;
using Yolo.DrawingPlan;
using Yolo.Entities;

namespace Example
{
    /// <summary>
    /// Does what a plug-in command would: draws a two-room plan in a headless document,
    /// then parses a library plan drawn in metres.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var doc = RhinoDoc.CreateHeadless(null);
            RhinoDoc.ActiveDoc = doc;
            // Adds one layer for each name from Settings, in this order, with no check for an
            // existing layer of the same name.
            foreach (var layer in new[] { Settings.layerFurniture, Settings.layerDoors, Settings.layerWalls, Settings.layerGlass,
                         Settings.layerWindowFrames, Settings.layerHatches, Settings.layerAnnotations })
            {
                doc.Layers.Add(new Layer { Name = layer });
            }

            DrawPlan(doc);
            ParseLibraryPlan(doc);
        }

        /// <summary>
        /// Corners go (x0,y0), (x1,y0), (x1,y1), (x0,y1), which is counter-clockwise when x0 &lt;
        /// x1 and y0 &lt; y1; for example, Rectangle(0, 0, 6000, 8000) has a signed area of
        /// +48,000,000 mm².
        /// </summary>
        private static PFPolygon Rectangle(long x0, long y0, long x1, long y1)
        {
            return new PFPolygon(new[] { new IntPoint(x0, y0), new IntPoint(x1, y0), new IntPoint(x1, y1), new IntPoint(x0, y1) });
        }

        private static void DrawPlan(RhinoDoc doc)
        {
            // a 10 m x 8 m flat in millimetres, split by one interior wall
            var boundary = Rectangle(0, 0, 10000, 8000);
            // Vertical line at x = 6000, the edge shared by the two room rectangles: Living is
            // 6000 x 8000 mm (48 m²) and Bed is 4000 x 8000 mm (32 m²).
            var wall = new PFLine(new IntPoint(6000, 0), new IntPoint(6000, 8000));
            var rooms = new List<RoomBase> { new RoomBase("Living", Rectangle(0, 0, 6000, 8000)), new RoomBase("Bed", Rectangle(6000, 0, 10000, 8000)) };
            var plan = new Plan(new Yolo.PlanLibrary.Meta.Meta { FitScore = 0.8 }, boundary, new List<PFLine> { wall }, rooms);

            var drawing = new Drawing();
            // ExplodeToLines on a polygon includes the closing edge, so all four boundary edges
            // become 300 mm wide rectangles; for example, the edge (0,0)-(10000,0) becomes y from
            // -150 to 150 over x 0 to 10000.
            drawing.ExteriorWalls.AddRange(boundary.ExplodeToLines().Select(line => line.Thicken(300)));
            // The 100 mm width centres the wall on its line, covering x from 5950 to 6050.
            drawing.InteriorWalls.Add(wall.Thicken(100));
            // A 900 mm stretch of the same wall line, y 3000 to 3900, thickened the same way and
            // overlapping the interior wall outline.
            drawing.InteriorWallsAboveDoors.Add(new PFLine(new IntPoint(6000, 3000), new IntPoint(6000, 3900)).Thicken(100));

            var conversion = new Conversion(UnitSystem.Millimeters);
            var plan2D = new RhinoPlan2D(plan, drawing, conversion, doc);
            Console.WriteLine($"2D: {plan2D.ExteriorWalls.Count + plan2D.InteriorWalls.Count} wall outlines, {plan2D.Hatches.Count} hatches");
            foreach (var annotation in plan2D.Annotations)
            {
                // Newlines in the annotation text are replaced so that each annotation prints on
                // one line.
                Console.WriteLine($"  annotation at ({annotation.Item1.X}, {annotation.Item1.Y}): {annotation.Item2.Replace("\n", ", ")}");
            }

            var plan3D = new RhinoPlan3D(plan, drawing, conversion, doc);
            foreach (var brep in plan3D.ExteriorWalls.Concat(plan3D.InteriorWalls).Select(t => t.Item1))
            {
                // The argument true asks RhinoCommon for an accurate box rather than a fast
                // estimate.
                var box = brep.GetBoundingBox(true);
                Console.WriteLine($"3D: wall brep from z = {box.Min.Z} to z = {box.Max.Z} mm, footprint {box.Max.X - box.Min.X} x {box.Max.Y - box.Min.Y} mm");
            }
        }

        private static void ParseLibraryPlan(RhinoDoc doc)
        {
            // the same flat drawn in metres as a library plan: the z of each object tells what it is
            var start = doc.Objects.Count();
            doc.Objects.AddCurve(new PolylineCurve(new[] { new Point3d(0, 0, -2), new Point3d(10, 0, -2), new Point3d(10, 8, -2), new Point3d(0, 8, -2), new Point3d(0, 0, -2) }));
            doc.Objects.AddCurve(new LineCurve(new Point3d(6, 0, 0), new Point3d(6, 8, 0)));
            // This wall splits the right-hand 4 x 8 m part in two, so the outline and both walls
            // enclose areas of 48, 16 and 16 m².
            doc.Objects.AddCurve(new LineCurve(new Point3d(6, 4, 0), new Point3d(10, 4, 0)));
            doc.Objects.AddPoint(new Point3d(0, 4, 10));   // entrance
            doc.Objects.AddPoint(new Point3d(6, 2, 20));   // door
            doc.Objects.AddPoint(new Point3d(6, 6, 20));   // door
            doc.Objects.AddPoint(new Point3d(8, 6, 40));   // double bed

            var objects = doc.Objects.Skip(start).ToList();
            var result = ObjectsToLibraryPlan.Parse(objects, new Yolo.PlanLibrary.Meta.Meta());
            Console.WriteLine($"Library plan: valid {result.Item1}, {result.Item2.Rooms.Length} rooms");
            foreach (var room in result.Item2.Rooms)
            {
                // Area() is in mm², so dividing by 1e6 prints square metres.
                Console.WriteLine($"  {room.RoomFunction}: {room.Boundary.Area() / 1e6} sqm");
            }
        }
    }
}

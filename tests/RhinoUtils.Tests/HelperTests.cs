/*
 * Checks the geometry helpers in RhinoGeometry, the extension methods on curves, lines and points,
 * and the document operations in DocUtils. The constructor makes a headless document active and
 * Dispose restores the previous one. xUnit builds a new instance for every test, so each test
 * starts on an empty document, and the DocUtils calls that take no document act on it. One test
 * captures console output to read the command-line scripts that DocUtils writes.
 */
using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace RhinoUtils.Tests
{
    public class HelperTests : IDisposable
    {
        private readonly RhinoDoc previous = RhinoDoc.ActiveDoc;
        private readonly RhinoDoc doc = RhinoDoc.CreateHeadless(null);

        public HelperTests()
        {
            RhinoDoc.ActiveDoc = doc;
        }

        public void Dispose()
        {
            RhinoDoc.ActiveDoc = previous;
        }

        /// <summary>
        /// Turns a flat list of x, y pairs into a polyline at z = 0; integer division drops a
        /// trailing odd value.
        /// </summary>
        private static PolylineCurve P(params double[] xy)
        {
            return new PolylineCurve(Enumerable.Range(0, xy.Length / 2).Select(i => new Point3d(xy[2 * i], xy[2 * i + 1], 0)));
        }

        [Fact]
        public void RhinoGeometry_ThickensOneSideAndDecomposesBlocks()
        {
            var band = RhinoGeometry.ThickenNonClosedCurveByOffset(P(0, 0, 4, 0), 0.3);
            // The area 4 × 0.3 = 1.2, together with a minimum y of -0.3, shows that the band grows
            // on one side only, to the right of a line running in +X.
            Assert.Equal(1.2, AreaMassProperties.Compute(band).Area, 6);
            Assert.Equal(-0.3, band.GetBoundingBox(true).Min.Y, 6);

            var index = doc.InstanceDefinitions.Add("Bed", "", Point3d.Origin, new[] { P(0, 0, 2, 0, 2, 1) });
            var rotate = Transform.Translation(5, 3, 0) * Transform.Rotation(Math.PI / 2, Point3d.Origin);
            // Both placements turn a quarter turn and move to (5, 3). The second mirrors in the YZ
            // plane first, and only it must report a reflection.
            foreach (var (xform, mirrored) in new[] { (rotate, false), (rotate * Transform.Mirror(RhinoGeometry.YZPlane), true) })
            {
                var block = (InstanceObject)doc.Objects.FindId(doc.Objects.AddInstanceObject(index, xform));
                // The translation and angle must come back the same whether or not the block was
                // mirrored.
                block.GetDeconstructedTransform(out var translation, out var angle, out var reflection);
                Assert.Equal((5.0, 3.0), (translation.X, translation.Y));
                Assert.Equal(Math.PI / 2, angle, 6);
                Assert.Equal(mirrored, reflection);
            }
        }

        [Fact]
        public void Extensions_OrientSplitMeasureAndIntersect()
        {
            var square = P(0, 0, 0, 4, 4, 4, 4, 0, 0, 0);
            // The square was drawn clockwise, so MakeCCW has to reverse it.
            square.MakeCCW();
            Assert.Equal(CurveOrientation.CounterClockwise, square.ClosedCurveOrientation());
            // The line x = 2 cuts the 4 by 4 square into two halves, each 2 + 4 + 2 = 8 long.
            Assert.Equal(new[] { 8.0, 8.0 }, square.SplitWithLine(new Line(new Point3d(2, -1, 0), new Point3d(2, 5, 0))).Select(c => c.GetLength()));
            // The point (2, 6) is 2 above the top edge.
            Assert.Equal(2, square.CPDistance(new Point3d(2, 6, 0)), 6);

            var wall = new Line(Point3d.Origin, new Point3d(4, 0, 0));
            Assert.True(wall.Intersects(new Line(new Point3d(1, -1, 0), new Point3d(1, 1, 0))));
            Assert.False(wall.Intersects(new Line(new Point3d(0, 1, 0), new Point3d(4, 1, 0))));
            // The point (6, 0) lies on the wall's line, 2 past its end. It touches with the flag
            // false and does not with it true.
            Assert.True(new Point3d(6, 0, 0).Touches(wall, false));
            Assert.False(new Point3d(6, 0, 0).Touches(wall, true));
        }

        [Fact]
        public void DocUtils_ReadsCurvesPointsLayersAndStrings()
        {
            var walls = doc.Layers.Add(new Layer { Name = "Walls" });
            var wall = doc.Objects.AddCurve(P(0, 0, 1, 0), new ObjectAttributes { LayerIndex = walls });
            // A curve baked with default attributes lands on the Default layer, as the layer-name
            // check below expects.
            var baked = DocUtils.BakeCurves(doc, new[] { P(0, 0, 0, 2) }).Single();
            doc.Objects.AddPoint(new Point3d(1, 2, 0));
            doc.Strings.SetString("Fit", "1");

            // Curves come back as (curve, id) pairs in the order they were added; the point object
            // is not among them.
            Assert.Equal(new[] { (wall, 1.0), (baked, 2.0) }, DocUtils.GetCurvesDoc(doc).Select(c => (c.Item2, c.Item1.GetLength())));
            Assert.Equal(new Point3d(1, 2, 0), DocUtils.GetPointsDoc(doc).Single());
            Assert.Equal(new[] { "Walls", "Default" }, new[] { wall, baked }.Select(DocUtils.LayerNameObject));
            Assert.Equal(walls, DocUtils.FindLayerIndex(doc, "Walls"));
            // A missing key gives the supplied fallback.
            Assert.Equal(new[] { "1", "none" }, new[] { "Fit", "Firm" }.Select(k => DocUtils.TryReadDocStringValue(doc.Strings, k, "none")));
        }

        [Fact]
        public void Thicken_GivesClosedOutlinesCoveringEverySegment()
        {
            var box = RhinoGeometry.Thicken(P(0, 0, 4, 0), 0.2).Single().GetBoundingBox(true);
            // A single 4-long segment thickened by 0.2 gives one 4 by 0.2 outline; rounding
            // absorbs floating-point noise.
            Assert.Equal(new[] { 4, 0.2 }, box.Dimensions().Take(2).Select(d => Math.Round(d, 6)));

            var walls = new[]
            {
                (P(0, 0, 4, 0), 1),
                (P(0, 0, 4, 0, 4, 3), 1),
                (P(0, 0, 4, 0, 4, 4, 0, 4, 0, 0), 4),
                (P(0, 0, 4, 0, 4, 2, 2, 2, 2, -2), 5)
            };
            // Each centreline has a fixed outline count and every outline is closed. The areas add
            // up to 0.2 times the centreline length, for example 0.2 × 16 = 3.2 for the square and
            // 0.2 × 12 = 2.4 for the last shape.
            foreach (var (centreline, count) in walls)
            {
                var outlines = centreline.Thicken(0.2);
                Assert.Equal(count, outlines.Length);
                Assert.All(outlines, o => Assert.True(o.IsClosed));
                Assert.Equal(0.2 * centreline.GetLength(), outlines.Sum(o => AreaMassProperties.Compute(o).Area), 6);
            }
        }

        [Fact]
        public void SegmentBasedDifference_SplitsLineAtOverlappingCutter()
        {
            // The cutter overlaps the line from x = 2 to 4. The part outside it, 0 to 2, is the
            // difference, and the shared part, 2 to 4, is the intersection.
            var (difference, intersection) = RhinoGeometry.SegmentBasedDifference(P(0, 0, 4, 0), new[] { P(2, 0, 6, 0) });
            Assert.Equal((0.0, 2.0), (difference.Single().PointAtStart.X, difference.Single().PointAtEnd.X));
            Assert.Equal((2.0, 4.0), (intersection.Single().PointAtStart.X, intersection.Single().PointAtEnd.X));
        }

        [Fact]
        public void PolylineChecks_SelfIntersectionAlignmentDuplicates()
        {
            var square = P(0, 0, 4, 0, 4, 4, 0, 4, 0, 0);
            // A bow-tie whose edges from (0, 0) to (4, 4) and from (4, 0) to (0, 4) cross at (2,
            // 2).
            Assert.True(P(0, 0, 4, 4, 4, 0, 0, 4, 0, 0).IsSelfIntersecting());
            Assert.False(square.IsSelfIntersecting());
            Assert.True(square.IsAxisAligned());
            Assert.False(P(2, 0, 4, 2, 2, 4, 0, 2, 2, 0).IsAxisAligned());

            // The repeated vertex (4, 0) is removed and the curve stays closed, leaving the same
            // vertices as the plain square.
            var cleaned = P(0, 0, 4, 0, 4, 0, 4, 4, 0, 4, 0, 0).RemoveDuplicatePoints();
            Assert.True(cleaned.IsClosed);
            Assert.Equal(RhinoGeometry.PolylinePoints(square), RhinoGeometry.PolylinePoints(cleaned));
        }

        [Fact]
        public void RemoveAndClear_LayersObjectsAndHouseGanStrings()
        {
            // Puts one curve on each of three new layers, A, B and C.
            var ids = new[] { "A", "B", "C" }
                .Select(n => doc.Objects.AddCurve(P(0, 0, 1, 0), new ObjectAttributes { LayerIndex = doc.Layers.Add(new Layer { Name = n }) }))
                .ToList();
            DocUtils.RemoveObjectsLayers(doc, new[] { "A", "C" });
            // Only the curve on layer B remains.
            Assert.Equal(new[] { ids[1] }, doc.Objects.Select(o => o.Id));

            // DeleteAllObjects works on the active document. It removes the curve on the locked
            // layer B as well and leaves that layer unlocked.
            DocUtils.LockLayer("B");
            Assert.True(DocUtils.DeleteAllObjects());
            Assert.Empty(doc.Objects);
            Assert.False(doc.Layers.FindName("B").IsLocked);

            // Only Firm, Train and Fit are cleared; a key outside that set keeps its value.
            var keys = new[] { "Firm", "Train", "Fit", "Other" };
            keys.ToList().ForEach(k => doc.Strings.SetString(k, "x"));
            Assert.True(DocUtils.ClearDocString());
            Assert.Equal(new[] { null, null, null, "x" }, keys.Select(doc.Strings.GetValue));
        }

        [Fact]
        public void SelectSegmentsCurve_ReturnsPickedSegmentsAndRemovesThem()
        {
            var other = doc.Objects.AddCurve(P(9, 9, 9, 10));
            var curve = P(0, 0, 4, 0, 4, 4, 0, 4);
            // Returns the curve's segments in order; afterwards only the unrelated curve is left
            // in the document.
            var picked = DocUtils.SelectSegmentsCurve(doc, curve, "Pick").ToList();
            Assert.Equal(curve.DuplicateSegments().Select(s => (s.PointAtStart, s.PointAtEnd)), picked.Select(s => (s.PointAtStart, s.PointAtEnd)));
            Assert.Equal(new[] { other }, doc.Objects.Select(o => o.Id));
        }

        [Fact]
        public void CommandLine_EscapesQuotesInImportAndExportPaths()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Standard output is redirected to read the command text the calls write; the finally
            // block restores it even if a call throws.
            Console.SetOut(output);
            try
            {
                Assert.True(DocUtils.ImportFile(@"C:\plans\my ""a"".3dm"));
                DocUtils.ExportBlock("Bed", @"C:\b"".3dm");
            }
            finally
            {
                Console.SetOut(console);
            }
            // Inner double quotes are escaped with a backslash, and each path is wrapped in
            // quotes.
            var expected = new[] { @"-_Import ""C:\plans\my \""a\"".3dm"" _Enter _Enter", @"-_BlockManager _Export ""Bed"" ""C:\b\"".3dm"" _Enter" };
            Assert.Equal(expected, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}

/*
 * Checks the conversion between Rhino geometry in document units and integer millimetre points of
 * the Clipper library, and the validation of a user-drawn boundary. A Conversion given a boundary
 * measures points from that boundary's bounding-box corner; without one it only scales. The
 * rectangles are drawn clockwise so that the tests can see the orientation being made
 * counter-clockwise.
 */
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace RhinoUtils.Tests
{
    public class ConversionTests
    {
        private static Curve Rectangle(double x0, double y0, double x1, double y1, double z = 0)
        {
            // drawn clockwise, as a user may draw it
            return new PolylineCurve(new[] { new Point3d(x0, y0, z), new Point3d(x0, y1, z), new Point3d(x1, y1, z), new Point3d(x1, y0, z), new Point3d(x0, y0, z) });
        }

        private static InputUser Input(Curve boundary)
        {
            return new InputUser(false, UnitSystem.Meters) { Boundary = boundary };
        }

        [Fact]
        public void BoundaryInMetresAndMillimetresGivesTheSameCounterClockwisePolygon()
        {
            // The same room in both units, 2 to 12 by 3 to 11 in metres, must give identical
            // millimetre polygons.
            var metres = new ConvertInput(Input(Rectangle(2, 3, 12, 11)), UnitSystem.Meters);
            var millimetres = new ConvertInput(Input(Rectangle(2000, 3000, 12000, 11000)), UnitSystem.Millimeters);

            // The corner (2, 3) m becomes the origin, and the clockwise input comes out
            // counter-clockwise as 10000 by 8000 mm.
            var expected = new[] { new IntPoint(0, 0), new IntPoint(10000, 0), new IntPoint(10000, 8000), new IntPoint(0, 8000) };
            // The output's start vertex is not fixed, so the list is rotated to begin at (0, 0)
            // before the order is compared.
            Assert.Equal(expected, metres.Boundary.Points.SkipWhile(p => p != expected[0]).Concat(metres.Boundary.Points.TakeWhile(p => p != expected[0])));
            Assert.Equal(metres.Boundary.Points, millimetres.Boundary.Points);

            // The float variant gives the same coordinates as the integer one.
            var boundary = new ConvertInputFloat(Input(Rectangle(2, 3, 12, 11)), UnitSystem.Meters).Boundary;
            Assert.Equal(metres.Boundary.Points.Select(p => (double)p.X), boundary.Points.Select(p => p.X));
        }

        [Fact]
        public void PointsAndTextConvertWithRotationAndBack()
        {
            // Points are taken relative to the boundary corner (2, 3) and then turned by the 0.3
            // rad rotation.
            var conversion = new Conversion(UnitSystem.Meters, Rectangle(2, 3, 12, 11)) { Rotation = 0.3 };
            var point = new Point3d(5.5, 7.25, 0);
            var intPoint = conversion.RhinoPointToIntPoint(point);
            // (3500, 4250) mm from the box corner, turned 0.3 rad counter-clockwise
            Assert.Equal(new IntPoint(2088, 5095), intPoint);
            // Rounding to whole millimetres (2087.7 becomes 2088, 5094.5 becomes 5095) leaves an
            // error under 1 mm, hence the 0.001 m tolerance on the way back.
            Assert.True(conversion.IntPointToRhinoPoint(intPoint).DistanceTo(point) < 0.001);
            var outline = Rectangle(2, 3, 12, 11);
            var back = conversion.PolygonToCurve(conversion.CurveToPolygon2D(outline));
            // Zip pairs the vertices in order, so the round trip must keep both the positions and
            // the starting vertex.
            Assert.All(outline.Points().Zip(back.Points()), pair => Assert.True(pair.First.DistanceTo(pair.Second) < 1e-9));

            var doc = RhinoDoc.CreateHeadless(null);
            var id = doc.Objects.AddText(new TextEntity { Plane = new Plane(new Point3d(4, 5, 0), Vector3d.ZAxis), PlainText = "Bath" });
            // Without a boundary the conversion only scales, so the text plane origin (4, 5) m
            // lands at (4000, 5000) mm.
            var label = new Conversion(UnitSystem.Meters).TextObjectToTextLabel((TextObject)doc.Objects.FindId(id));
            Assert.Equal("Bath", label.Text);
            Assert.Equal((4000L, 5000L), (label.InsertPoint.X, label.InsertPoint.Y));
        }

        [Fact]
        public void PolygonsBecomeCappedExtrusionsFromTheirStart()
        {
            var conversion = new Conversion(UnitSystem.Meters);
            var polygon = conversion.CurveToPolygon(Rectangle(0, 0, 2, 1));
            // The box spans z from 2.05 m to 2.6 m, so 2050 mm is the base height and 550 mm the
            // extrusion depth above it.
            var brep = conversion.PolygonsToCappedExtrusions(new[] { polygon }, 550, 2050).Single();
            var box = brep.GetBoundingBox(true);
            Assert.True(box.Min.DistanceTo(new Point3d(0, 0, 2.05)) < 1e-9);
            Assert.True(box.Max.DistanceTo(new Point3d(2, 1, 2.6)) < 1e-9);

            var back = conversion.PFPolygonToCurve(polygon);
            Assert.True(back.IsClosed);
            // The 2 by 1 m polygon comes back as a closed curve in metres with area 2.
            Assert.Equal(2, AreaMassProperties.Compute(back).Area, 6);
        }

        [Fact]
        public void ConvertInputTakesTheEntranceOnlyWhenSetAndExplodesEntranceCurves()
        {
            var input = Input(Rectangle(0, 0, 10, 8));
            input.EntranceCurves = new List<Curve> { new PolylineCurve(new[] { new Point3d(0, 1, 0), new Point3d(0, 3, 0), new Point3d(2, 3, 0) }) };
            var withoutEntrance = new ConvertInput(input, UnitSystem.Meters);
            // Entrance curves alone give no entrance point; EntrancePoints stays empty until
            // Entrance is set.
            Assert.Empty(withoutEntrance.EntrancePoints);
            // The two-segment polyline is split into one line per segment, in millimetres. The
            // boundary corner is at the origin, so no offset appears.
            Assert.Equal(new[] { (0L, 1000L, 0L, 3000L), (0L, 3000L, 2000L, 3000L) },
                withoutEntrance.EntranceLines.Select(l => (l.Points[0].X, l.Points[0].Y, l.Points[1].X, l.Points[1].Y)));

            input.Entrance = new Point3d(0, 4, 0);
            // The same input object is changed and converted again; the entrance lines are still
            // produced next to the new point.
            var withEntrance = new ConvertInput(input, UnitSystem.Meters);
            Assert.Equal((0L, 4000L), (withEntrance.EntrancePoints.Single().X, withEntrance.EntrancePoints.Single().Y));
            var floatInput = new ConvertInputFloat(input, UnitSystem.Meters);
            Assert.Equal(4000, floatInput.EntrancePoints.Single().Y);
            Assert.Equal(2, floatInput.EntranceLines.Count);
        }

        [Fact]
        public void ValidateBoundaryRefusesEachFaultWithItsOwnMessage()
        {
            // Returns null for an accepted boundary and the refusal message otherwise, so each
            // assertion checks a single rule.
            string Refusal(Curve boundary, bool axisAligned = false, bool size = false)
            {
                var result = Input(boundary).ValidateBoundary(axisAligned, size);
                return result.Item1 ? null : result.Item2;
            }

            // A diamond with diagonal edges, a square with a spike from (0, 2) to (1, -1) that
            // crosses its bottom edge, and a rectangle with one corner at z = 1.
            var rotated = new PolylineCurve(new[] { new Point3d(5, 0, 0), new Point3d(10, 5, 0), new Point3d(5, 10, 0), new Point3d(0, 5, 0), new Point3d(5, 0, 0) });
            var crossing = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(0, 10, 0), new Point3d(0, 2, 0), new Point3d(1, -1, 0), new Point3d(0, 0, 0) });
            var tilted = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 8, 1), new Point3d(0, 8, 0), new Point3d(0, 0, 0) });

            Assert.Equal(Tuple(true, null), Input(Rectangle(0, 0, 10, 8)).ValidateBoundary(true, true));
            Assert.Equal("Boundary is null", Refusal(null));
            Assert.Equal("Boundary should be on the XY plane.", Refusal(tilted));
            Assert.Equal("The boundary should be axis aligned.", Refusal(rotated, axisAligned: true));
            // The diamond passes when the axis-aligned check is off.
            Assert.Null(Refusal(rotated));
            // 3 by 3 m is 9 m², under the lower limit; the next line's 20 by 20 m is 400 m², over
            // the upper one.
            Assert.Equal("Area boundary should be larger than 10 square meters", Refusal(Rectangle(0, 0, 3, 3)));
            Assert.Equal("Area boundary should be smaller than 250 square meters", Refusal(Rectangle(0, 0, 20, 20)));
            Assert.Equal("Boundary cannot be self-intersecting.", Refusal(crossing));
            // 20 by 5 m has an allowed area of 100 m² but is 20 m wide, so only the size check
            // refuses it.
            Assert.Equal("For Generate, the boundary cannot be wider or taller than 19.000 millimeters.", Refusal(Rectangle(0, 0, 20, 5), size: true));
            Assert.Null(Refusal(Rectangle(0, 0, 20, 5)));
        }

        /// <summary>
        /// Fully qualified because this method's own name hides the System.Tuple type inside the
        /// class.
        /// </summary>
        private static System.Tuple<bool, string> Tuple(bool valid, string message)
        {
            return System.Tuple.Create(valid, message);
        }
    }
}

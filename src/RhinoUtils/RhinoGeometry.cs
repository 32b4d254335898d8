using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.DocObjects;
using Utils;
using PluginUtils.ErrorLogging;

namespace RhinoUtils
{
    public static class RhinoGeometry
    {
        public static Rhino.Geometry.Plane XYPlane = new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(0, 0, 0), new Rhino.Geometry.Vector3d(0, 0, 1));
        public static Rhino.Geometry.Plane YZPlane = new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(0, 0, 0), new Rhino.Geometry.Vector3d(1, 0, 0));
        private static Rhino.Geometry.Vector3d vectorY = new Rhino.Geometry.Vector3d(0, 1, 0);

        // Thicken widths of wall centerlines
        public static Curve[] Thicken(this Curve curve, double width)
        {
            var halfWidth = width / 2;
            if (curve.IsClosed)
            {
                var subCurves = curve.SafeDuplicateSegments();
                var endpoints = subCurves.Select(segment => segment.PointAtNormalizedLength(0.5)).ToArray();
                var mynewpolys = new List<PolylineCurve>();
                for (int i = 0; i < endpoints.Length; i++)
                {
                    mynewpolys.Add(new PolylineCurve(new[] { endpoints[i], subCurves[i].PointAtEnd, Utils.Common.Next(endpoints, i) }));
                }

                var tex = ThickenNonClosedCurves(mynewpolys, halfWidth);
                return tex;
            }
            else // determine if the curve intersects itself
            {
                var xs = Rhino.Geometry.Intersect.Intersection.CurveSelf(curve, 0.01);

                if (xs.Count == 0)
                    return ThickenNonClosedCurve(curve, halfWidth);
                var subCurves = curve.SafeDuplicateSegments();
                var endpoints = subCurves.Select(segment => segment.PointAtNormalizedLength(0.5)).ToArray();
                var mynewpolys = new List<PolylineCurve>();
                mynewpolys.Add(new PolylineCurve((new[] { curve.PointAtStart, endpoints[0] })));
                for (int i = 0; i < endpoints.Length-1; i++)
                {
                    mynewpolys.Add(new PolylineCurve(new[] { endpoints[i], subCurves[i].PointAtEnd, Utils.Common.Next(endpoints, i) }));
                }

                mynewpolys.Add(new PolylineCurve((new[] { endpoints.Last(), curve.PointAtEnd })));

                var tex = ThickenNonClosedCurves(mynewpolys, halfWidth);
                return tex;
            }
        }

        private static Curve[] ThickenNonClosedCurves(IEnumerable<PolylineCurve> polys, double halfWidth)
        {
            var curves = new List<Curve>();
            foreach (var poly in polys)
            {
                curves.AddRange(ThickenNonClosedCurve(poly, halfWidth));
            }
            return curves.ToArray();
        }

        public static Curve[] ThickenNonClosedCurve(Curve curve, double halfWidth)
        {
            var offsetCurve1 = curve.Offset(XYPlane, halfWidth, 0.01, CurveOffsetCornerStyle.Sharp);
            var offsetCurve2 = curve.Offset(XYPlane, -halfWidth, 0.01, CurveOffsetCornerStyle.Sharp);
            var joinCurve1 = new LineCurve(offsetCurve2[0].PointAtStart, offsetCurve1[0].PointAtStart);
            var joinCurve2 = new LineCurve(offsetCurve1[0].PointAtEnd, offsetCurve2[0].PointAtEnd);

            return Curve.JoinCurves(new Curve[] { offsetCurve1[0], offsetCurve2[0], joinCurve1, joinCurve2 });
        }

        public static Curve ThickenNonClosedCurveByOffset(Curve curve, double width)
        {
            var offsetCurve1 = curve.Offset(XYPlane, width, 0.01, CurveOffsetCornerStyle.Sharp);
            var joinCurve1 = new LineCurve(curve.PointAtEnd, offsetCurve1[0].PointAtEnd);
            var joinCurve2 = new LineCurve(curve.PointAtStart, offsetCurve1[0].PointAtStart);
            return Curve.JoinCurves(new Curve[] { offsetCurve1[0], curve, joinCurve2, joinCurve1 })[0];
        }

        public static IEnumerable<Curve> ThickenCurves(IEnumerable<Curve> polylines, double width)
        {
            foreach (var polyline in polylines)
            {
                var ells = polyline.Thicken(width);
                foreach (var ell in ells)
                {
                    yield return ell;
                }
            }
        }

        // Return individual translation, rotation and reflection for Rhino plan.
        // This is necessary because Rhino does not allow A blockDefinition to be rotated twice,
        // so each rotated block in the TorbeFen-Rhino plan is a separate definition except
        // for the first of its kind.
        public static void GetDeconstructedTransform(this InstanceObject blockInstance, out Vector3d translation, out double angle, out bool reflection)
        {
            Transform iXform = blockInstance.InstanceXform;
            // default decompositions - All around Z
            Vector3d t;
            Transform transform;
            iXform.DecomposeRigid(out t, out transform, 0.01);

            // The problem with default decompositions is that Rotation and Mirror are not mutually
            // exclusive in Rhino (the default decomposition prioritizes rotation whereas MirrorRhino
            // first mirrors and then rotates). Therefore we have to find the main axis of the new
            // rotated block instance to determine the angle of rotation.

            var n = new Vector3d(0, 1, 0);
            n.Transform(transform);
            var rotation = Vector3d.VectorAngle(vectorY, n, XYPlane);
            // Determinant is negative only if MIRROR operator is present.
            // We always rotate before mirroring if both has to be done.
            var mirror = (iXform.Determinant < 0);

            translation = t;
            angle = rotation;
            reflection = mirror;
        }

        #region Cutting and Intersection

        public static Tuple<List<Curve>, List<Curve>> SegmentBasedDifference(IEnumerable<Curve> curves, IEnumerable<Curve> cutters)
        {
            var differences = new List<Curve>();
            var intersections = new List<Curve>();

            foreach (var curve in curves)
            {
                /* Create individual segments for each intersecting curve.
                 * This allows preservation of geometry which is not cut or intersected.
                 * This is useful for exclusive intersections. */
                var res = SegmentBasedDifference(curve, cutters);
                differences.AddRange(res.Item1);
                intersections.AddRange(res.Item2);
            }
            return Tuple.Create(differences, intersections);
        }

        public static Tuple<List<Curve>, List<Curve>> SegmentBasedDifference(Curve curve, IEnumerable<Curve> cutters)
        {
            var splitCurves = SplitByIntersections(curve, cutters);
            var differences = new List<Curve>();
            var intersections = new List<Curve>();

            foreach (var split in splitCurves)
            {
                if (cutters.Any(cutter => cutter.Touches(split.MidPoint())))
                {
                    intersections.Add(split);
                }
                else
                {
                    differences.Add(split);
                }
            }
            return Tuple.Create(differences, intersections);
        }

        /// <summary>
        /// Returns true iff the sum of the curve contained in at least one curve of others is larger than 0. If others is empty this returns false.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="others"></param>
        /// <returns></returns>
        public static bool SegmentBasedIntersectionBool(Curve curve, IEnumerable<Curve> others)
        {
            var segmentedIntersection = SegmentBasedIntersection(curve, others);
            if (segmentedIntersection.Any())
            {
                return segmentedIntersection.Sum(l => l.GetLength()) > 0.00001;
            }
            return false;
        }

        /// <summary>
        /// Returns all segments which overlap with at least one of the curves given in others.
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="others"></param>
        /// <returns></returns>
        public static IEnumerable<Curve> SegmentBasedIntersection(Curve curve, IEnumerable<Curve> others)
        {
            var splitCurves = SplitByIntersections(curve, others);

            foreach (var split in splitCurves)
            {
                if (others.Any(other => other.Touches(split.MidPoint())))
                {
                    yield return split;
                }
            }
        }

        private static Curve[] SplitByIntersections(Curve curve, IEnumerable<Curve> cutters)
        {
            var cutterSegments = cutters.SelectMany(cutter => cutter.SafeDuplicateSegments());

            //Find parameters of end points on cutter segments. We need to split into many parts to also include small segments
            var intersectionKnots = new List<double>();
            foreach (var segment in cutterSegments)
            {
                foreach (var point in segment.EndPoints())
                {
                    curve.ClosestPoint(point, out var parameter);
                    if (point.DistanceTo(curve.PointAt(parameter)) < 0.01)
                    {
                        intersectionKnots.Add(parameter);
                    }
                }
            }

            //Find parameters of corners of the curve which are touched
            foreach (var point in curve.Points())
            {
                if (cutters.Any(cutter => cutter.TouchesNonPoint(point)))
                {
                    curve.ClosestPoint(point, out var parameter);
                    intersectionKnots.Add(parameter);
                }
            }

            return curve.SplitIfPossible(intersectionKnots);
        }

        public static IEnumerable<Curve> CreateBooleanDifference(IEnumerable<Curve> curves, IEnumerable<Curve> cutters)
        {
            foreach (var curve in curves)
            {
                var res = Curve.CreateBooleanDifference(curve, cutters);
                foreach (var l in res)
                {
                    yield return l;
                }
            }
        }

        #endregion

        #region Polyline

        public static Point3d[] PolylinePoints(Curve curve)
        {
            var subCurves = curve.SafeDuplicateSegments();
            var points = new Point3d[subCurves.Length + 1];
            for (int i = 0; i < subCurves.Length; i++)
            {
                points[i] = subCurves[i].PointAtStart;
            }
            points[points.Length - 1] = curve.PointAtEnd;

            return points;
        }

        public static Polyline ToPolyline(this Curve curve)
        {
            return new Polyline(PolylinePoints(curve));
        }

        /// <summary>
        /// Yields all points of the given curve, excluding the Endpoint.
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        public static IEnumerable<Point3d> PolygonPoints(Curve curve)
        {
            var subCurves = curve.SafeDuplicateSegments();
            return subCurves.Select(segment => segment.PointAtStart);
        }

        public static Curve[] SafeCurveCreateBooleanUnion(IEnumerable<Curve> curves)
        {
            return Curve.CreateBooleanUnion(curves.ToList(), 0.01);
        }

        #endregion

        #region Geometry Creation

        public static BoundingBox CreateBoundingBox(IEnumerable<GeometryBase> geometries)
        {
            return CreateBoundingBox(geometries.Select(g => g.GetBoundingBox(false)));
        }

        public static BoundingBox CreateBoundingBox(IEnumerable<BoundingBox> boundingBoxes)
        {
            var box = BoundingBox.Unset;
            foreach (var b in boundingBoxes)
            {
                box.Union(b);
            }
            return box;
        }

        public static bool IsFlat(this BoundingBox bb)
        {
            return (bb.Max.Z - bb.Min.Z).AlmostEqualsZero();
        }

        public static IEnumerable<T> FilterByGeometryType<T>(IEnumerable<GeometryBase> geometries) where T : GeometryBase
        {
            return geometries.Where(g => g is T).Select(g => g as T);
        }

        /// <summary>
        /// Returns the closest point on the closest curve.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="curves"></param>
        /// <returns></returns>
        public static Point3d ClosestPointCurves(Point3d point, IEnumerable<Curve> curves)
        {
            var closestDist = double.MaxValue;
            Point3d closestPoint = new Point3d();
            foreach (var curve in curves)
            {
                var closestPointOnCurve = curve.ClosestPoint(point);
                var currentDistance = closestPointOnCurve.DistanceTo(point);
                if (currentDistance < closestDist)
                {
                    closestDist = currentDistance;
                    closestPoint = closestPointOnCurve;
                }
            }
            return closestPoint;
        }

        public static Curve ToRectangle(this Point3d point, double width, double height)
        {
            // Define the plane where the rectangle lies
            Plane plane = new Plane(new Point3d(point.X - width / 2, point.Y - height / 2, point.Z), Vector3d.ZAxis);

            // Create the rectangle
            Rectangle3d rectangle = new Rectangle3d(plane, width, height);

            // Convert to NurbsCurve
            return rectangle.ToNurbsCurve();
        }

        #endregion
    }
}

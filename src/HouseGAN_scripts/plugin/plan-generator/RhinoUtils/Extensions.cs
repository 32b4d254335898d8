/*
 * Extension methods on RhinoCommon geometry for the plan generator: extracting vertices from
 * curves, checking axis alignment, flatness, touching and self-intersection, splitting curves,
 * resampling curved edges into polylines, and small conversions between lines, vectors and arrays.
 * Most vertex and alignment methods go through SafeDuplicateSegments, which falls back to the
 * whole curve when there are no separate segments, so they always see at least one segment.
 * OnXYPlane, IsSelfIntersecting and ToStraightEdged call DuplicateSegments directly and handle an
 * empty result on their own. The explicit tolerances are fixed constants such as 1e-4 and 1e-2,
 * independent of the document's units.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace RhinoUtils
{
    public static class Extensions
    {
        #region Rhino manipulation
        /// <summary>
        /// Multiplies by length divided by the current length: (3,4,0) with length 10 gives scale 2
        /// and (6,8,0). A zero vector divides by zero and gives non-finite components. Vector3d is
        /// a struct, so the caller's value is not changed.
        /// </summary>
        public static Vector3d ScaleToAbsoluteLength(this Vector3d vector, double length)
        {
            var rawLength = vector.Length;
            var scale = length / rawLength;
            vector *= scale; 
            return vector;
        }

        /// <summary>
        /// When DuplicateSegments gives no pieces, returns a one-element array holding the original
        /// curve itself, so callers can always index segment 0.
        /// </summary>
        public static Curve[] SafeDuplicateSegments(this Curve curve)
        {
            var result = curve.DuplicateSegments();
            // Handle duplicate segments failure
            if (result.Length == 0)
                result = new Curve[] { curve };
            return result;
        }
        #endregion

        #region HouseGAN functions
        public static double[] GetPointLocation(this Point3d point)
        {
            return new double[3] { point.X, point.Y, point.Z };
        }

        /// <summary>
        /// One start point per segment; for a closed curve the closing point is not repeated.
        /// </summary>
        public static Point3d[] GetPointSegmentStarts(this Curve curve)
        {
            return curve.SafeDuplicateSegments().Select(s => s.PointAtStart).ToArray();
        }

        /// <summary>
        /// Only each segment's end points are checked, so a curved segment whose ends share X or Y
        /// still passes; a segment passes when its X values or its Y values agree under
        /// EqualDoubles.
        /// </summary>
        public static bool IsAxisAligned(this Curve curve)
        {
            return curve.SafeDuplicateSegments().All(s => IsAxisAligned(s.PointAtStart, s.PointAtEnd));
        }

        static bool IsAxisAligned(Point3d pointAtStart, Point3d pointAtEnd)
        {
            return pointAtStart.X.EqualDoubles(pointAtEnd.X) || pointAtStart.Y.EqualDoubles(pointAtEnd.Y);
        }

        public static double CPDistance(this Curve curve, Point3d point)
        {
            return curve.ClosestPoint(point).DistanceTo(point); 
        }

        /// <summary>
        /// Evaluates the parameter t found by Curve.ClosestPoint; CPDistance's one-argument call
        /// reaches this method.
        /// </summary>
        public static Point3d ClosestPoint(this Curve curve, Point3d point)
        {
            curve.ClosestPoint(point, out double t);
            var point_on_facade = curve.PointAt(t);
            return point_on_facade;
        }

        /// <summary>
        /// The 1e-4 limit is absolute, in document units.
        /// </summary>
        public static bool Touches(this Curve curve, Point3d point)
        {
            var distance = curve.CPDistance(point);
            return distance < 1e-4;
        }

        /// <summary>
        /// Compares only the segments' start Z values: diff_z_max ends as the smallest and
        /// diff_z_min as the largest, and the curve passes when they differ by less than 1e-4. This
        /// tests flatness at any height, e.g. all Z = 5 passes. With no segments the loop never
        /// runs and MinValue minus MaxValue is negative infinity, so the result is true.
        /// </summary>
        public static bool OnXYPlane(this Curve curve)      
        {
            double diff_z_max = double.MaxValue;
            double diff_z_min = double.MinValue;

            foreach (var segment in curve.DuplicateSegments())
            {
                var z_point = segment.PointAtStart.Z;
                diff_z_max = Math.Min(z_point, diff_z_max);
                diff_z_min = Math.Max(z_point, diff_z_min);
            }
            
            return diff_z_min - diff_z_max < 1e-4;
        }

        /// <summary>
        /// Tests each segment against every non-adjacent one: for segment i, j covers n-3 offsets,
        /// giving indices i+2 to i+n-2 modulo n, which skips i and both neighbours. With fewer than
        /// four segments nothing is tested and the result is false. Each pair is tested twice, once
        /// from each side.
        /// </summary>
        public static bool IsSelfIntersecting(this Curve curve)
        {
            var segments = curve.DuplicateSegments();
            for(int i = 0; i < segments.Length; i++)
            {
                int n_next = segments.Length - 3;
                for(int j = 0; j < n_next; j++)
                {
                    int index = (i + 2 + j) % segments.Length;
                    var intersections_ij = Rhino.Geometry.Intersect.Intersection.CurveCurve(segments[i], segments[index], 1e-3, 0.0);
                    if(intersections_ij != null)
                    {
                        foreach (var intersection in intersections_ij)
                        {
                            var intersectionpoint = intersection.PointA;
                            double dist_source_i = intersectionpoint.DistanceTo(segments[i].PointAtStart);
                            double dist_dest_i = intersectionpoint.DistanceTo(segments[i].PointAtEnd);
                            double dist_intersectionpoint_j = intersectionpoint.DistanceTo(segments[index].PointAtStart);
                            double dist_intersectionpoint_k = intersectionpoint.DistanceTo(segments[index].PointAtEnd);
                            // A hit counts only when it lies more than 0.1 from the nearest end of
                            // at least one of the two segments, so segments that merely touch end
                            // to end are ignored.
                            if (Math.Max(Math.Min(dist_source_i, dist_dest_i), Math.Min(dist_intersectionpoint_j, dist_intersectionpoint_k)) > 0.1)
                                return true;
                        }
                    }
                    
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike Points, this always appends the last end point, so n segments give n+1 points and
        /// a closed curve repeats its first point at the end.
        /// </summary>
        public static Point3d[] PolylinePoints(this Curve curve)
        {
            var segments = curve.SafeDuplicateSegments();
            var points = new Point3d[segments.Length + 1];
            for (int i = 0; i< segments.Length; i++)
            {
                var segment = segments[i];
                points[i] = segment.PointAtStart;
            }
            points[points.Length - 1] = segments[segments.Length - 1].PointAtEnd;
            return points;
        }
        #endregion

        /// <summary>
        /// Keeps straight segments as single edges and replaces each curved one by 100 straight
        /// pieces; the output is always closed by repeating the first point, even for an open
        /// input.
        /// </summary>
        public static Curve ToStraightEdged(this Curve curve)
        {
            var result = new List<Point3d>();
            var segments = curve.DuplicateSegments();
            if(segments.Length == 0)
            {
                // A curve without segments is sampled as a whole: 101 parameters including both
                // ends, minus the last so the closing point is not doubled.
                var ts = curve.DivideByCount(100, true);
                ts.RemoveLast();
                result = ts.Select(t => curve.PointAt(t)).ToList(); 
            }
            else
            {
                for (int i = 0; i < segments.Length; i++)
                {
                    var segment = segments[i];
                    if (segment.IsLinear())
                    {
                        // A linear segment contributes only its start, because its end is the next
                        // segment's start.
                        result.Add(segment.PointAtStart);
                        continue;
                    }
                    var ts = segment.DivideByCount(100, true);
                    // Stops one short, so each curved segment adds 100 points and leaves its end
                    // to the next segment.
                    for(int j = 0; j < ts.Length - 1; j++)
                    {
                        result.Add(segment.PointAt(ts[j]));
                    }
                }
            }
            result.Add(result.First());
            return new PolylineCurve(result);
        }

        /// <summary>
        /// Extents along X, Y and Z, in that order.
        /// </summary>
        public static double[] Dimensions(this BoundingBox boundingBox)
        {
            var min = boundingBox.Min;
            var max = boundingBox.Max;
            return new double[3] { max.X - min.X, max.Y - min.Y, max.Z - min.Z };
        }

        /// <summary>
        /// With no parameters Split is skipped and the curve itself is returned alone.
        /// </summary>
        public static Curve[] SplitIfPossible(this Curve curve, IEnumerable<double> ts)
        {
            if (ts.Any())
                return curve.Split(ts);
            return new Curve[] { curve };
        }

        public static Point3d[] EndPoints(this Curve curve)
        {
            return new Point3d[2] { curve.PointAtStart, curve.PointAtEnd };
        }

        /// <summary>
        /// Evaluates at half the arc length, not at the middle of the parameter domain.
        /// </summary>
        public static Point3d MidPoint(this Curve curve)
        {
            return curve.PointAtNormalizedLength(0.5);
        }

        /// <summary>
        /// A closed curve omits its repeated closing point and an open one adds its end: a closed
        /// rectangle gives 4 points, as does an open polyline of three segments.
        /// </summary>
        public static Point3d[] Points(this Curve curve)
        {
            var points = curve.SafeDuplicateSegments().Select(segment => segment.PointAtStart);
            if (curve.IsClosed)
                return points.ToArray();
            var resultPoints = points.ToList();
            resultPoints.Add(curve.PointAtEnd);
            return resultPoints.ToArray();
        }

        /// <summary>
        /// Min over bools is true only when every vertex is more than 1e-5 away, because false
        /// sorts before true; the point must lie on the curve but not at a vertex.
        /// </summary>
        public static bool TouchesNonPoint(this Curve curve, Point3d point)
        {
            return curve.Touches(point) && curve.Points().Min(p => p.DistanceTo(point) > 1e-5);
        }

        /// <summary>
        /// Reverses the curve in place; anything not reported as clockwise is left unchanged.
        /// </summary>
        public static void MakeCCW(this Curve curve)
        {
            if(curve.ClosedCurveOrientation() == CurveOrientation.Clockwise)
            {
                curve.Reverse();
            }
        }
        
        public static Line ToLine(this Curve curve)
        {
            return new Line(curve.PointAtStart, curve.PointAtEnd);
        }

        public static Curve[] SplitWithLine(this Curve curve, Line line)
        {
            var intersections = Rhino.Geometry.Intersect.Intersection.CurveLine(curve, line, 0.001, 0.001);
            // The split parameters are taken on the curve; with no intersections the curve is
            // returned alone.
            var ts = intersections.Select(intersection => intersection.ParameterA);
            if (ts.Any())
                return curve.Split(ts);
            return new Curve[] { curve };
        }
        public static Vector3d ToVector(this Line line)
        {
            return line.To - line.From;
        }

        /// <summary>
        /// Each point is compared with the last kept point and dropped when every coordinate is
        /// within 1e-2: (0,0,0), (0.005,0,0), (1,0,0) keeps the first and third. For a closed
        /// polyline Points omits the closing point, so the first point is added back at the end.
        /// </summary>
        public static PolylineCurve RemoveDuplicatePoints(this PolylineCurve polyline)
        {
            var points = polyline.Points();
            var finalPoints = new List<Point3d>();
            for ( int i = 0; i < points.Length; i++)
            {
                if (i == 0)
                {
                    finalPoints.Add(points[i]);
                    continue;
                }
                if (!points[i].EpsilonEquals(finalPoints.Last(), 1e-2))
                    finalPoints.Add(points[i]);
            }
            if (polyline.IsClosed)
                finalPoints.Add(finalPoints[0]);
            return new PolylineCurve(finalPoints);
        }

        public static Point3d[] Points(this Line line)
        {
            return new Point3d[2] { line.From, line.To };
        }

        public static bool Touches(this Point3d point, Line line, bool finiteLine)
        {
            // finiteLine chooses between distance to the segment and distance to the infinite
            // line.
            return line.DistanceTo(point, finiteLine).AlmostEqualsZero();
        }

        public static bool Intersects(this Line line, Line other)
        {
            // Both lines become NURBS curves and any intersection or overlap within 0.01 counts.
            var intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(line.ToNurbsCurve(), other.ToNurbsCurve(), 0.01, 0.01);
            return intersections.Any();
        }

        public static bool SharesEndPoint(this Line line, Line other, double epsilon)
        {
            // Compares From with From and To with To only; one line's From matching the other's To
            // does not count.
            return line.From.EpsilonEquals(other.From, epsilon) || line.To.EpsilonEquals(other.To, epsilon);
        }
    }
}

/*
 * Converts between Revit UV coordinates and ClipperLib integer points with one fixed scale factor,
 * and runs Clipper boolean operations on closed polygons. Callers turn UVs into IntPoints, combine
 * polygons with Intersect, Union or Difference, and turn the results back into UVs with PolyToUVs.
 * Each operation builds its own Clipper, so no state is shared between calls.
 */
using ClipperLib;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BIM.CyteTra
{
    internal static class ClipperHelper
    {
        /// <summary>
        /// Clipper works on integer coordinates, so UV values are scaled by this factor and detail
        /// finer than 0.0001 is lost; for example 1.5 becomes 15000.
        /// </summary>
        private static readonly double PrecisionFactor = 10000;
        /// <summary>
        /// Holds the reciprocal so that converting back multiplies rather than divides, e.g. 15000
        /// becomes 1.5.
        /// </summary>
        private static readonly double PrecisionFactorDiv = 1.0 / PrecisionFactor;

        public static IntPoint PointFromDouble(double x, double y)
        {
            return new IntPoint(PrecisionFactor * x, PrecisionFactor * y);
        }

        public static IntPoint PointFromUV(UV uv)
        {
            return new IntPoint(PrecisionFactor * uv.U, PrecisionFactor * uv.V);
        }

        public static UV PointToUV(IntPoint p)
        {
            return new UV(p.X * PrecisionFactorDiv, p.Y * PrecisionFactorDiv);
        }

        public static UV[] PolyToUVs(List<IntPoint> poly)
        {
            return poly.Select(x => PointToUV(x)).ToArray();
        }

        /// <summary>
        /// Flattens all polygons into one array in their order, so the boundaries between polygons
        /// are not kept.
        /// </summary>
        public static UV[] PolyToUVs(List<List<IntPoint>> polys)
        {
            return polys
                .Aggregate(new List<UV>(), (accum, poly) =>
                {
                    accum.AddRange(poly.Select(x => PointToUV(x)));
                    return accum;
                })
                .ToArray();
        }

        public static List<List<IntPoint>> Intersect(List<IntPoint> a, List<IntPoint> b)
        {
            List<List<IntPoint>> result = new List<List<IntPoint>>();
            Clipper clipper = new Clipper();
            clipper.AddPath(a, PolyType.ptSubject, true);
            clipper.AddPath(b, PolyType.ptClip, true);
            // Even-odd filling treats each path on its own, and the result can hold zero, one or
            // several polygons.
            clipper.Execute(ClipType.ctIntersection, result, PolyFillType.pftEvenOdd);
            return result;
        }

        public static List<List<IntPoint>> Union(List<List<IntPoint>> a, List<List<IntPoint>> b)
        {
            List<List<IntPoint>> result = new List<List<IntPoint>>();
            Clipper clipper = new Clipper();
            clipper.AddPaths(a, PolyType.ptSubject, true);
            clipper.AddPaths(b, PolyType.ptClip, true);
            clipper.Execute(ClipType.ctUnion, result, PolyFillType.pftEvenOdd);
            return result;
        }

        public static List<List<IntPoint>> Difference(List<List<IntPoint>> a, List<List<IntPoint>> b)
        {
            List<List<IntPoint>> result = new List<List<IntPoint>>();
            Clipper clipper = new Clipper();
            clipper.AddPaths(a, PolyType.ptSubject, true);
            clipper.AddPaths(b, PolyType.ptClip, true);
            // Keeps the area of a that lies outside b.
            clipper.Execute(ClipType.ctDifference, result, PolyFillType.pftEvenOdd);
            return result;
        }
    }
}

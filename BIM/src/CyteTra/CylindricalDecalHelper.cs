using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;


namespace BIM.CyteTra
{

    internal static class CylindricalDecalHelper
    {
        public static List<IntPoint> GetCylindricalFacePoly(CylindricalFace face)
        {
            // The first two arcs in the outer loop are taken as the top and bottom edges of the
            // cylindrical face.
            Arc[] arcs = face.EdgeLoops.get_Item(0).Cast<Edge>()
                .Select(e => e.AsCurve()).OfType<Arc>().ToArray();
            XYZ[] topEdge = arcs[0].Tessellate().ToArray();
            XYZ[] bottomEdge = arcs[1].Tessellate().ToArray();
            
            // In this order, it's a closed polygon
            XYZ[] allVertices = topEdge.Concat(bottomEdge).ToArray();

            List<IntPoint> poly = new List<IntPoint>();
            foreach (XYZ point in allVertices)
            {
                face.GetSurface().Project(point, out UV uv, out double d);
                poly.Add(ClipperHelper.PointFromUV(uv));
            }
            return poly;
        }

        public static List<List<IntPoint>> ProjectDecalPolys(CylindricalFace face, Element decalElem)
        {
            GeometryElement decalGeometry = DecalHelper.GetDecalGeometry(decalElem);
            Arc[] arcs = decalGeometry.OfType<Arc>().ToArray();
            XYZ[] topEdge = arcs[0].Tessellate().ToArray();
            // The bottom edge is reversed so that index i on both edges refers to the same angular
            // position.
            XYZ[] bottomEdge = arcs[1].Tessellate().Reverse().ToArray();
            // The order of arcs[0] == topEdge. The order of arcs[1] == bottomEdge (reversed)
            // We generate a list of shapes by connecting (top1, bottom1, bottom2, top2)

            List<List<IntPoint>> result = new List<List<IntPoint>>();
            // Each pair of neighbouring tessellation points forms one quad strip. This assumes the
            // bottom edge has at least as many points as the top edge.
            for (int i = 1; i < topEdge.Length; i++)
            {
                XYZ[] fourPoints = new XYZ[] { topEdge[i - 1], bottomEdge[i - 1], bottomEdge[i], topEdge[i] };
                List<IntPoint> poly = new List<IntPoint>();
                foreach (XYZ point in fourPoints)
                {
                    face.GetSurface().Project(point, out UV uv, out double d);
                    poly.Add(ClipperHelper.PointFromUV(uv));   
                }
                result.Add(poly);
            }
            return result;
        }

        // Decals on cylendrical faces is safest to see as a simple UV rectangle (even its default behavior is)
        public static UV[] GetDecalUVBound(CylindricalFace face, GeometryElement geo)
        {
            // Only the endpoints of the first two straight lines are used. Their UV extents give
            // an axis-aligned bounding rectangle.
            Line[] lines = geo.OfType<Line>().ToArray();
            // Decals' texture rotation is along the UV space, not XYZ space.
            // x = radian, y = height
            IEnumerable<UV> uvs = new XYZ[] { lines[0].GetEndPoint(0), lines[0].GetEndPoint(1), lines[1].GetEndPoint(0), lines[1].GetEndPoint(1) }
                .Select(v => {
                    face.GetSurface().Project(v, out UV uv, out double d);
                    return uv;
                });
            IEnumerable<double> uValues = uvs.Select(uv => uv.U);
            IEnumerable<double> vValues = uvs.Select(uv => uv.V);
            return new UV[] { new UV(uValues.Min(), vValues.Min()), new UV(uValues.Max(), vValues.Max()) };
        }
    }
}

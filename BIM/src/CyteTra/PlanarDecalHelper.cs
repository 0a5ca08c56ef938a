/*
 * Turns planar faces and the rectangular decals on them into polygons in the face's UV space,
 * ready for ClipperHelper boolean operations. A face's corners come from its first edge loop with
 * shared endpoints kept once, and decal corners come from the origins of its boundary lines, moved
 * by the given inverse transform. PlanarDecalAxes maps points into a decal's own rectangle.
 */
using Autodesk.Revit.DB;
using ClipperLib;
using System.Collections.Generic;
using System.Linq;


namespace BIM.CyteTra
{
    internal static class PlanarDecalHelper
    {
        public static List<IntPoint> GetPlanarFacePoly(PlanarFace face)
        {
            List<IntPoint> poly = new List<IntPoint>();
            // Points come from the first edge loop only, so inner loops such as holes are not part
            // of the polygon.
            foreach(XYZ point in GetFacePolygon(face))
            {
                face.GetSurface().Project(point, out UV uv, out double d);
                poly.Add(ClipperHelper.PointFromUV(uv));
            }
            return poly;
        }

        public static List<IntPoint> ProjectDecalPoly(PlanarFace face, Element decalElem, Transform faceTransformSepInverse)
        {
            List<IntPoint> poly = new List<IntPoint>();
            GeometryElement decalGeometry = DecalHelper.GetDecalGeometry(decalElem);

            int validPoints = 0;
            // Each line contributes one point, its Origin, so a rectangle's four boundary lines
            // give its four corners.
            foreach (Line line in decalGeometry)
            {
                if (line == null)
                {
                    continue;
                }
                // The decal point is first moved by the inverse transform and only then projected
                // onto the face surface.
                face.GetSurface().Project(faceTransformSepInverse.OfPoint(line.Origin), out UV uv, out double d);
                poly.Add(ClipperHelper.PointFromUV(uv));
                validPoints++;
            }

            // Callers must handle null, which is returned whenever the number of non-null lines is
            // not exactly four.
            if(validPoints != 4)
            {
                // weirdly degenerated decal. Ignore.
                return null;
            }

            return poly;
        }
    
        public static XYZ[] GetFacePolygon(PlanarFace face)
        {
            List<XYZ> allVertices = new List<XYZ>();

            var edges = face.EdgeLoops.get_Item(0).Cast<Edge>().Select(a => a.AsCurve()).ToList();
            // The first edge is compared with the last one, since the loop is closed.
            Curve previous = edges.Last();
            foreach (var edge in edges)
            {
                // Eliminate duplicate vertices that may happen due to non-3D edges
                XYZ endpoint = edge.GetEndPoint(0);
                // Each corner is the point that an edge shares (within 0.001) with the edge before
                // it in the loop, the last edge for the first one. If its start point is not
                // shared, its end point is used instead. This keeps each corner once, whichever way
                // the edges run.
                if (previous.GetEndPoint(0).DistanceTo(endpoint) >= 0.001 && previous.GetEndPoint(1).DistanceTo(endpoint) >= 0.001)
                {
                    // With 0.001 tolerance, a start point 0.002 from both ends of the previous
                    // edge is rejected, and the end point is used instead.
                    endpoint = edge.GetEndPoint(1);
                }
                previous = edge;
                allVertices.Add(endpoint);
            }
            return allVertices.ToArray();
        }

        public static UV ProjectToFace(PlanarFace face, XYZ xyz)
        {
            XYZ faceOrigin = face.Origin;
            XYZ faceX = face.XVector;
            XYZ faceY = face.YVector;
            // The point is measured along the face axes from the face origin; for origin (1,0,0)
            // and axes X and Y, the point (3,2,5) gives (2,2).
            return new UV(faceX.DotProduct(xyz - faceOrigin), faceY.DotProduct(xyz - faceOrigin));
        }

        public static XYZ EvaluateOnFace(PlanarFace face, UV uv)
        {
            XYZ faceOrigin = face.Origin;
            XYZ unitU = face.XVector;
            XYZ unitV = face.YVector;
            // Reverses ProjectToFace for points in the face plane, as long as XVector and YVector
            // are orthogonal unit vectors.
            return faceOrigin + unitU * uv.U + unitV * uv.V;
        }
    }

    /// <summary>
    /// Vertices are read in rectangle order: 0 is the origin, 1 lies along the X axis, 2 is the far
    /// corner and 3 lies along the Y axis.
    /// </summary>
    internal class PlanarDecalAxes
    {
        private XYZ Origin;
        private XYZ MaxPoint;
        private XYZ DecalNormal;
        private XYZ DecalXVector;
        private XYZ DecalYVector;

        public PlanarDecalAxes(GeometryElement decalGeo, Transform faceTransformSepInverse)
        {
            // The decal should be a rectangle
            // origin, x max, y max
            XYZ[] vertices = decalGeo.Cast<Line>().Select(l => faceTransformSepInverse.OfPoint(l.Origin)).ToArray();
            this.Origin = vertices[0];
            this.MaxPoint = vertices[2];
            this.DecalNormal = vertices[0].CrossProduct(vertices[1]).Normalize();
            this.DecalXVector = (vertices[1] - vertices[0]).Normalize();
            this.DecalYVector = (vertices[3] - vertices[0]).Normalize();
        }

        public UV Project(XYZ p)
        {
            // Gives distances along the decal's unit X and Y axes, measured from its origin.
            return new UV(DecalXVector.DotProduct(p - Origin), DecalYVector.DotProduct(p - Origin));
        }

        public UV ProjectToUnit(XYZ p)
        {
            UV uvOri = Project(Origin);
            UV uvMax = Project(MaxPoint);
            UV uvP = Project(p);
            // Scales so that Origin maps to (0,0) and MaxPoint to (1,1); if MaxPoint projects to
            // (4,2), a point projecting to (2,1) gives (0.5,0.5).
            return new UV((uvP.U - uvOri.U) / (uvMax.U - uvOri.U), (uvP.V - uvOri.V) / (uvMax.V - uvOri.V));
        }
    }
}

// Stand-in for the CAD host's API, namespace Autodesk.Revit.DB (vectors, transforms, boxes, geometry objects).
// Written from the add-in's calls for building and testing it; this is not the real product's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Vectors, transforms and boxes here follow the host library's own maths, and the geometry
    /// classes give the exporter something to draw. A Solid is only an axis-aligned box placed by a
    /// transform, and its Polymesh splits each of the six faces into two triangles with one normal
    /// per facet. Curves, edges and faces mostly serve as profile and outline data. Unlike the
    /// host, whose geometry objects come out of its own kernel, several of these types have public
    /// or internal constructors so that a model can be built directly.
    /// </summary>
    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
        public XYZ Add(XYZ o) => this + o;
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize() { double l = GetLength(); return l == 0 ? new XYZ(X, Y, Z) : this / l; }
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public double AngleTo(XYZ o)
        {
            double l = GetLength() * o.GetLength();
            return l == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(o) / l)));
        }
        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => Math.Abs(X - o.X) <= tolerance && Math.Abs(Y - o.Y) <= tolerance && Math.Abs(Z - o.Z) <= tolerance;
        public override string ToString() => $"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})";
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    // An affine map: point p goes to Origin + BasisX*p.X + BasisY*p.Y + BasisZ*p.Z.
    public class Transform
    {
        public Transform(Transform source) { Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ; }
        private Transform(XYZ o, XYZ x, XYZ y, XYZ z) { Origin = o; BasisX = x; BasisY = y; BasisZ = z; }
        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ get_Basis(int i) => i == 0 ? BasisX : i == 1 ? BasisY : BasisZ;
        public static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
        public static Transform CreateTranslation(XYZ v) => new Transform(v, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
        {
            XYZ a = axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Func<XYZ, XYZ> rot = v => v * c + a.CrossProduct(v) * s + a * (a.DotProduct(v) * (1 - c));
            return new Transform(point - rot(point), rot(XYZ.BasisX), rot(XYZ.BasisY), rot(XYZ.BasisZ));
        }
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        // this * right: apply right first, then this.
        public Transform Multiply(Transform right) => new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));
        public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
        public Transform Inverse
        {
            get
            {
                // Rows of the inverse 3x3 are the cross products of the columns divided by the determinant.
                double det = Determinant;
                XYZ r0 = BasisY.CrossProduct(BasisZ) / det, r1 = BasisZ.CrossProduct(BasisX) / det, r2 = BasisX.CrossProduct(BasisY) / det;
                XYZ x = new XYZ(r0.X, r1.X, r2.X), y = new XYZ(r0.Y, r1.Y, r2.Y), z = new XYZ(r0.Z, r1.Z, r2.Z);
                Transform inv = new Transform(XYZ.Zero, x, y, z);
                inv.Origin = -inv.OfVector(Origin);
                return inv;
            }
        }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
    }

    public abstract class GeometryObject
    {
        // Stand-in: geometry the exporter turns into a polymesh (null for curves and faces), and its material.
        internal virtual PolymeshTopology Polymesh => null;
        internal ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;
        public GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // No test or example places a symbol's geometry, so nothing makes an instance.
    public abstract class GeometryInstance : GeometryObject
    {
        public abstract GeometryElement GetInstanceGeometry();
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
    }

    /// <summary>
    /// Revit's enum also has Coarse, between Undefined and Medium, so a level cast to or from a
    /// number does not give the same value here as in Revit.
    /// </summary>
    public enum ViewDetailLevel { Undefined, Medium, Fine }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract IList<XYZ> Tessellate();
    }

    public class Line : Curve
    {
        private readonly XYZ start, end;
        private Line(XYZ start, XYZ end) { this.start = start; this.end = end; }
        /// <summary>
        /// Nothing is checked here: Revit's CreateBound throws when the two points are closer than
        /// its short-curve tolerance, but this one returns a line even when the points are equal.
        /// </summary>
        public static Line CreateBound(XYZ start, XYZ end) => new Line(start, end);
        public XYZ Origin => start;
        public override XYZ GetEndPoint(int index) => index == 0 ? start : end;
        public override IList<XYZ> Tessellate() => new List<XYZ> { start, end };
    }

    // No test or example makes an arc; the add-in looks for them among a decal's edges.
    public abstract class Arc : Curve
    {
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> curves = new List<Curve>();
        public static CurveLoop Create(IList<Curve> curves) { CurveLoop loop = new CurveLoop(); loop.curves.AddRange(curves); return loop; }
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Edge : GeometryObject
    {
        private readonly Curve curve;
        public Edge(Curve curve) { this.curve = curve; }
        public Curve AsCurve() => curve;
    }

    public class EdgeArray : IEnumerable
    {
        private readonly List<Edge> edges;
        public EdgeArray(IEnumerable<Edge> edges) { this.edges = edges.ToList(); }
        public IEnumerator GetEnumerator() => edges.GetEnumerator();
    }

    public class EdgeArrayArray : IEnumerable
    {
        private readonly List<EdgeArray> loops;
        public EdgeArrayArray(IEnumerable<EdgeArray> loops) { this.loops = loops.ToList(); }
        public EdgeArray get_Item(int index) => loops[index];
        public IEnumerator GetEnumerator() => loops.GetEnumerator();
    }

    public class Surface
    {
        private readonly Face face;
        internal Surface(Face face) { this.face = face; }
        // Finds the (u, v) of the surface point nearest to the given point and the distance to it.
        public bool Project(XYZ point, out UV uv, out double distance) { uv = face.ParamOf(point); distance = face.Evaluate(uv).DistanceTo(point); return true; }
    }

    public abstract class Face : GeometryObject
    {
        protected Face(IEnumerable<Curve> outerLoop) { EdgeLoops = new EdgeArrayArray(new[] { new EdgeArray(outerLoop.Select(c => new Edge(c))) }); }
        public EdgeArrayArray EdgeLoops { get; }
        public abstract XYZ Evaluate(UV uv);
        public abstract XYZ ComputeNormal(UV uv);
        internal abstract UV ParamOf(XYZ point);
        public Surface GetSurface() => new Surface(this);
    }

    // A plane through Origin spanned by the unit vectors XVector and YVector; u and v are lengths along them.
    public class PlanarFace : Face
    {
        public PlanarFace(XYZ origin, XYZ xVector, XYZ yVector, IEnumerable<Curve> outerLoop) : base(outerLoop)
        {
            Origin = origin; XVector = xVector.Normalize(); YVector = yVector.Normalize();
        }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }
        public XYZ FaceNormal => XVector.CrossProduct(YVector).Normalize();
        public override XYZ Evaluate(UV uv) => Origin + XVector * uv.U + YVector * uv.V;
        public override XYZ ComputeNormal(UV uv) => FaceNormal;
        internal override UV ParamOf(XYZ p) => new UV(XVector.DotProduct(p - Origin), YVector.DotProduct(p - Origin));
    }

    // No test or example makes a cylindrical face; the add-in tells them from planar ones.
    public abstract class CylindricalFace : Face
    {
        protected CylindricalFace(IEnumerable<Curve> outerLoop) : base(outerLoop) { }
    }

    public class FaceArray : IEnumerable
    {
        private readonly List<Face> faces;
        public FaceArray(IEnumerable<Face> faces) { this.faces = faces.ToList(); }
        public int Size => faces.Count;
        public IEnumerator GetEnumerator() => faces.GetEnumerator();
    }

    // A box solid: an axis-aligned box in its own frame, placed by a transform.
    public class Solid : GeometryObject, IDisposable
    {
        private readonly XYZ min, max;
        private readonly Transform transform;
        internal Solid(XYZ min, XYZ max, Transform transform) { this.min = min; this.max = max; this.transform = transform; }
        public FaceArray Faces
        {
            get
            {
                // Six faces, each given by a corner and the two edge vectors, in the solid's placed frame.
                XYZ d = max - min, dx = new XYZ(d.X, 0, 0), dy = new XYZ(0, d.Y, 0), dz = new XYZ(0, 0, d.Z);
                var quads = new[] { (min, dy, dx), (min + dz, dx, dy), (min, dx, dz), (min + dy, dz, dx), (min, dz, dy), (min + dx, dy, dz) };
                return new FaceArray(quads.Select(q =>
                {
                    XYZ o = transform.OfPoint(q.Item1), u = transform.OfVector(q.Item2), v = transform.OfVector(q.Item3);
                    XYZ[] c = { o, o + u, o + u + v, o + v };
                    return (Face)new PlanarFace(o, u, v, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(c[i], c[(i + 1) % 4])));
                }));
            }
        }
        // Min and Max are in the solid's own frame; Transform places them.
        public BoundingBoxXYZ GetBoundingBox() => new BoundingBoxXYZ { Min = min, Max = max, Transform = new Transform(transform) };
        public void Dispose() { }
        internal override PolymeshTopology Polymesh
        {
            get
            {
                var points = new List<XYZ>();
                var facets = new List<PolymeshFacet>();
                var normals = new List<XYZ>();
                foreach (PlanarFace f in Faces)
                {
                    int b = points.Count;
                    foreach (Edge e in f.EdgeLoops.get_Item(0)) points.Add(e.AsCurve().GetEndPoint(0));
                    facets.Add(new PolymeshFacet(b, b + 1, b + 2));
                    facets.Add(new PolymeshFacet(b, b + 2, b + 3));
                    normals.Add(f.FaceNormal); normals.Add(f.FaceNormal);
                }
                return new PolymeshTopology(points, facets, normals, DistributionOfNormals.OnEachFacet, null);
            }
        }
    }

    public class Mesh : GeometryObject
    {
        private readonly IList<XYZ> vertices;
        private readonly IList<PolymeshFacet> triangles;
        internal Mesh(IList<XYZ> vertices, IList<PolymeshFacet> triangles, ElementId materialId) { this.vertices = vertices; this.triangles = triangles; MaterialId = materialId; }
        internal override PolymeshTopology Polymesh
        {
            get
            {
                var normals = triangles.Select(t => (vertices[t.V2] - vertices[t.V1]).CrossProduct(vertices[t.V3] - vertices[t.V1]).Normalize()).ToList();
                return new PolymeshTopology(vertices, triangles, normals, DistributionOfNormals.OnEachFacet, null);
            }
        }
    }

    public static class GeometryCreationUtilities
    {
        // The stand-in's solids are boxes: the box spanned by the profile points and the same points moved by direction*distance.
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            // Unlike Revit, which sweeps the profile's own outline and throws for loops that are
            // not closed, this keeps only the tessellated end points. An L-shaped or open profile
            // therefore becomes its whole bounding box: points (0,0,0), (2,0,0) and (2,1,0) raised
            // by 3 along Z give a box from (0,0,0) to (2,1,3).
            List<XYZ> pts = profileLoops.SelectMany(l => l).SelectMany(c => c.Tessellate()).ToList();
            pts.AddRange(pts.Select(p => p + extrusionDir.Normalize() * extrusionDist).ToList());
            return new Solid(new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)), new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)), Transform.Identity);
        }
    }

    public class MeshFromGeometryOperationResult
    {
        private readonly Mesh mesh;
        internal MeshFromGeometryOperationResult(Mesh mesh) { this.mesh = mesh; }
        public Mesh GetMesh() => mesh;
    }

    public class TessellatedShapeBuilder
    {
        // Each profile curve, taken as its tessellated segments, sweeps one quad (two triangles) along direction*distance.
        public static MeshFromGeometryOperationResult CreateMeshByExtrusion(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist, ElementId materialId)
        {
            XYZ d = extrusionDir.Normalize() * extrusionDist;
            var vertices = new List<XYZ>();
            var triangles = new List<PolymeshFacet>();
            foreach (Curve c in profileLoops.SelectMany(l => l))
            {
                IList<XYZ> pts = c.Tessellate();
                for (int i = 1; i < pts.Count; i++)
                {
                    int b = vertices.Count;
                    vertices.AddRange(new[] { pts[i - 1], pts[i], pts[i] + d, pts[i - 1] + d });
                    triangles.Add(new PolymeshFacet(b, b + 1, b + 2));
                    triangles.Add(new PolymeshFacet(b, b + 2, b + 3));
                }
            }
            // This throws only when no curve has two or more tessellated points. Loops are not
            // checked for closure or overlap, so any set of segments is swept as it is, each one
            // into its own quad.
            if (triangles.Count == 0) throw new ArgumentException("The profile has no segments to extrude.");
            return new MeshFromGeometryOperationResult(new Mesh(vertices, triangles, materialId));
        }
    }
}

// Replacement for the outside polygon triangulator (Triangulator.Triangulator), handing on to the
// NetTopologySuite package's ConstrainedDelaunayTriangulator. Only the member the add-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;

namespace Triangulator
{
  public static class Triangulator
  {
    // outputVertices is the input, reversed when its winding differs from desiredWindingOrder; indices hold
    // three entries per triangle, index into outputVertices, and each triangle has the desired winding.
    public static void Triangulate(Vector2[] inputVertices, WindingOrder desiredWindingOrder, out Vector2[] outputVertices, out int[] indices)
    {
      if (inputVertices.Length < 3)
        throw new ArgumentException("Input must have at least three vertices.", nameof(inputVertices));

      var verts = (Order(inputVertices) == desiredWindingOrder) ? (Vector2[])inputVertices.Clone() : Enumerable.Reverse(inputVertices).ToArray();

      var lookup = new Dictionary<(double, double), int>();
      for (int i = 0; i < verts.Length; i++)
        if (!lookup.ContainsKey((verts[i].X, verts[i].Y)))
          lookup.Add((verts[i].X, verts[i].Y), i);

      var ring = verts.Select(v => new Coordinate(v.X, v.Y)).ToList();
      ring.Add(ring[0].Copy());
      var polygon = new GeometryFactory().CreatePolygon(ring.ToArray());

      var result = new List<int>();
      foreach (var tri in new ConstrainedDelaunayTriangulator(polygon).GetTriangles())
      {
        var corner = Enumerable.Range(0, 3).Select(k => lookup[(tri.GetCoordinate(k).X, tri.GetCoordinate(k).Y)]).ToArray();
        if (Order(corner.Select(k => verts[k]).ToArray()) != desiredWindingOrder)
          (corner[1], corner[2]) = (corner[2], corner[1]);
        result.AddRange(corner);
      }
      outputVertices = verts;
      indices = result.ToArray();
    }

    // Counter-clockwise means a positive signed area with X to the right and Y up.
    private static WindingOrder Order(Vector2[] vertices)
    {
      double area = 0;
      for (int i = 0; i < vertices.Length; i++)
      {
        Vector2 a = vertices[i], b = vertices[(i + 1) % vertices.Length];
        area += (double)a.X * b.Y - (double)b.X * a.Y;
      }
      return area > 0 ? WindingOrder.CounterClockwise : WindingOrder.Clockwise;
    }
  }
}

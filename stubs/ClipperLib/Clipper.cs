// Replacement for the outside polygon clipping library (ClipperLib: IntPoint, Clipper), handing on to the
// Clipper2 package. Only the members the add-in calls; the enums are the ones in src/ClipperLib/ClipperEnums.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace ClipperLib
{
  public struct IntPoint
  {
    public long X;
    public long Y;

    public IntPoint(double x, double y)
    {
      X = (long)Math.Round(x);
      Y = (long)Math.Round(y);
    }
  }

  public class Clipper
  {
    private readonly Clipper64 clipper = new Clipper64();

    // The add-in adds closed paths only.
    public bool AddPath(List<IntPoint> pg, PolyType polyType, bool closed)
    {
      if (pg.Count < 3) return false;
      var path = new Path64(pg.Select(p => new Point64(p.X, p.Y)));
      if (polyType == PolyType.ptSubject) clipper.AddSubject(path);
      else clipper.AddClip(path);
      return true;
    }

    public bool AddPaths(List<List<IntPoint>> ppg, PolyType polyType, bool closed)
    {
      bool added = false;
      foreach (var pg in ppg)
        added |= AddPath(pg, polyType, closed);
      return added;
    }

    // Fills solution with the closed result polygons only; it is cleared first.
    public bool Execute(ClipType clipType, List<List<IntPoint>> solution, PolyFillType fillType)
    {
      var closed = new Paths64();
      var open = new Paths64();
      // The add-in intersects, unites and subtracts.
      var ct = clipType == ClipType.ctIntersection ? Clipper2Lib.ClipType.Intersection
        : clipType == ClipType.ctUnion ? Clipper2Lib.ClipType.Union : Clipper2Lib.ClipType.Difference;
      bool ok = clipper.Execute(ct, (FillRule)(int)fillType, closed, open);
      solution.Clear();
      foreach (var path in closed)
        solution.Add(path.Select(p => new IntPoint(p.X, p.Y)).ToList());
      return ok;
    }
  }
}

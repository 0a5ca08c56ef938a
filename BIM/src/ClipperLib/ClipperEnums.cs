/*
 * Public enumerations of clip operation, polygon role, fill rule, join style and end style, each
 * with explicit values from zero; EdgeSide and Direction have no access modifier and so stay
 * internal to the assembly.
 */
namespace ClipperLib
{
  public enum ClipType
  {
    ctIntersection = 0,
    ctUnion = 1,
    ctDifference = 2,
    ctXor = 3,
  }

  public enum PolyType
  {
    ptSubject = 0,
    ptClip = 1,
  }

  public enum PolyFillType
  {
    pftEvenOdd = 0,
    pftNonZero = 1,
    pftPositive = 2,
    pftNegative = 3,
  }

  public enum JoinType
  {
    jtSquare = 0,
    jtRound = 1,
    jtMiter = 2,
  }

  public enum EndType
  {
    etClosedPolygon = 0,
    etClosedLine = 1,
    etOpenButt = 2,
    etOpenSquare = 3,
    etOpenRound = 4,
  }

  enum EdgeSide
  {
    esLeft = 0,
    esRight = 1,
  }

  enum Direction
  {
    dRightToLeft = 0,
    dLeftToRight = 1,
  }
}

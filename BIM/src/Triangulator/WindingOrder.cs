/*
 * Names the two winding directions of a polygon's vertices, with clockwise as zero.
 */
namespace Triangulator
{
  public enum WindingOrder
  {
    Clockwise = 0,
    CounterClockwise = 1,
  }
}

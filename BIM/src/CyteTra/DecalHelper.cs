/*
 * Reads a decal element's geometry at fine detail with references computed, for the decal helpers
 * to project.
 */
using Autodesk.Revit.DB;

namespace BIM.CyteTra
{
    internal static class DecalHelper
    {
        public static GeometryElement GetDecalGeometry(Element decalElem)
        {
            Options opt = new Options();
            opt.ComputeReferences = true;
            opt.DetailLevel = ViewDetailLevel.Fine;
            return decalElem.get_Geometry(opt);
        }
    }
}

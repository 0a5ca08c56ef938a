// Stand-in for the CAD host's API, namespaces Autodesk.Revit.DB.Architecture, .Structure, .Plumbing and .Mechanical.
// Written from the add-in's calls for building and testing it; this is not the real product's code.
// The add-in imports the last three without using a type from them; each holds one type so that the namespace exists.

namespace Autodesk.Revit.DB.Architecture
{
    public class TopographySurface : Element
    {
        public ElementId MaterialId { get; } = ElementId.InvalidElementId;
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : Element { }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : Element { }
}

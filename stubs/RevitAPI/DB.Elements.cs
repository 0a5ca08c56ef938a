// Stand-in for the CAD host's API, namespace Autodesk.Revit.DB (elements, views, families, materials, filters).
// Written from the add-in's calls for building and testing it; this is not the real product's code.
// Members marked "host side" are the stand-in's way for a test or the start example to build a model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Element
    {
        private readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
        private ElementId typeId = ElementId.InvalidElementId;

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public virtual string Name { get; set; } = "";
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;
        // Host side: settable.
        public Category Category { get; set; }
        public Location Location { get; set; }
        public ElementId OwnerViewId { get; } = ElementId.InvalidElementId;

        // Host side: what get_Geometry returns (solids, curves, instances); solids and meshes are what the exporter
        // draws, in the element's own frame (for a family instance, before its transform).
        public IList<GeometryObject> GeometryObjects { get; } = new List<GeometryObject>();

        public ElementId GetTypeId() => typeId;
        public ElementId ChangeTypeId(ElementId typeId) { this.typeId = typeId; return this.typeId; }
        // No test or example hides an element.
        public bool IsHidden(View view) => false;
        public GeometryElement get_Geometry(Options options) => new GeometryElement(GeometryObjects);

        // The transform from the element's own frame to the model (identity except for instances).
        internal virtual Transform PlacementTransform => Transform.Identity;
        internal IEnumerable<(ElementId MaterialId, PolymeshTopology Polymesh)> RenderMeshes =>
            GeometryObjects.Where(g => g.Polymesh != null).Select(g => (g.MaterialId, g.Polymesh));

        // Worked out from the geometry.
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            Transform t = PlacementTransform;
            List<XYZ> pts = RenderMeshes.SelectMany(m => m.Polymesh.GetPoints()).Select(t.OfPoint).ToList();
            if (pts.Count == 0) return null;
            return new BoundingBoxXYZ { Min = new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)), Max = new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)) };
        }

        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
            returnPaintMaterials ? new List<ElementId>() : RenderMeshes.Select(m => m.MaterialId).Where(id => id != ElementId.InvalidElementId).Distinct().ToList();

        // No test or example gives an element a built-in parameter.
        public Parameter get_Parameter(BuiltInParameter parameterId) => null;
        public Parameter LookupParameter(string name) => parameters.TryGetValue(name, out Parameter p) ? p : null;
        // Host side: gives the element a named parameter.
        public Parameter SetParameter(string name, object value) { Parameter p = new Parameter(value); parameters[name] = p; return p; }
    }

    public class ElementType : Element
    {
        public virtual string FamilyName => "";
        // No test or example gives a type a file (a decal's image, for example).
        public bool RefersToExternalResourceReference(ExternalResourceType resourceType) => false;
        public ExternalResourceReference GetExternalResourceReference(ExternalResourceType resourceType) => null;
    }

    public class ExternalResourceType
    {
        internal ExternalResourceType() { }
    }

    public static class ExternalResourceTypes
    {
        public static class BuiltInExternalResourceTypes
        {
            public static ExternalResourceType DecalMap { get; } = new ExternalResourceType();
            public static ExternalResourceType DecalBumpMap { get; } = new ExternalResourceType();
            public static ExternalResourceType DecalCutOut { get; } = new ExternalResourceType();
        }
    }

    public class ExternalResourceReference
    {
        public string InSessionPath { get; } = "";
        public bool HasValidDisplayPath() => InSessionPath.Length > 0;
    }

    public class Location { }

    public class LocationPoint : Location
    {
        // Host side: a location at the point.
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
    }

    public class Family : Element
    {
        public bool IsInPlace { get; }
    }

    public class FamilySymbol : ElementType
    {
        // Host side: a type of the given family.
        public FamilySymbol(Family family, string name) { Family = family; Name = name; }
        public Family Family { get; }
        public override string FamilyName => Family.Name;
    }

    public class FamilyInstance : Element
    {
        private readonly Transform transform;
        // Host side: places the symbol by the transform; takes the symbol's category, type id and name.
        public FamilyInstance(FamilySymbol symbol, Transform transform)
        {
            Symbol = symbol; this.transform = new Transform(transform);
            Category = symbol.Category; Name = symbol.Name; ChangeTypeId(symbol.Id);
            Location = new LocationPoint(transform.Origin);
        }
        public FamilySymbol Symbol { get; }
        public Transform GetTotalTransform() => new Transform(transform);
        internal override Transform PlacementTransform => transform;
    }

    // Every document has one project base point and one survey point (IsShared), both at the origin when the document is made.
    public class BasePoint : Element
    {
        internal BasePoint(bool isShared) { IsShared = isShared; }
        public bool IsShared { get; }
        // Host side: settable.
        public XYZ Position { get; set; } = XYZ.Zero;
        public static BasePoint GetProjectBasePoint(Document document) => document.Elements.OfType<BasePoint>().First(b => !b.IsShared);
        public static BasePoint GetSurveyPoint(Document document) => document.Elements.OfType<BasePoint>().First(b => b.IsShared);
    }

    // Host side: a material with a colour. No test or example gives one an appearance asset.
    public class Material : Element
    {
        public Material(string name, Color color) { Name = name; Color = color; }
        public Color Color { get; set; }
        public int Transparency { get; }
        public ElementId AppearanceAssetId { get; } = ElementId.InvalidElementId;
    }

    public class AppearanceAssetElement : Element
    {
    }

    // No test or example hides elements in a view or applies a view filter to it.
    public class View : Element
    {
        // Host side: a view with the given name.
        public View(string name) { Name = name; }
        public ViewDetailLevel DetailLevel { get; } = ViewDetailLevel.Medium;
        public bool IsTemplate { get; }
        public bool IsTemporaryHideIsolateActive() => false;
        public ICollection<ElementId> GetFilters() => new List<ElementId>();
        public OverrideGraphicSettings GetFilterOverrides(ElementId filterElementId) => throw new ArgumentException("The filter is not applied to the view.");

        internal virtual bool Shows(Element e) =>
            !(e is ElementType) && !(e is View) && e.Category != null && !e.IsHidden(this)
            && (e.OwnerViewId == ElementId.InvalidElementId || e.OwnerViewId == Id);
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection) { EyePosition = eyePosition; UpDirection = upDirection; ForwardDirection = forwardDirection; }
        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public class View3D : View
    {
        private ViewOrientation3D orientation = new ViewOrientation3D(new XYZ(-10, -10, 10), new XYZ(1, 1, 2).Normalize(), new XYZ(1, 1, -1).Normalize());
        private BoundingBoxXYZ sectionBox = new BoundingBoxXYZ { Min = new XYZ(-100, -100, -100), Max = new XYZ(100, 100, 100) };
        // Host side: a 3D view, perspective or not, with a camera of the given extents.
        public View3D(string name, bool isPerspective = true) : base(name)
        {
            IsPerspective = isPerspective;
            CameraInfo = new CameraInfo(isPerspective, 1.0, 1.0);
        }
        public bool IsPerspective { get; }
        // What the exporter's view node reports for this view.
        public CameraInfo CameraInfo { get; }
        public ViewOrientation3D GetOrientation() => orientation;
        public void SetOrientation(ViewOrientation3D newViewOrientation3D) => orientation = newViewOrientation3D;
        public bool IsSectionBoxActive { get; set; }
        public BoundingBoxXYZ GetSectionBox() => new BoundingBoxXYZ { Min = sectionBox.Min, Max = sectionBox.Max, Transform = new Transform(sectionBox.Transform) };
        public void SetSectionBox(BoundingBoxXYZ boundingBoxXYZ) { sectionBox = boundingBoxXYZ; IsSectionBoxActive = true; }

        // With the section box on, an element with a box must overlap it (tested in the section box's frame).
        internal override bool Shows(Element e)
        {
            if (!base.Shows(e)) return false;
            BoundingBoxXYZ bb = IsSectionBoxActive ? e.get_BoundingBox(this) : null;
            if (bb == null) return true;
            Transform inv = sectionBox.Transform.Inverse;
            XYZ a = inv.OfPoint(bb.Transform.OfPoint(bb.Min)), b = inv.OfPoint(bb.Transform.OfPoint(bb.Max));
            return Math.Max(a.X, b.X) >= sectionBox.Min.X && Math.Min(a.X, b.X) <= sectionBox.Max.X
                && Math.Max(a.Y, b.Y) >= sectionBox.Min.Y && Math.Min(a.Y, b.Y) <= sectionBox.Max.Y
                && Math.Max(a.Z, b.Z) >= sectionBox.Min.Z && Math.Min(a.Z, b.Z) <= sectionBox.Max.Z;
        }
    }

    public class DirectShape : Element
    {
        public static bool IsValidCategoryId(ElementId categoryId, Document document) => Category.GetCategory(document, categoryId)?.CategoryType == CategoryType.Model;
        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            if (!IsValidCategoryId(categoryId, document)) throw new ArgumentException("The category cannot hold a DirectShape.");
            return document.AddElement(new DirectShape { Category = Category.GetCategory(document, categoryId) });
        }
        public void SetName(string name) => Name = name;
        public void SetShape(IList<GeometryObject> shape) { GeometryObjects.Clear(); foreach (GeometryObject g in shape) GeometryObjects.Add(g); }
    }

    // No test or example displaces, groups or links elements.
    public class DisplacementElement : Element
    {
        public XYZ GetAbsoluteDisplacement() => XYZ.Zero;
        public static ICollection<ElementId> GetDisplacedElementIds(View view) => new List<ElementId>();
        public static ElementId GetDisplacementElementId(View view, ElementId elementId) => ElementId.InvalidElementId;
    }

    public class Group : Element
    {
        public IList<ElementId> GetDependentElements(ElementFilter filter) => new List<ElementId>();
    }

    public class RevitLinkType : ElementType { }

    public class RevitLinkInstance : Element { }

    public abstract class FilterElement : Element { }

    // No test or example makes a view filter or a fill pattern.
    public class ParameterFilterElement : FilterElement
    {
        public ICollection<ElementId> GetCategories() => new List<ElementId>();
        public ElementFilter GetElementFilter() => null;
    }

    public class SelectionFilterElement : FilterElement
    {
        public ICollection<ElementId> GetElementIds() => new List<ElementId>();
    }

    public class FillPattern
    {
        public bool IsSolidFill { get; }
    }

    public class FillPatternElement : Element
    {
        public FillPattern GetFillPattern() => null;
    }

    public class OverrideGraphicSettings
    {
        public ElementId SurfaceForegroundPatternId { get; } = ElementId.InvalidElementId;
        public Color SurfaceForegroundPatternColor { get; }
        public ElementId SurfaceBackgroundPatternId { get; } = ElementId.InvalidElementId;
        public Color SurfaceBackgroundPatternColor { get; }
    }
}

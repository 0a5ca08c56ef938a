// Stand-in for the CAD host's API, namespace Autodesk.Revit.DB (ids, documents, elements, parameters, collectors, units).
// Written from the add-in's calls for building and testing it; this is not the real product's code.
// Where the host has no public way to build a document, the stand-in gives one (constructors, Add... methods),
// marked "host side": that is how a test or the start example plays the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(long id) { Value = id; }
        public ElementId(int id) { Value = id; }
        public ElementId(BuiltInCategory category) { Value = (long)category; }
        public long Value { get; }
        public int IntegerValue => (int)Value;
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => Value.CompareTo(other.Value);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => Value.ToString();
    }

    // No test or example hands a command elements.
    public class ElementSet : IEnumerable
    {
        public IEnumerator GetEnumerator() => new List<Element>().GetEnumerator();
    }

    public class DocumentSet : IEnumerable
    {
        private readonly List<Document> documents = new List<Document>();
        public void Insert(Document document) { if (!documents.Contains(document)) documents.Add(document); }
        public IEnumerator GetEnumerator() => documents.GetEnumerator();
    }

    public class Document
    {
        private readonly SortedDictionary<ElementId, Element> elements = new SortedDictionary<ElementId, Element>();
        private readonly Dictionary<BuiltInCategory, Category> categories = new Dictionary<BuiltInCategory, Category>();
        private long nextId = 1;
        internal List<ElementId> TransactionAdded { get; set; }

        // Host side: a new document holding only its two base points. pathName is "" for a document never saved.
        public Document(string title, string pathName = "")
        {
            Title = title; PathName = pathName ?? "";
            AddElement(new BasePoint(false));
            AddElement(new BasePoint(true));
        }
        public string Title { get; }
        public string PathName { get; }
        public bool IsFamilyDocument { get; }
        // Host side: settable, for a document loaded as a link.
        public bool IsLinked { get; set; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; set; }
        public View ActiveView { get; set; }

        // Host side: puts an element into the document and gives it the next free id.
        public T AddElement<T>(T element) where T : Element
        {
            element.Id = new ElementId(nextId++);
            element.Document = this;
            elements.Add(element.Id, element);
            TransactionAdded?.Add(element.Id);
            return element;
        }

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id, out Element e) ? e : null;
        public ICollection<ElementId> Delete(ElementId id)
        {
            if (!elements.Remove(id)) return new List<ElementId>();
            return new List<ElementId> { id };
        }
        public void Regenerate() { }
        internal IEnumerable<Element> Elements => elements.Values;

        // Every document has each built-in category; its name is the enum name in words ("OST_LightingFixtures" is "Lighting Fixtures").
        internal Category GetCategory(BuiltInCategory bic)
        {
            if (!categories.TryGetValue(bic, out Category c))
            {
                string name = Regex.Replace(bic.ToString().Substring(4), "(?<=[a-z])(?=[A-Z])", " ");
                bool datum = bic == BuiltInCategory.OST_Levels || bic == BuiltInCategory.OST_Grids;
                categories.Add(bic, c = new Category(bic, name, datum ? CategoryType.Annotation : CategoryType.Model, !datum));
            }
            return c;
        }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack }

    // Start..RollBack takes out the elements added in between; changes to existing elements stay.
    public class Transaction : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        public Transaction(Document document, string name) { this.document = document; }
        public TransactionStatus Start() { document.TransactionAdded = new List<ElementId>(); return status = TransactionStatus.Started; }
        public TransactionStatus RollBack()
        {
            foreach (ElementId id in document.TransactionAdded ?? new List<ElementId>()) document.Delete(id);
            document.TransactionAdded = null;
            return status = TransactionStatus.RolledBack;
        }
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    public enum CategoryType { Model, Annotation }

    public enum BuiltInCategory
    {
        OST_Topography = -2000152,
        OST_Levels = -2000153,
        OST_Grids = -2000154,
        OST_Planting = -2000155,
        OST_LightingFixtures = -2000156,
        OST_Entourage = -2000157,
    }

    public class Category
    {
        internal Category(BuiltInCategory bic, string name, CategoryType type, bool allowsBoundParameters)
        {
            BuiltInCategory = bic; Name = name; CategoryType = type; AllowsBoundParameters = allowsBoundParameters;
        }
        public BuiltInCategory BuiltInCategory { get; }
        public ElementId Id => new ElementId(BuiltInCategory);
        public string Name { get; }
        public CategoryType CategoryType { get; }
        public bool AllowsBoundParameters { get; }
        public Material Material { get; }
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.GetCategory(categoryId);
        public static Category GetCategory(Document document, ElementId categoryId) =>
            Enum.IsDefined(typeof(BuiltInCategory), (BuiltInCategory)categoryId.Value) && categoryId.Value != -1 ? document.GetCategory((BuiltInCategory)categoryId.Value) : null;
    }

    public enum BuiltInParameter
    {
        FAMILY_WORK_PLANE_BASED = -1001001,
        VIEW_PHASE = -1001002,
        VIEW_PHASE_FILTER = -1001003,
        FBX_LIGHT_COLOR_FILTER = -1001008,
        FBX_LIGHT_INITIAL_COLOR_TEMPERATURE = -1001009,
        FBX_LIGHT_LIMUNOUS_INTENSITY = -1001010,
    }

    public class Parameter
    {
        private object value;
        // Host side: a parameter and its value (int, double, string or ElementId).
        public Parameter(object value) { Set(value); }
        public bool Set(object v)
        {
            value = v;
            return true;
        }
        public string AsString() => value as string;
        public double AsDouble() => value is double d ? d : value is int i ? i : 0;
        public int AsInteger() => value is int i ? i : 0;
        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;
    }

    // Named by the add-in's EnumeratorExtensions; nothing in the stand-in hands one out.
    public abstract class ParameterMapIterator
    {
        public abstract bool MoveNext();
        public abstract string Key { get; }
        public abstract object Current { get; }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsValid => true;
    }

    public class ForgeTypeId
    {
        internal ForgeTypeId(double perFoot) { PerFoot = perFoot; }
        internal double PerFoot { get; }
    }

    // Lengths inside the host are in feet.
    public static class UnitTypeId
    {
        public static ForgeTypeId Centimeters { get; } = new ForgeTypeId(30.48);
        public static ForgeTypeId FeetFractionalInches { get; } = new ForgeTypeId(1.0);
    }

    public static class UnitUtils
    {
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit) => value * unit.PerFoot;
        public static double Convert(double value, ForgeTypeId from, ForgeTypeId to) => value / from.PerFoot * to.PerFoot;
    }

    // Filters run in order over the document's elements (in id order).
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();
        public FilteredElementCollector(Document document) { this.document = document; }
        // Only the elements visible in the view: not types, not views, with a category, owned by no other view, not hidden in it, inside its active section box.
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            View view = document.GetElement(viewId) as View ?? throw new ArgumentException("viewId is not a view.");
            filters.Add(e => view.Shows(e));
        }
        private FilteredElementCollector Where(Func<Element, bool> f) { filters.Add(f); return this; }
        public FilteredElementCollector OfClass(Type type) => Where(e => type.IsInstanceOfType(e));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => OfCategoryId(new ElementId(category));
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => e.Category != null && e.Category.Id == categoryId);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WhereElementIsViewIndependent() => Where(e => e.OwnerViewId == ElementId.InvalidElementId);
        public IList<Element> ToElements() => this.ToList();
        public int GetElementCount() => this.Count();
        public IEnumerator<Element> GetEnumerator() => document.Elements.ToList().Where(e => filters.All(f => f(e))).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // No test or example makes a filter.
    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class FilterRule { }
}

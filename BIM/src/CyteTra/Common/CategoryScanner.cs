/*
 * Collects the names of model categories that have elements in a 3D view, over the current
 * document and its loaded links, and stores their total in CategoryCount. ScanLinked walks the
 * documents open in the service application, keeps the wanted ones, and unions each Scan result
 * into one set. Scan takes the category ids of non-type, view-independent elements that the view's
 * collector returns, then keeps categories that allow bound parameters and are model categories,
 * sorted by name. The class also implements IExportContext: OnViewBegin stores the view,
 * OnElementBegin filters elements and remembers the current one, and OnPolymesh records that
 * element's category name.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;

namespace BIM.CyteTra.Common
{
  class CategoryScanner : IExportContext
  {
    private Document exportedDocument;
    private View currentView;
    private Element currentElem;

    /// <summary>
    /// Returns true only when the view's collector finds at least one view-independent element of
    /// the category.
    /// </summary>
    private static bool IsCategoryAllowed( Document doc, Category category, View view3d )
    {
      IList<Element> categoryElements = new FilteredElementCollector( doc, view3d.Id ).OfCategoryId( category.Id ).WhereElementIsViewIndependent().ToElements();
      int categoryElementsCount = categoryElements.Count();
      if (categoryElementsCount == 0)
        return false;
      return true;
    }
    public static int CategoryCount { get; private set; }

    /// <summary>
    /// CategoryCount is the sum of the per-document counts, so a category found in two documents
    /// adds 2 to it while the returned list holds its name once.
    /// </summary>
    public static List<string> ScanLinked( Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument uidocument, Document document )
    {
      HashSet<string> allResult = new HashSet<string>(); // count of categories
      int categoryCount = 0;
      foreach (Document doc in PluginStatus.CurrentServiceApplication.Documents)
      {
        // Keeps every linked document plus the host whose path equals the current document's;
        // other open projects are skipped.
        if (doc.IsLinked || doc.PathName == PluginStatus.CurrentDocument.PathName)
        {
          allResult.UnionWith( Scan( PluginStatus.CurrentUIDocument, doc, out int docCategoryCount ) );
          categoryCount += docCategoryCount;
        }
      }
      CategoryCount = categoryCount;
      return allResult.ToList();
    }

    private static HashSet<string> Scan( UIDocument uidoc, Document doc, out int categoryCount )
    {
      // A linked document has no active view, so its own first 3D view is scanned. When the
      // view is not a 3D view, nothing is collected and the result is empty with a count of zero.
      View3D view3d = doc.IsLinked ? AppRevit.Get3DViewActiveFirst( doc ) : doc.ActiveView as View3D;
      HashSet<string> results = new HashSet<string>(); // common scan-result
      HashSet<ElementId> catIDs = new HashSet<ElementId>(); // mark that it added to result list already
      // Keyed by name, so Add throws on a second category with the same name; the catch below
      // swallows it and only the first such category is kept.
      SortedList<string, Category> categoriesByName = new SortedList<string, Category>();

      if (view3d != null)
      {
        // pre-filter new: skip all not visible categories and other
        IList<Element> filteredElements = new FilteredElementCollector( doc, view3d.Id ).WhereElementIsNotElementType().WhereElementIsViewIndependent().ToElements().ToList();

        foreach (Element elem in filteredElements)
        {
          try
          {
            // Elements whose Category is null throw here; the catch drops them so one bad element
            // does not stop the scan.
            catIDs.Add( elem.Category.Id );
          }
          catch { } // maybe empty category of some imports, thus it may produce zero category ref
        }
        foreach (var id in catIDs) // go for subcat (just for check subcat)
        {
          try
          {
            Category cat = Category.GetCategory( doc, id );
            // Category.GetCategory can return null for an id, and the resulting exception is
            // swallowed, so such ids add nothing.
            if (cat.AllowsBoundParameters && cat.CategoryType == CategoryType.Model)
            {
              categoriesByName.Add( cat.Name, cat );
            }
          }
          catch { }
        }
      }

      // The count ends equal to the number of distinct names kept, one per sorted-list entry.
      categoryCount = 0;
      foreach (KeyValuePair<string, Category> pair in categoriesByName) // top_cat
      {
        results.Add( pair.Value.Name );
        ++categoryCount;
      }

      return results;
    }

    /// <summary>
    /// Filled by OnPolymesh while this object is used as an export context.
    /// </summary>
    private HashSet<string> categories = new HashSet<string>();

    private CategoryScanner( Document doc ) { exportedDocument = doc; }

    public bool Start()
    {
      return true;
    }

    public void Finish()
    {
    }

    public bool IsCanceled()
    {
      return false;
    }

    public RenderNodeAction OnElementBegin( ElementId elementId )
    {
      Element elem = exportedDocument.GetElement( elementId );
      if (null == elem || null == elem.Category || CategoryType.Model != elem.Category.CategoryType)
      {
        return RenderNodeAction.Skip;
      }

      // Uses the view stored by OnViewBegin, so elements hidden in that view produce no polymesh
      // callbacks here.
      if (elem.IsHidden( currentView ))
      {
        return RenderNodeAction.Skip;
      }

      currentElem = elem;
      return RenderNodeAction.Proceed;
    }

    public void OnElementEnd( ElementId elementId )
    {
    }

    public RenderNodeAction OnFaceBegin( FaceNode node )
    {
      return RenderNodeAction.Proceed;
    }

    public void OnFaceEnd( FaceNode node )
    {
    }

    public RenderNodeAction OnInstanceBegin( InstanceNode node )
    {
      return RenderNodeAction.Proceed;
    }

    public void OnInstanceEnd( InstanceNode node )
    {
    }

    public void OnLight( LightNode node )
    {
    }

    public RenderNodeAction OnLinkBegin( LinkNode node )
    {
      return RenderNodeAction.Proceed;
    }

    public void OnLinkEnd( LinkNode node )
    {
    }

    public void OnMaterial( MaterialNode node )
    {
    }

    public void OnPolymesh( PolymeshTopology node )
    {
      // Relies on OnElementBegin having stored currentElem, which happens only for elements with a
      // model category that are not hidden.
      categories.Add( currentElem.Category.Name );
    }

    public void OnRPC( RPCNode node )
    {
    }

    public RenderNodeAction OnViewBegin( ViewNode node )
    {
      // A null view makes the whole view node skipped, which also keeps IsHidden from getting a
      // null view.
      currentView = exportedDocument.GetElement( node.ViewId ) as View;
      if (null == currentView)
      {
        return RenderNodeAction.Skip;
      }
      return RenderNodeAction.Proceed;
    }

    public void OnViewEnd( ElementId elementId )
    {
    }
  }
}

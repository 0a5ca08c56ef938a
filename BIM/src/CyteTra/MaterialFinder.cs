/*
 * Looks up a Revit element by id across the given document and every other open document,
 * returning the first match or null.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BIM.CyteTra
{
    class MaterialFinder
    {
        private Dictionary<string, Document> linkedDocs = new Dictionary<string, Document>();

        public MaterialFinder(Application app, Document document)
        {
            // The given document goes in first, so the key check below skips any open document
            // with the same path instead of letting Add throw.
            linkedDocs.Add(document.PathName, document);

            foreach (Document d in app.Documents)
            {
                if (!linkedDocs.ContainsKey(d.PathName))
                {
                    linkedDocs.Add(d.PathName, d);
                }
            }
        }

        public Element GetElement(long elemId)
        {
            return GetElement(new ElementId(elemId));
        }

        public Element GetElement(ElementId elemId)
        {
            foreach (Document d in linkedDocs.Values)
            {
                Element elem = d.GetElement(elemId);
                if (elem != null)
                {
                    return elem;
                }
            }
            return null;
        }

        public T Get<T>(ElementId elemId) where T : class
        {
            foreach (Document d in linkedDocs.Values)
            {
                // An element of another type becomes null through as, so the search moves on to
                // the next document.
                T elem = d.GetElement(elemId) as T;
                if (elem != null)
                {
                    return elem;
                }
            }
            return default(T);
        }
    }
}

/*
 * Finds Revit elements by id across the given document and the other documents open in the
 * application, each path name kept once. Both lookups search the stored documents in turn and
 * return the first match, or null if none has it.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BIM.CyteTra
{
    class MaterialFinder
    {
        private Dictionary<String, Document> linkedDocs = new Dictionary<string, Document>();

        public MaterialFinder(Autodesk.Revit.ApplicationServices.Application app, Document document)
        {
            linkedDocs.Add(document.PathName, document);
            foreach (Document doc in app.Documents)
            {
                // A document whose path is already stored is skipped, so the passed document keeps
                // its entry.
                if (!linkedDocs.ContainsKey(doc.PathName))
                {
                    linkedDocs.Add(doc.PathName, doc);
                }
            }
        }

        public Element GetElement(int elemId)
        {
            return GetElement(new ElementId(elemId));
        }

        public Element GetElement(ElementId elemId)
        {
            foreach (Document doc in linkedDocs.Values)
            {
                Element element = doc.GetElement(elemId);
                if (element != null)
                {
                    return element;
                }
            }
            return null;
        }

        public T Get<T>(ElementId elemId) where T : class
        {

            foreach (Document doc in linkedDocs.Values)
            {
                // The cast turns an element of another type into null, so the search moves on to
                // later documents.
                var element = doc.GetElement(elemId) as T;
                if (element != null)
                {
                    return element;
                }
            }
            // T is a reference type, so this is null.
            return default(T);
        }

    }
}

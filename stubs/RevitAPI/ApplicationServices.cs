// Stands in for the host's API, namespace Autodesk.Revit.ApplicationServices (the running host application).
// Written from the add-in's callers; it is not the real product's code.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Visual;

namespace Autodesk.Revit.ApplicationServices
{
    public enum LanguageType
    {
        English_USA,
        Chinese_Simplified,
        Chinese_Traditional
    }

    public class Application
    {
        private readonly List<Document> documents = new List<Document>();

        public string SubVersionNumber { get; } = "2024.2";

        public DocumentSet Documents
        {
            get
            {
                var set = new DocumentSet();
                foreach (Document document in documents)
                {
                    set.Insert(document);
                }
                return set;
            }
        }

        // The stand-in's host holds no library assets.
        public IList<Asset> GetAssets(AssetType assetType) => new List<Asset>();

        // Host-side way in: an open document.
        public void AddDocument(Document document)
        {
            if (!documents.Contains(document))
            {
                documents.Add(document);
            }
        }
    }

    public class ControlledApplication
    {
        // Host-side way in.
        public ControlledApplication(LanguageType language)
        {
            Language = language;
        }

        public LanguageType Language { get; }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add { } remove { } }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add { } remove { } }
    }
}

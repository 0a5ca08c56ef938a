// Stands in for the host's API, namespace Autodesk.Revit.ApplicationServices (the running host application).
// Written from the add-in's callers; it is not the real product's code.
using System;
using System.Collections.Generic;
using System.Linq;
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
        private readonly List<Asset> assets = new List<Asset>();

        // Host-side way in: the host's language and version.
        public Application(LanguageType language = LanguageType.English_USA, string versionNumber = "2024",
            string subVersionNumber = "2024.2")
        {
            Language = language;
            VersionNumber = versionNumber;
            SubVersionNumber = subVersionNumber;
        }

        public LanguageType Language { get; }
        public string VersionNumber { get; }
        public string SubVersionNumber { get; }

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

        public IList<Asset> GetAssets(AssetType assetType) => assets.Where(a => a.AssetType == assetType).ToList();

        // Host-side ways in: an open document, a library asset.
        public void AddDocument(Document document)
        {
            if (!documents.Contains(document))
            {
                documents.Add(document);
            }
        }

        public void AddAsset(Asset asset) => assets.Add(asset);
    }

    public class ControlledApplication
    {
        // Host-side way in.
        public ControlledApplication(LanguageType language)
        {
            Language = language;
        }

        public LanguageType Language { get; }

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        // Host-side ways in: the host fires its events.
        public void RaiseDocumentChanged(Document document, IEnumerable<ElementId> added,
            IEnumerable<ElementId> modified, IEnumerable<ElementId> deleted)
        {
            DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(document, added, modified, deleted));
        }

        public void RaiseDocumentClosing(Document document)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
        }
    }
}

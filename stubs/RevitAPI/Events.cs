// Stands in for the host's API, namespaces Autodesk.Revit.DB.Events and Autodesk.Revit.UI.Events (event arguments).
// Written from the add-in's callers; it is not the real product's code.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document document;
        private readonly List<ElementId> added;
        private readonly List<ElementId> modified;
        private readonly List<ElementId> deleted;

        // Host-side way in: the host reports what a transaction added, modified and deleted.
        public DocumentChangedEventArgs(Document document, IEnumerable<ElementId> added,
            IEnumerable<ElementId> modified, IEnumerable<ElementId> deleted)
        {
            this.document = document;
            this.added = new List<ElementId>(added ?? new ElementId[0]);
            this.modified = new List<ElementId>(modified ?? new ElementId[0]);
            this.deleted = new List<ElementId>(deleted ?? new ElementId[0]);
        }

        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => new List<ElementId>(added);
        public ICollection<ElementId> GetModifiedElementIds() => new List<ElementId>(modified);
        public ICollection<ElementId> GetDeletedElementIds() => new List<ElementId>(deleted);
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        // Host-side way in.
        public DocumentClosingEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
        // Read by the host: whether a handler asked to be called again without waiting for user input.
        public bool RaiseWithoutDelay { get; private set; }

        public void SetRaiseWithoutDelay()
        {
            RaiseWithoutDelay = true;
        }
    }

    public class ViewActivatedEventArgs : EventArgs
    {
        // Host-side way in.
        public ViewActivatedEventArgs(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.View previousActiveView,
            Autodesk.Revit.DB.View currentActiveView)
        {
            Document = document;
            PreviousActiveView = previousActiveView;
            CurrentActiveView = currentActiveView;
        }

        public Autodesk.Revit.DB.Document Document { get; }
        public Autodesk.Revit.DB.View PreviousActiveView { get; }
        public Autodesk.Revit.DB.View CurrentActiveView { get; }
    }
}

// Stands in for the host's API, namespaces Autodesk.Revit.DB.Events and Autodesk.Revit.UI.Events (event arguments).
// Written from the add-in's callers; it is not the real product's code. The stand-in's host raises none of its
// events, so nothing makes these arguments: they hold only what the add-in's handlers read, and it is empty.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        public Document GetDocument() => null;
        public ICollection<ElementId> GetAddedElementIds() => new List<ElementId>();
        public ICollection<ElementId> GetModifiedElementIds() => new List<ElementId>();
        public ICollection<ElementId> GetDeletedElementIds() => new List<ElementId>();
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        public Document Document { get; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
    }

    public class ViewActivatedEventArgs : EventArgs
    {
        public Autodesk.Revit.DB.View CurrentActiveView { get; }
    }
}

// Stands in for the host's API, namespaces Autodesk.Revit.UI and Autodesk.Revit.UI.Selection (commands, the
// user's documents and selection, the ribbon). Written from the add-in's callers; it is not the real product's code.
// Button images are not kept, since nothing reads them back; the image properties are typed ImageSource but hold
// no field of that type, since under Mono a class with a WPF-typed field fails to load.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        // Host-side way in.
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        // Host-side way in: the application and the document the user works in (none when null).
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application, Document activeDocument = null)
        {
            Application = application;
            if (activeDocument != null)
            {
                application.AddDocument(activeDocument);
                activeDocument.Application ??= application;
                ActiveUIDocument = new UIDocument(activeDocument);
            }
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; } = new Autodesk.Revit.UI.Selection.Selection();

        /// <summary>
        /// Write-only here, passing the view straight to the document; Revit's
        /// UIDocument.ActiveView can be read as well.
        /// </summary>
        public View ActiveView
        {
            set => Document.ActiveView = value;
        }
    }

    public class UIControlledApplication
    {
        private readonly List<KeyValuePair<string, List<RibbonPanel>>> tabs = new List<KeyValuePair<string, List<RibbonPanel>>>();

        // Host-side way in: the host's user-interface language.
        public UIControlledApplication(LanguageType language)
        {
            ControlledApplication = new ControlledApplication(language);
        }

        public ControlledApplication ControlledApplication { get; }

        /// <summary>
        /// Both events drop every handler and are never raised here, so add-in code hooked to them
        /// never runs; Revit raises Idling repeatedly while it is idle and ViewActivated each time
        /// a view becomes active.
        /// </summary>
        public event EventHandler<IdlingEventArgs> Idling { add { } remove { } }
        public event EventHandler<ViewActivatedEventArgs> ViewActivated { add { } remove { } }

        public void CreateRibbonTab(string tabName)
        {
            if (tabs.Any(t => t.Key == tabName))
            {
                throw new ArgumentException("A tab named " + tabName + " exists already.");
            }
            tabs.Add(new KeyValuePair<string, List<RibbonPanel>>(tabName, new List<RibbonPanel>()));
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panel = new RibbonPanel(panelName);
            PanelsOf(tabName).Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => new List<RibbonPanel>(PanelsOf(tabName));

        // Host-side way in: the ribbon's tabs in the order made.
        public IList<string> GetRibbonTabNames() => tabs.Select(t => t.Key).ToList();

        private List<RibbonPanel> PanelsOf(string tabName)
        {
            foreach (var tab in tabs)
            {
                if (tab.Key == tabName)
                {
                    return tab.Value;
                }
            }
            throw new ArgumentException("There is no tab named " + tabName + ".");
        }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Title = name;
        }

        public string Title { get; set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (items.Any(i => i.Name == itemData.Name))
            {
                throw new ArgumentException("The panel holds an item named " + itemData.Name + " already.");
            }
            RibbonItem item = itemData.CreateItem();
            items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() => new List<RibbonItem>(items);
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }

        internal abstract RibbonItem CreateItem();
    }

    public class PushButtonData : RibbonItemData
    {
        /// <summary>
        /// assemblyName is dropped here; Revit keeps it as PushButtonData.AssemblyName and loads
        /// the class named by ClassName from that assembly when the button is pressed.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            ClassName = className;
        }

        public string ClassName { get; }

        public ImageSource LargeImage
        {
            set { }
        }

        internal override RibbonItem CreateItem() => new PushButton(this);
    }

    public abstract class RibbonItem
    {
        protected RibbonItem(RibbonItemData itemData)
        {
            Name = itemData.Name;
            ItemText = itemData.Text;
            ToolTip = itemData.ToolTip;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData itemData) : base(itemData)
        {
            ClassName = itemData.ClassName;
        }

        public string ClassName { get; }

        public ImageSource LargeImage
        {
            set { }
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    // Nothing in the stand-in selects: the user's selection is empty.
    public class Selection
    {
        public ICollection<ElementId> GetElementIds() => new List<ElementId>();
    }
}

// Part of the Revit API stand-in: Autodesk.Windows (AdWindows.dll), the ribbon control model behind Revit's ribbon.
// The stand-in keeps a plain in-memory model: UIControlledApplication mirrors every tab, panel and button it creates
// here (tab Id = tab name, panel Source.Title = panel name, button Id = "CustomCtrl_%CustomCtrl_%<tab>%<panel>%<button>"),
// and the Quick Access Toolbar starts with Revit's standard items (one of them "ID_REVIT_FILE_PRINT").
// Images are kept as `object` (no WPF type, PresentationCore does not exist under Mono).
using System.Collections.ObjectModel;

namespace Autodesk.Windows
{
    /// <summary>The process-wide ribbon and Quick Access Toolbar.</summary>
    public static partial class ComponentManager
    {
        static RibbonControl ribbon = new RibbonControl();
        static QuickAccessToolBarSource quickAccessToolBar = QuickAccessToolBarSource.CreateStandard();

        public static RibbonControl Ribbon
        {
            get { return ribbon; }
        }

        public static QuickAccessToolBarSource QuickAccessToolBar
        {
            get { return quickAccessToolBar; }
        }

        /// <summary>Stand-in only: a new, empty ribbon and a standard toolbar (a new host session).</summary>
        internal static void Reset()
        {
            ribbon = new RibbonControl();
            quickAccessToolBar = QuickAccessToolBarSource.CreateStandard();
        }
    }

    public partial class RibbonControl
    {
        public RibbonTabCollection Tabs { get; } = new RibbonTabCollection();

        public RibbonTab FindTab(string id)
        {
            foreach (RibbonTab t in Tabs)
            {
                if (t.Id == id)
                {
                    return t;
                }
            }
            return null;
        }
    }

    public partial class RibbonTabCollection : Collection<RibbonTab>
    {
    }

    public partial class RibbonPanelCollection : Collection<RibbonPanel>
    {
    }

    public partial class RibbonItemCollection : Collection<RibbonItem>
    {
    }

    public partial class RibbonTab
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public bool IsVisible { get; set; } = true;
        public RibbonPanelCollection Panels { get; } = new RibbonPanelCollection();

        public override string ToString()
        {
            return Id;
        }
    }

    public partial class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
        public bool IsEnabled { get; set; } = true;
        public RibbonTab Tab { get; internal set; }

        public override string ToString()
        {
            return Source != null ? Source.Title : base.ToString();
        }
    }

    public partial class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public partial class RibbonItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public object ToolTip { get; set; }
        public string Description { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public object Image { get; set; }
        public object LargeImage { get; set; }

        public override string ToString()
        {
            return Id;
        }
    }

    public partial class RibbonButton : RibbonItem
    {
    }

    public partial class RibbonSeparator : RibbonItem
    {
    }

    public partial class QuickAccessToolBarSource
    {
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();

        public void AddStandardItem(RibbonItem item)
        {
            Items.Add(item);
        }

        public void InsertStandardItem(int index, RibbonItem item)
        {
            if (index < 0)
            {
                index = 0;
            }
            if (index > Items.Count)
            {
                index = Items.Count;
            }
            Items.Insert(index, item);
        }

        /// <summary>The toolbar Revit shows on a new installation.</summary>
        internal static QuickAccessToolBarSource CreateStandard()
        {
            QuickAccessToolBarSource qat = new QuickAccessToolBarSource();
            string[] ids =
            {
                "ID_REVIT_FILE_OPEN", "ID_REVIT_FILE_SAVE", "ID_REVIT_SYNCHRONIZE", "", "ID_EDIT_UNDO", "ID_EDIT_REDO", "",
                "ID_REVIT_FILE_PRINT", "", "ID_MEASURE_LINE", "ID_ANNOTATIONS_DIMENSION_ALIGNED", "ID_TAG_BY_CATEGORY",
                "ID_TEXT", "", "ID_VIEW_DEFAULT_3DVIEW", "ID_VIEW_NEW_SECTION", "ID_THIN_LINES", "", "ID_WINDOW_CLOSE_HIDDEN",
                "ID_WINDOW_SWITCH"
            };
            foreach (string id in ids)
            {
                RibbonItem item = id.Length == 0 ? (RibbonItem)new RibbonSeparator() : new RibbonButton();
                item.Id = id;
                item.Name = id;
                qat.Items.Add(item);
            }
            return qat;
        }
    }
}

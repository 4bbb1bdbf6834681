// Part of the Revit API stand-in: the Autodesk.Revit.UI ribbon (RibbonPanel, RibbonItem, PushButton, the *Data
// classes, ContextualHelp). Panels and buttons are recorded in the session (UISession) so that the host can poll
// availability classes and run commands, and each one is mirrored in Autodesk.Windows.ComponentManager.Ribbon.
// Images are kept in `object` fields: the product assigns WPF BitmapSource values, and a stand-in class with a
// field of a WPF type could not even load under Mono (no PresentationCore).
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType
    {
        ChmFile = 3
    }

    public enum RibbonItemType
    {
        PushButton = 0
    }

    public partial class ContextualHelp
    {
        /// <summary>
        /// In this stub both arguments are dropped; Revit's ContextualHelp keeps the help type and
        /// path.
        /// </summary>
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
        }
    }

    // ---- item data (what an add-in passes to RibbonPanel.AddItem) ----

    public abstract partial class RibbonItemData
    {
        protected RibbonItemData(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name of a ribbon item cannot be empty.", "name");
            }
            Name = name;
        }

        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        object toolTipImage;
        public object ToolTipImage { get { return toolTipImage; } set { toolTipImage = value; } }
    }

    public abstract partial class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name)
        {
            Text = text;
        }

        object image;
        object largeImage;
        public object Image { get { return image; } set { image = value; } }
        public object LargeImage { get { return largeImage; } set { largeImage = value; } }
    }

    public partial class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    // ---- items on the ribbon ----

    public partial class RibbonItem
    {
        internal Autodesk.Windows.RibbonItem mirror;
        string itemText;
        string toolTip;
        string longDescription;
        object toolTipImage;
        bool enabled = true;
        bool visible = true;

        internal RibbonItem(RibbonPanel panel, string name, RibbonItemType itemType)
        {
            Panel = panel;
            Name = name;
            ItemType = itemType;
        }

        public string Name { get; }
        public RibbonItemType ItemType { get; }

        /// <summary>Stand-in only: the panel holding the item.</summary>
        internal RibbonPanel Panel { get; }

        public string ItemText
        {
            get { return itemText; }
            set { itemText = value; if (mirror != null) mirror.Text = value; }
        }

        public string ToolTip
        {
            get { return toolTip; }
            set { toolTip = value; if (mirror != null) mirror.ToolTip = value; }
        }

        public string LongDescription
        {
            get { return longDescription; }
            set { longDescription = value; if (mirror != null) mirror.Description = value; }
        }

        public object ToolTipImage
        {
            get { return toolTipImage; }
            set { toolTipImage = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; if (mirror != null) mirror.IsEnabled = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; if (mirror != null) mirror.IsVisible = value; }
        }

        /// <summary>
        /// In this stub the help object is ignored and nothing is attached; in Revit this sets the
        /// help shown for the item.
        /// </summary>
        public void SetContextualHelp(ContextualHelp contextualHelp)
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public partial class RibbonButton : RibbonItem
    {
        object image;
        object largeImage;

        internal RibbonButton(RibbonPanel panel, string name, RibbonItemType itemType) : base(panel, name, itemType)
        {
        }

        public object Image
        {
            get { return image; }
            set { image = value; if (mirror != null) mirror.Image = value; }
        }

        public object LargeImage
        {
            get { return largeImage; }
            set { largeImage = value; if (mirror != null) mirror.LargeImage = value; }
        }
    }

    public partial class PushButton : RibbonButton
    {
        internal PushButton(RibbonPanel panel, PushButtonData data) : base(panel, data.Name, RibbonItemType.PushButton)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; set; }
        public string ClassName { get; internal set; }
        public string AvailabilityClassName { get; set; }

        /// <summary>
        /// Stand-in only: the last answer of the availability class (polled by the host), null until polled.
        /// A button without an availability class is available whenever a document is open, as in Revit.
        /// </summary>
        internal bool? LastAvailability { get; set; }
    }

    public partial class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        readonly UISession session;
        internal readonly Autodesk.Windows.RibbonPanel mirror;
        bool enabled = true;

        internal RibbonPanel(UISession session, string tabName, string name, Autodesk.Windows.RibbonPanel mirror)
        {
            this.session = session;
            TabName = tabName;
            Name = name;
            this.mirror = mirror;
        }

        public string Name { get; }

        /// <summary>Stand-in only: the tab holding the panel.</summary>
        internal string TabName { get; }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; if (mirror != null) mirror.IsEnabled = value; }
        }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (itemData == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("itemData");
            }
            foreach (RibbonItem existing in items)
            {
                if (existing.Name == itemData.Name)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException(
                        "An item with the name \"" + itemData.Name + "\" already exists in the panel \"" + Name + "\".", "itemData");
                }
            }
            PushButtonData pushData = itemData as PushButtonData;
            // In this stub any item data other than PushButtonData is rejected with an
            // ArgumentException; Revit's AddItem also accepts other kinds of item data, such as
            // pulldown and split buttons.
            if (pushData == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    "The stand-in ribbon takes push buttons only (" + itemData.GetType().Name + ").", "itemData");
            }

            PushButton button = new PushButton(this, pushData);
            Autodesk.Windows.RibbonButton win = new Autodesk.Windows.RibbonButton
            {
                Id = "CustomCtrl_%CustomCtrl_%" + TabName + "%" + Name + "%" + pushData.Name,
                Name = pushData.Name,
            };
            button.mirror = win;
            button.ItemText = pushData.Text;
            button.ToolTip = pushData.ToolTip;
            button.LongDescription = pushData.LongDescription;
            button.ToolTipImage = pushData.ToolTipImage;
            button.Image = pushData.Image;
            button.LargeImage = pushData.LargeImage;
            items.Add(button);
            if (mirror != null)
            {
                mirror.Source.Items.Add(win);
            }
            session.RegisterButton(button);
            return button;
        }

        public void AddSeparator()
        {
            if (mirror != null)
            {
                mirror.Source.Items.Add(new Autodesk.Windows.RibbonSeparator { Id = "" });
            }
        }

        public IList<RibbonItem> GetItems()
        {
            return new List<RibbonItem>(items);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

// Stand-in for the macOS host (AppKit): controls are plain objects that hold their state (title,
// string value, state, hidden, enabled, items, selection). Nothing is drawn; Host.cs loads the
// storyboard and drives the controls from typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }
    public enum NSButtonType : ulong { MomentaryLightButton = 0, PushOnPushOff = 1, Toggle = 2, Switch = 3, Radio = 4, MomentaryChange = 5, OnOff = 6, MomentaryPushIn = 7 }
    public enum NSAlertStyle : ulong { Warning = 0, Informational = 1, Critical = 2 }
    public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }
    public enum NSModalResponse : long { OK = 1, Cancel = 0, Stop = -1000, Abort = -1001, Continue = -1002 }
    public enum NSApplicationTerminateReply : ulong { Cancel = 0, Now = 1, Later = 2 }
    public enum NSWindowButton : ulong { CloseButton = 0, MiniaturizeButton = 1, ZoomButton = 2 }
    public enum NSWindowOrderingMode : long { Below = -1, Out = 0, Above = 1 }
    [Flags] public enum NSViewResizingMask : ulong { NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32 }
    public enum NSTextAlignment : ulong { Left = 0, Right = 1, Center = 2, Justified = 3, Natural = 4 }
    public enum NSImageScale : ulong { ProportionallyDown = 0, AxesIndependently = 1, None = 2, ProportionallyUpOrDown = 3 }
    public enum NSImageAlignment : ulong { Center = 0, Top = 1, TopLeft = 2, TopRight = 3, Left = 4, Bottom = 5, BottomLeft = 6, BottomRight = 7, Right = 8 }
    public enum NSCellImagePosition : ulong { NoImage = 0, ImageOnly = 1, ImageLeft = 2, ImageRight = 3, ImageBelow = 4, ImageAbove = 5, ImageOverlaps = 6 }
    public enum NSImageName { Caution, Information, Computer }

    public class NSResponder : NSObject { }

    public class NSAppearance : NSObject
    {
        internal NSAppearance(string name) { Name = name; }
        public string Name { get; }
    }

    public class NSColor : NSObject
    {
        private NSColor(int r, int g, int b) { CGColor = new CGColor(r / 255f, g / 255f, b / 255f); }
        public CGColor CGColor { get; }
        public static NSColor Red => new NSColor(255, 0, 0);
        public static NSColor White => new NSColor(255, 255, 255);
        public static NSColor Black => new NSColor(0, 0, 0);
        public static NSColor FromRgb(int red, int green, int blue) => new NSColor(red, green, blue);
    }

    public class NSFont : NSObject
    {
        private NSFont() { }
        /// <summary>
        /// The size argument is ignored in this stub and each call gives a new font with nothing
        /// set, unlike AppKit, which returns the bold system font at that point size.
        /// </summary>
        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new NSFont();
    }

    public static class NSStringAttributeKey
    {
        public static NSString ForegroundColor { get; } = new NSString("NSColor");
        public static NSString Font { get; } = new NSString("NSFont");
    }

    public class NSImage : NSObject
    {
        public NSImage() { }
        public NSImage(string fileName) { Name = fileName; }
        internal string Name { get; set; }
        public CGSize Size { get; set; }
        /// <summary>A named image only exists if a file of that name is beside the program.</summary>
        public static NSImage ImageNamed(string name)
        {
            // Only a .png resource is looked up in this stub, unlike AppKit, which also finds
            // images of other file types and images in asset catalogs.
            string path = NSBundle.MainBundle.PathForResource(name, "png");
            return path == null ? null : new NSImage(path);
        }
        public static NSImage ImageNamed(NSImageName name) => new NSImage { Name = name.ToString() };
    }

    public class NSView : NSResponder
    {
        private readonly List<NSView> subviews = new List<NSView>();
        private CGRect frame;
        private NSWindow window;

        public NSView() { }
        public NSView(CGRect frameRect) { frame = frameRect; }

        public NSView[] Subviews => subviews.ToArray();
        public NSView Superview { get; internal set; }
        public bool Hidden { get; set; }
        public string ToolTip { get; set; }
        public NSViewResizingMask AutoresizingMask { get; set; }
        public CALayer Layer { get; set; }
        public bool WantsLayer
        {
            get => Layer != null;
            set { if (value && Layer == null) Layer = new CALayer(); }
        }
        public NSWindow Window
        {
            get => window ?? Superview?.Window;
            internal set => window = value;
        }
        public CGRect Frame
        {
            get => frame;
            set { frame.X = value.X; frame.Y = value.Y; SetFrameSize(value.Size); }
        }
        public CGRect Bounds => new CGRect(0, 0, frame.Width, frame.Height);

        /// <summary>
        /// Only the stored size changes in this stub; AppKit also resizes the subviews according to
        /// their AutoresizingMask when the view autoresizes its subviews.
        /// </summary>
        public virtual void SetFrameSize(CGSize newSize) { frame.Width = newSize.Width; frame.Height = newSize.Height; }
        public virtual void Layout() { }

        public void AddSubview(NSView aView)
        {
            aView.Superview?.subviews.Remove(aView);
            aView.Superview = this;
            subviews.Add(aView);
        }

        public void AddSubview(NSView aView, NSWindowOrderingMode place, NSView otherView)
        {
            aView.Superview?.subviews.Remove(aView);
            aView.Superview = this;
            // With otherView null this stub always appends the view on top, unlike AppKit, which
            // puts it below all its siblings when place is Below and above them all when place is
            // Above.
            int i = otherView == null ? -1 : subviews.IndexOf(otherView);
            if (i < 0) subviews.Add(aView);
            else subviews.Insert(place == NSWindowOrderingMode.Below ? i : i + 1, aView);
        }

        /// <summary>The light appearance: there is no dark mode here.</summary>
        public NSAppearance GetEffectiveAppearance() => new NSAppearance("NSAppearanceNameAqua");

        /// <summary>Set on the view of a tab view item: it is reachable only while its item is selected.</summary>
        internal NSTabViewItem TabItem { get; set; }
    }

    /// <summary>Holds a control's title, state and enabled flag, and the action the storyboard gave it.</summary>
    public class NSCell : NSObject
    {
        public virtual string Title { get; set; } = "";
        public NSAttributedString AttributedTitle
        {
            // Attributes are dropped in this stub: setting keeps only the text, and getting builds
            // a plain string from Title, unlike AppKit, which keeps the colours and fonts of an
            // attributed title.
            get => new NSAttributedString(Title);
            set => Title = value?.Value ?? "";
        }
        public NSCellStateValue State { get; set; }
        public bool Enabled { get; set; } = true;
        public NSView ControlView { get; set; }
        internal NSButtonType ButtonType { get; set; } = NSButtonType.MomentaryPushIn;
        internal NSObject ActionTarget { get; set; }
        internal string ActionSelector { get; set; }
    }

    public class NSButtonCell : NSCell { }

    public class NSPopUpButtonCell : NSButtonCell { }

    public class NSControl : NSView
    {
        private NSCell cell;
        public NSControl() : this(new NSCell()) { }
        internal NSControl(NSCell aCell) { Cell = aCell; }

        public NSCell Cell
        {
            get => cell;
            set { cell = value; cell.ControlView = this; }
        }
        public bool Enabled { get => cell.Enabled; set => cell.Enabled = value; }
        public string StringValue { get; set; } = "";
        public double DoubleValue
        {
            get => double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
            set => StringValue = value.ToString(CultureInfo.InvariantCulture);
        }
        public NSFont Font { get; set; }
        public NSTextAlignment Alignment { get; set; }

        public event EventHandler Activated;
        internal void OnActivated() => Activated?.Invoke(this, EventArgs.Empty);

        /// <summary>A storyboard segue on the control: a click performs it on this controller.</summary>
        internal NSViewController SegueOwner { get; set; }
        internal string SegueIdentifier { get; set; }
    }

    public class NSButton : NSControl
    {
        public NSButton() : base(new NSButtonCell()) { }
        internal NSButton(NSButtonCell aCell) : base(aCell) { }

        public string Title { get => Cell.Title; set => Cell.Title = value ?? ""; }
        public NSCellStateValue State { get => Cell.State; set => Cell.State = value; }
        public void SetButtonType(NSButtonType aType) => Cell.ButtonType = aType;
        public NSImage Image { get; set; }
        public NSCellImagePosition ImagePosition { get; set; }
        public NSImageScale ImageScaling { get; set; }
        public bool Bordered { get; set; } = true;
        public bool Transparent { get; set; }
    }

    public class NSMenuItem : NSObject
    {
        public NSMenuItem(string title) { Title = title ?? ""; }
        public string Title { get; set; }
        public NSImage Image { get; set; }
    }

    public class NSPopUpButton : NSButton
    {
        private readonly List<NSMenuItem> items = new List<NSMenuItem>();
        private int selected = -1;

        public NSPopUpButton() : base(new NSPopUpButtonCell()) { }

        public nint ItemCount => items.Count;
        public NSMenuItem ItemAtIndex(nint index) => index >= 0 && index < items.Count ? items[(int)index] : null;
        public NSMenuItem SelectedItem => selected >= 0 && selected < items.Count ? items[selected] : null;
        public nint IndexOfSelectedItem => SelectedItem == null ? -1 : selected;

        public void AddItem(string title)
        {
            items.Add(new NSMenuItem(title));
            if (selected < 0) selected = 0;
        }

        public void RemoveItem(string title)
        {
            int i = items.FindIndex(m => m.Title == title);
            if (i < 0) return;
            items.RemoveAt(i);
            if (selected > i || selected >= items.Count) selected--;
            if (selected < 0 && items.Count > 0) selected = 0;
        }

        public void RemoveAllItems()
        {
            items.Clear();
            selected = -1;
        }

        public void SelectItem(nint index) => selected = index >= 0 && index < items.Count ? (int)index : -1;

        internal IReadOnlyList<NSMenuItem> Items => items;
    }

    public class NSTextField : NSControl
    {
        public bool Editable { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public bool Bordered { get; set; }
        public bool DrawsBackground { get; set; }
        public NSColor TextColor { get; set; }
    }

    public class NSSecureTextField : NSTextField { }

    public class NSComboBox : NSTextField { }

    public class NSImageView : NSControl
    {
        public NSImage Image { get; set; }
        public NSImageScale ImageScaling { get; set; }
        public NSImageAlignment ImageAlignment { get; set; }
    }

    public class NSProgressIndicator : NSView
    {
        public double DoubleValue { get; set; }
        public void StartAnimation(NSObject sender) => Animating = true;
        public void StopAnimation(NSObject sender) => Animating = false;
        internal bool Animating { get; private set; }
    }

    public class NSBox : NSView
    {
        public string Title { get; set; } = "";
    }

    public class NSTabViewItem : NSObject
    {
        public string Label { get; set; } = "";
        public NSView View { get; set; }
        public NSTabView TabView { get; internal set; }
    }

    public class NSTabView : NSView
    {
        private readonly List<NSTabViewItem> items = new List<NSTabViewItem>();
        public NSTabViewItem[] Items => items.ToArray();
        public NSTabViewItem Selected { get; private set; }
        public void Select(NSTabViewItem tab)
        {
            if (tab != null && items.Contains(tab)) Selected = tab;
        }
        internal void Add(NSTabViewItem item)
        {
            item.TabView = this;
            items.Add(item);
            if (Selected == null) Selected = item;
        }
    }

    public class NSTableColumn : NSObject
    {
        internal NSTableColumn(string identifier) { Identifier = identifier ?? ""; }
        public string Identifier { get; }
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount(NSTableView tableView) => 0;
    }

    public class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
    }

    public class NSTableView : NSControl
    {
        private SortedSet<nuint> selection = new SortedSet<nuint>();
        internal readonly List<NSTableColumn> Columns = new List<NSTableColumn>();

        public NSTableViewDataSource DataSource { get; set; }
        public NSTableViewDelegate Delegate { get; set; }
        public NSIndexSet SelectedRows => new NSIndexSet(selection);

        public void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
        {
            if (!byExtendingSelection) selection.Clear();
            foreach (nuint i in indexes) if ((nint)i < RowCount) selection.Add(i);
        }

        /// <summary>Rows are read from the data source when shown; a reload drops a selection past the end.</summary>
        public void ReloadData() => selection = new SortedSet<nuint>(selection.Where(i => (nint)i < RowCount));

        /// <summary>
        /// Empty in this stub, since nothing scrolls; AppKit scrolls the enclosing scroll view so
        /// that the row shows.
        /// </summary>
        public void ScrollRowToVisible(nint row) { }

        internal virtual nint RowCount => DataSource?.GetRowCount(this) ?? 0;
    }

    public class NSOutlineViewDataSource : NSObject
    {
        public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item) => 0;
        public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item) => null;
        public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item) => false;
    }

    public class NSOutlineViewDelegate : NSObject
    {
        public virtual NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;
    }

    public class NSOutlineView : NSTableView
    {
        private readonly HashSet<NSObject> expanded = new HashSet<NSObject>(ReferenceEqualityComparer.Instance);

        public new NSOutlineViewDataSource DataSource { get; set; }
        public new NSOutlineViewDelegate Delegate { get; set; }

        public void ExpandItem(NSObject item, bool expandChildren)
        {
            if (item == null || DataSource == null || !DataSource.ItemExpandable(this, item)) return;
            expanded.Add(item);
            if (!expandChildren) return;
            for (nint i = 0; i < DataSource.GetChildrenCount(this, item); i++) ExpandItem(DataSource.GetChild(this, i, item), true);
        }

        /// <summary>The visible rows: top-level items, and the children of expanded items, with their level.</summary>
        internal List<(NSObject Item, int Level)> VisibleRows()
        {
            var rows = new List<(NSObject, int)>();
            void AddChildren(NSObject parent, int level)
            {
                nint count = DataSource.GetChildrenCount(this, parent);
                for (nint i = 0; i < count; i++)
                {
                    NSObject child = DataSource.GetChild(this, i, parent);
                    rows.Add((child, level));
                    if (expanded.Contains(child) && DataSource.ItemExpandable(this, child)) AddChildren(child, level + 1);
                }
            }
            if (DataSource != null) AddChildren(null, 0);
            return rows;
        }

        internal override nint RowCount => VisibleRows().Count;
    }

    public interface INSWindowDelegate { }

    public class NSWindowDelegate : NSObject, INSWindowDelegate
    {
        public virtual bool WindowShouldClose(NSObject sender) => true;
        public virtual void WillClose(NSNotification notification) { }
    }

    public class NSWindow : NSResponder
    {
        private readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton>();
        internal NSWindow(string title) { Title = title ?? ""; }

        public string Title { get; set; }
        public INSWindowDelegate Delegate { get; set; }
        public CGSize ContentMinSize { get; set; }
        public NSViewController ContentViewController { get; internal set; }

        public NSButton StandardWindowButton(NSWindowButton b)
        {
            // This stub makes a plain NSButton for each kind on first request and keeps it, unlike
            // AppKit, which returns the window's own title-bar button, or null when the window's
            // style has none.
            if (!buttons.TryGetValue(b, out NSButton button)) buttons[b] = button = new NSButton();
            return button;
        }
    }

    public class NSStoryboardSegue : NSObject
    {
        /// <summary>
        /// The source controller is ignored in this stub, which has no SourceController, unlike
        /// AppKit's segue, which keeps it.
        /// </summary>
        public NSStoryboardSegue(string identifier, NSObject sourceController, NSObject destinationController)
        {
            Identifier = identifier;
            DestinationController = destinationController;
        }
        public string Identifier { get; }
        public NSObject DestinationController { get; }
    }

    public class NSViewController : NSResponder
    {
        private NSView view;

        /// <summary>
        /// The handle is ignored in this stub: no native object stands behind the controller.
        /// </summary>
        protected internal NSViewController(IntPtr handle) { }

        /// <summary>Loaded from the storyboard on first use: outlets, ViewDidLoad, AwakeFromNib.</summary>
        public NSView View
        {
            get
            {
                if (view == null && Loader != null)
                {
                    Action load = Loader;
                    Loader = null;
                    load();
                }
                return view;
            }
            set => view = value;
        }
        public virtual NSObject RepresentedObject { get; set; }

        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewWillDisappear() { }
        public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender) { }

        public virtual void PerformSegue(string identifier, NSObject sender) => Host.PerformSegue(this, identifier, sender);
        public virtual void DismissViewController(NSViewController viewController) => Host.Dismiss(viewController);

        internal Action Loader { get; set; }
        internal System.Xml.Linq.XElement Scene { get; set; }
    }

    public class NSWindowController : NSResponder
    {
        internal NSWindowController() { }
        public NSWindow Window { get; internal set; }
        public NSViewController ContentViewController { get; internal set; }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
    }

    public class NSApplication : NSResponder
    {
        private NSApplication() { }
        public static NSApplication SharedApplication { get; private set; }
        public NSApplicationDelegate Delegate { get; set; }
        public NSWindow MainWindow { get; internal set; }

        public static void Init()
        {
            if (SharedApplication != null) return;
            SharedApplication = new NSApplication();
            Host.Init();
        }

        /// <summary>Puts the program's folder, with the desktop opener stand-in, first on PATH; loads the main
        /// storyboard and runs the command loop; it does not return.</summary>
        public static void Main(string[] args)
        {
            Environment.SetEnvironmentVariable("PATH", AppContext.BaseDirectory + System.IO.Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Init();
            Host.Run();
        }

        public void Terminate(NSObject sender) => Host.Terminate(this);
    }

    public class NSAlert : NSObject
    {
        private readonly List<NSButton> buttons = new List<NSButton>();
        public NSAlertStyle AlertStyle { get; set; }
        public string MessageText { get; set; } = "";
        public string InformativeText { get; set; } = "";
        public NSImage Icon { get; set; }

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title };
            buttons.Add(button);
            return button;
        }

        /// <summary>Prints the alert and reads the answer (1000 first button, 1001 second, ...).</summary>
        public nint RunModal() => Host.ShowAlert(this);

        /// <summary>As RunModal; the handler then runs queued on the main loop.</summary>
        public void BeginSheet(NSWindow sheetWindow, Action<NSModalResponse> handler)
        {
            // The window argument is ignored in this stub and the call blocks until the answer is
            // read, unlike AppKit, which attaches the alert to the window as a sheet and returns
            // at once.
            nint answer = Host.ShowAlert(this);
            if (handler != null) Host.Post(() => handler((NSModalResponse)answer));
        }

        internal string[] ButtonTitles => buttons.Count == 0 ? new[] { "OK" } : buttons.Select(b => b.Title).ToArray();
    }

    public class NSOpenPanel : NSObject
    {
        private NSOpenPanel() { }
        public static NSOpenPanel OpenPanel => new NSOpenPanel();
        public bool CanChooseFiles { get; set; } = true;
        public bool CanChooseDirectories { get; set; }
        public bool AllowsMultipleSelection { get; set; }
        public string[] AllowedFileTypes { get; set; }
        public NSUrl[] Urls { get; internal set; } = new NSUrl[0];
        public NSUrl Url => Urls.FirstOrDefault();

        /// <summary>Prints OPEN and reads the chosen paths ("a|b"); 1 when some were chosen, 0 when cancelled.</summary>
        public nint RunModal() => Host.RunOpenPanel(this);
    }

    public class NSWorkspace : NSObject
    {
        private NSWorkspace() { }
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public bool OpenUrl(NSUrl url)
        {
            // Nothing is opened in this stub: the URL is only printed and the result is always
            // true, unlike AppKit, which returns false when it cannot open the URL.
            Host.Say("OPEN-URL " + url?.AbsoluteString);
            return true;
        }

        public bool OpenFile(string fullPath)
        {
            // As with OpenUrl, the path is only printed and true is returned, whereas AppKit opens
            // the file in its application and returns false when it cannot.
            Host.Say("OPEN-FILE " + fullPath);
            return true;
        }
    }
}

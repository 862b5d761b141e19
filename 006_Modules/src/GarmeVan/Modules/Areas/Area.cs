/*
 * Area is a node in a tree of screen regions. A root gets its bounds from a RawArea or keeps those
 * assigned to it, and UpdateAreaInfo docks its children into that space in priority order.
 * Changing DockType, Size, Priority or Parent recomputes the layout from the root, and every child
 * re-lays out its own children, raising AreaChanged only when its bounds actually changed.
 * Undocked areas whose RawArea refers to a monitor subscribe to the Areas collection's
 * ScreenBoundsChanged to re-read their rectangle. Names and aliases live in the shared Areas
 * registry, and Dispose detaches the node and deletes its children there.
 */
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Modules.Areas
{
    public class Area : RPCLifeTimeAwareInstance, IArea
    {
        protected readonly Areas areas;
        private readonly object _lock = new object();
        private readonly List<Area> _children = new List<Area>();
        private Area parent;
        private Rectangle bounds;
        private Unit1D _size;
        private int _priority;
        private AreaDockType _dockType = AreaDockType.None;
        private RawArea _rawArea;
        protected bool disposed;
        private AreaChangedEventHandler _areaChanged;
        private readonly string _name;

        /// <summary>
        /// Each option is applied through its setter, so each may trigger a layout pass. Because
        /// RawArea is applied before DockType, a configured DockType survives the RawArea setter's
        /// reset to None. The parent is looked up by name in Areas, and aliases are registered
        /// last.
        /// </summary>
        public Area(Areas areas, AreaConfig config)
        {
            this.areas = areas;

            _name = config.Name;

            if (config.RawArea != null)
            {
                this.RawArea = (config.RawArea);
            }

            if (config.DockType != null)
            {
                this.DockType = config.DockType.Value;
            }

            if (config.Priority != null)
            {
                this.Priority = (int)config.Priority;
            }

            if (config.Size != null)
            {
                this.Size = config.Size;
            }

            if (!string.IsNullOrEmpty(config.ParentName))
            {
                this.Parent = areas.Get(config.ParentName);
            }

            if (config.Aliases == null)
            {
                return;
            }

            foreach (string alias in config.Aliases)
            {
                CreateAlias(alias);
            }
        }

        /// <summary>
        /// Returns a new array, so callers cannot change the internal child list.
        /// </summary>
        public IArea[] Children => _children.ToArray();

        public IArea Root
        {
            get
            {
                IArea area;
                // Follows Parent links upward until one is null; an area without a parent is its
                // own root.
                for (area = this; area.Parent != null; area = area.Parent) { }
                return area;
            }
        }

        public IArea Parent
        {
            get => this.parent;
            // Moves this area between parents' child lists and re-lays out the affected trees; the
            // cast means the value must be an Area or null.
            set
            {
                if (this.parent == value)
                {
                    return;
                }

                // Captured before the links change, since afterwards Root would follow the new
                // parent.
                IArea oldRoot = Root;
                Area oldParent = this.parent;
                this.parent = (Area)value;
                if (oldParent != null)
                {
                    oldParent._children.Remove(this);
                }

                this.parent?._children.Add(this);

                Area newRoot = (Area)Root;
                // The old tree needs a new layout only if it is a different tree that this area
                // was not the root of, since it lost this subtree's space.
                if (oldRoot != newRoot && oldRoot != this)
                {
                    ((Area)oldRoot).UpdateAreaInfo();
                }

                // The new root is always recomputed so this area and its siblings get their docked
                // space.
                newRoot.UpdateAreaInfo();
            }
        }

        /// <summary>
        /// Uses the same compare-and-exchange retry loop as AppBar, so concurrent add and remove
        /// calls do not overwrite each other.
        /// </summary>
        public event AreaChangedEventHandler AreaChanged
        {
            add
            {
                AreaChangedEventHandler current = this._areaChanged;
                AreaChangedEventHandler expected;
                do
                {
                    expected = current;
                    AreaChangedEventHandler updated = (AreaChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._areaChanged, updated, expected);
                }
                while (current != expected);
            }
            remove
            {
                AreaChangedEventHandler current = this._areaChanged;
                AreaChangedEventHandler expected;
                do
                {
                    expected = current;
                    AreaChangedEventHandler updated = (AreaChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref this._areaChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        public string Name => this._name;

        public AreaDockType DockType
        {
            get => this._dockType;
            // A real change re-runs layout from the root, since one child's dock side changes the
            // space left for the siblings after it.
            set
            {
                if (this._dockType == value)
                {
                    return;
                }

                this._dockType = value;
                ((Area)this.Root).UpdateAreaInfo();
            }
        }

        public Unit1D Size
        {
            get => this._size;
            // Size is converted to pixels against the remaining width or height during layout, so
            // a change re-lays out from the root.
            set
            {
                if (this._size == value)
                {
                    return;
                }

                this._size = value;
                ((Area)this.Root).UpdateAreaInfo();
            }
        }

        public int Priority
        {
            get => this._priority;
            // Priority decides the order in which siblings take space, lowest first, so a change
            // re-lays out from the root.
            set
            {
                if (this._priority == value)
                {
                    return;
                }

                this._priority = value;
                ((Area)this.Root).UpdateAreaInfo();
            }
        }

        internal void RaiseAreaChanged()
        {
            if (this._areaChanged == null)
            {
                return;
            }

            this._areaChanged(this);
        }

        public Rectangle Bounds
        {
            get => this.bounds;
            // A changed rectangle lays out the children and then notifies subscribers. An
            // unchanged one still lays out the children, which keeps the layout cascading down the
            // tree when UpdateAreaInfo reassigns an undocked child's own bounds.
            private set
            {
                if (this.bounds != value)
                {
                    this.bounds = value;
                    this.UpdateAreaInfo();
                    this.RaiseAreaChanged();
                }
                else
                {
                    this.UpdateAreaInfo();
                }
            }
        }

        public RawArea RawArea
        {
            get => this._rawArea;
            // The value must not be null, since its ScreenRect is read at once. The field is
            // written directly rather than through Bounds, and subscribers are notified even when
            // the rectangle is unchanged. Forcing DockType to None starts its own layout pass from
            // the root.
            set
            {
                this._rawArea = value;
                this.bounds = this._rawArea.ScreenRect;
                if (this.DockType != AreaDockType.None)
                {
                    this.DockType = AreaDockType.None;
                }

                this.RegisterScreenBoundsChanged();
                this.UpdateAreaInfo();
                this.RaiseAreaChanged();
            }
        }

        /// <summary>
        /// Only undocked areas whose raw corners carry a non-zero MonitorReference follow screen
        /// changes; unsubscribing before the conditional subscribe keeps repeated calls from
        /// stacking handlers.
        /// </summary>
        private void RegisterScreenBoundsChanged()
        {
            bool followsScreenBounds = false;

            if (this.DockType == AreaDockType.None)
            {
                if (this.RawArea != null)
                {
                    followsScreenBounds = this._rawArea.TopLeft.MonitorReference != 0 || this._rawArea.BottomRight.MonitorReference != 0;
                }
            }

            this.areas.ScreenBoundsChanged -= this.OnScreenBoundsChanged;
            if (followsScreenBounds)
            {
                this.areas.ScreenBoundsChanged += this.OnScreenBoundsChanged;
            }
        }

        /// <summary>
        /// Re-reads the raw rectangle for the new screen layout, then lays out children and
        /// notifies, whether or not the rectangle changed.
        /// </summary>
        private void OnScreenBoundsChanged()
        {
            if (this._rawArea != null)
            {
                this.bounds = this._rawArea.ScreenRect;
            }

            this.UpdateAreaInfo();
            this.RaiseAreaChanged();
        }

        /// <summary>
        /// Divides this area's bounds among its children: each docked child takes a strip from the
        /// matching edge of the space still free, and that space shrinks for the next child. For
        /// example, bounds 0,0,1000x800, a Left child whose Size gives 200 pixels and then a Top
        /// child giving 100 leave the left child 0,0,200x800, the top child 200,0,800x100, and
        /// 200,100,800x700 free. Other dock types fill what remains.
        /// </summary>
        private void UpdateAreaInfo()
		{
            lock (this._lock)
            {
                Rectangle screenRect = this.Bounds;
                // OrderBy is stable, so equal priorities keep insertion order; the snapshot array
                // keeps this loop independent of child-list changes during the recursive layout.
                Area[] children = this._children.OrderBy(x => x.Priority).ToArray();
                foreach (Area area in children)
                {
                    switch (area.DockType)
                    {
                        case AreaDockType.Left:
                            int leftWidth = (int)area.Size.ToPixels(screenRect.Width).Value;
                            area.Bounds = new Rectangle(screenRect.Left, screenRect.Top, leftWidth, screenRect.Height);
                            screenRect = new Rectangle(screenRect.Left + leftWidth, screenRect.Top, screenRect.Width - leftWidth, screenRect.Height);
                            break;
                        case AreaDockType.Right:
                            int rightWidth = (int)area.Size.ToPixels(screenRect.Width).Value;
                            area.Bounds = new Rectangle(screenRect.Right - rightWidth, screenRect.Top, rightWidth, screenRect.Height);
                            screenRect = new Rectangle(screenRect.Left, screenRect.Top, screenRect.Width - rightWidth, screenRect.Height);
                            break;
                        case AreaDockType.Top:
                            int topHeight = (int)area.Size.ToPixels(screenRect.Height).Value;
                            area.Bounds = new Rectangle(screenRect.Left, screenRect.Top, screenRect.Width, topHeight);
                            screenRect = new Rectangle(screenRect.Left, screenRect.Top + topHeight, screenRect.Width, screenRect.Height - topHeight);
                            break;
                        case AreaDockType.Bottom:
                            int bottomHeight = (int)area.Size.ToPixels(screenRect.Height).Value;
                            area.Bounds = new Rectangle(screenRect.Left, screenRect.Bottom - bottomHeight, screenRect.Width, bottomHeight);
                            screenRect = new Rectangle(screenRect.Left, screenRect.Top, screenRect.Width, screenRect.Height - bottomHeight);
                            break;
                        case AreaDockType.None:
                            // Self-assignment keeps the rectangle but still runs the Bounds
                            // setter, which lays out this child's own children.
                            area.Bounds = area.Bounds;
                            break;
                        default:
                            area.Bounds = screenRect;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Aliases are extra names for this area in the shared Areas registry, and Aliases asks
        /// that registry for every name mapped to this area.
        /// </summary>
        public void CreateAlias(string @alias) => this.areas.RegisterArea(this, @alias);

        public void RemoveAlias(string @alias) => this.areas.UnregisterArea(@alias);

        public string[] Aliases => this.areas.GetAreaNames(this);

        /// <summary>
        /// Repeat calls still run base.Dispose, but the disposed flag stops the rest. Clearing
        /// Parent re-lays out the old root. The child list is copied first because setting
        /// child.Parent removes the child from _children, and each child is detached before being
        /// deleted from Areas.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            lock (this)
            {
                if (this.disposed)
                {
                    return;
                }

                this.disposed = true;
                this._areaChanged = null;
                this.areas.ScreenBoundsChanged -= this.OnScreenBoundsChanged;
                this.Parent = null;
                foreach (Area child in this._children.ToArray())
                {
                    child.Parent = null;
                    this.areas.DeleteArea(child);
                }
            }
        }
    }
}

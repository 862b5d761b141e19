/*
 * Shows the windows from a Windows collection as a tree, hides top-level entries that fail the
 * filter list, and lets the user act on the selected window. Top-level windows get a TreeNodeState
 * record at load; child records are made only when a node is first expanded, with a "..."
 * placeholder giving the expand arrow until then. Each record keeps an IsVisible flag, and
 * UpdateNodeTree adds or removes the real TreeNode to match it. Window events are posted to the
 * form's thread to refresh colour, text and visibility, and the owner-drawn tree paints handle,
 * title and class in separate colours.
 */
using GarmeVan.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static WindowSpy.WindowFilter;

namespace WindowSpy
{
    using Windows = GarmeVan.Windows.Windows;
    public partial class WindowsOverview : Form
    {
        /// <summary>
        /// Keeps per-window state apart from the TreeNode, so a node removed from the tree by
        /// filtering keeps its child records and flags and can be added back later.
        /// </summary>
        public class TreeNodeState
        {
            public Func<TreeNode> OnAddNode;
            public List<TreeNodeState> ChildNodes = new List<TreeNodeState>();
            public TreeNodeCollection ParentNodeCollection
            {
                // Root records have this set when created; for a child it is resolved on first use
                // from the parent's TreeNode, which creates that TreeNode if it does not exist
                // yet.
                get => parentNodeCollection ?? (parentNodeCollection = Parent.TreeNode.Nodes);
                set => parentNodeCollection = value;
            }

            /// <summary>
            /// Built on first access by OnAddNode and then cached, so each record has exactly one
            /// TreeNode.
            /// </summary>
            public TreeNode TreeNode => treeNode ?? (treeNode = OnAddNode());
            public Window Window;
            public TreeNodeState Parent;
            /// <summary>
            /// IsVisible is the filter result that UpdateNodeTree applies; HasExpandedInitially
            /// makes BeforeExpand build the child records only once.
            /// </summary>
            public bool IsVisible, HasExpandedInitially;

            private TreeNodeCollection parentNodeCollection;
            private TreeNode treeNode;
        }

        public WindowsOverview()
        {
            InitializeComponent();
            // When a properties window becomes active, the matching node in this tree is selected
            // and scrolled into view.
            WindowProperties.OnActiveWindowChanged += OnWindowPropertiesActivated;
            filters.Add(new Filter());
        }

        private void OnWindowPropertiesActivated(Window window)
        {
            // Only windows that already have a record can be selected; any other window is
            // ignored.
            var treeNodeState = SearchNode(window.Handle, windowNodes);
            if (treeNodeState is null)
                return;

            ExpandParentNode(treeNodeState.Parent);
            windowsTreeView.SelectedNode = treeNodeState.TreeNode;
            treeNodeState.TreeNode.EnsureVisible();
        }

        private void AddWindow(Window window, TreeNodeState parentNode = null)
        {
            // Event handlers below go through BeginInvoke, which queues the update on the form's
            // thread and returns without waiting.
            Action<Action> onUIThread = action => this.BeginInvoke(action);

            // Child records leave the collection null so the getter later resolves it from the
            // parent's TreeNode.
            var nodeState = new TreeNodeState
            {
                ParentNodeCollection = parentNode is null ? windowsTreeView.Nodes : null,
                Window = window,
                Parent = parentNode,
            };
            nodeState.OnAddNode = () =>
            {
                var newNode = new TreeNode()
                {
                    ContextMenuStrip = contextMenuStrip1,
                    Tag = nodeState,
                };

                // A placeholder child makes the tree draw an expand glyph;
                // windowsTreeView_BeforeExpand clears it and adds the real children.
                if (window.Children.Length > 0)
                    newNode.Nodes.Add("...");
                newNode.ImageKey = "none";

                return newNode;
            };

            if (parentNode is null)
            {
                // Creates the root's TreeNode now but does not put it in the tree; UpdateNodeTree
                // adds it once IsVisible is known.
                _ = nodeState.TreeNode;
                windowNodes.Add(nodeState);
            }
            else
                parentNode.ChildNodes.Add(nodeState);

            // Sets the initial colour, text and IsVisible; passing true for child records makes
            // them visible whatever the filters say.
            UpdateNode(nodeState, parentNode != null);

            // Only show and hide events pass updateNodeTree, so a change in the filter result
            // re-syncs the tree; the other events refresh colour and text and recompute IsVisible
            // without re-syncing.
            window.Showed += _ => onUIThread(() => UpdateNode(nodeState, parentNode != null, true));
            window.Hidden += _ => onUIThread(() => UpdateNode(nodeState, parentNode != null, true));
            window.Destroyed += _ => onUIThread(() => UpdateNode(nodeState, parentNode != null));
            window.TitleChanged += _ => onUIThread(() => UpdateNode(nodeState, parentNode != null));
            window.Activated += _ => onUIThread(() => UpdateNode(nodeState, parentNode != null));
            window.Deactivated += _ => onUIThread(() => UpdateNode(nodeState, parentNode != null));
        }

        private void alwaysOnTopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TopMost = alwaysOnTopToolStripMenuItem.Checked;
        }

        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Relies on a selected node; windowsTreeView_MouseUp selects the node under a
            // right-click, and this handler acts on that selection.
            var parent = (TreeNodeState)windowsTreeView.SelectedNode.Tag;
            parent.Window.Close(useSysCommand: false);
        }

        /// <summary>
        /// Makes sure a window has a record and an expanded node by walking up to its topmost
        /// ancestor first. Expanding a node raises BeforeExpand, which creates its child records,
        /// so the next SearchNode one level down can succeed. Example: for C under B under A, the
        /// recursion adds and expands A (creating B), then expands B (creating C), then finds and
        /// expands C.
        /// </summary>
        private void CreateAndExpandWindowNodeTree(Window window)
        {
            if (window is null)
                return;

            TreeNodeState node = SearchNode(window.Handle, windowNodes);
            if (node is null)
            {
                if (window.Parent is null)
                {
                    AddWindow(window);
                    node = SearchNode(window.Handle, windowNodes);
                }
                else
                {
                    CreateAndExpandWindowNodeTree(window.Parent);
                    node = SearchNode(window.Handle, windowNodes);
                }
            }
            // Null when the window was not among its parent's children at the time the parent was
            // first expanded.
            node?.TreeNode.Expand();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Recurses to the outermost ancestor before expanding, so nodes open from the top down.
        /// </summary>
        private void ExpandParentNode(TreeNodeState node)
        {
            if (node is null)
                return;
            ExpandParentNode(node.Parent);
            node.TreeNode.Expand();
        }

        /// <summary>
        /// Recomputes IsVisible for every top-level record and its children, then re-syncs the
        /// whole tree once; also wired to the Reapply filters menu item.
        /// </summary>
        private void FilterChanged(object sender, EventArgs e)
        {
            foreach (var node in windowNodes)
                UpdateNode(node);

            UpdateNodeTree(windowNodes);
        }

        private void filterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var settingsDialog = new FilterSettings(filters);
            settingsDialog.ShowDialog(this);
            // The new list is read from the static FilterSettings.FilterInfo.Filters rather than
            // from the dialog instance, and it is applied whatever result the dialog closed with.
            filters = FilterSettings.FilterInfo.Filters.Select(i => i.Filter).ToList();
            FilterChanged(null, null);
        }

        private void findToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var findDialog = new FindWindow(windows);
            if (findDialog.ShowDialog(this) != DialogResult.OK)
                return;

            int handle = findDialog.WindowHandle;
            var node = SearchNode(handle, windowNodes);
            if (node is null)
            {
                // Makes sure the window's Root has a record, then builds and expands the path down
                // to the window so SearchNode can find it.
                var window = windows.GetWindow(handle);
                if (SearchNode(window.Root.Handle, windowNodes) is null)
                    AddWindow(window.Root);

                CreateAndExpandWindowNodeTree(window);
                node = SearchNode(handle, windowNodes);
            }
            if (!(node is null))
            {
                ExpandParentNode(node.Parent);
                node.TreeNode.EnsureVisible();
                windowsTreeView.SelectedNode = node.TreeNode;

                // Make the Windows Spy window top most again, because setting the selected node may deactivate it.
                var localAlwaysOnTop = TopMost;
                TopMost = false;
                TopMost = localAlwaysOnTop;

                // Opens a properties window for the found window in addition to selecting its
                // node.
                var properties = new WindowProperties(windows, node.Window);
                properties.Show(this);
            }
        }

        /// <summary>
        /// Called on load and by Reload: disposes the previous collection, drops all records and
        /// tree nodes, then adds a record for each entry in windows.All before one UpdateNodeTree
        /// call inserts the visible ones.
        /// </summary>
        private void GatherWindows()
        {
            windows?.Dispose();

            windowNodes = new List<TreeNodeState>();
            windowsTreeView.Nodes.Clear();
            windows = new Windows();
            windows.Start();
            foreach (Window window in windows.All)
            {
                AddWindow(window);
            }

            UpdateNodeTree(windowNodes);
        }

        /// <summary>
        /// Activate only acts on visible windows, switching to the window and then flashing it
        /// through Highlighter.
        /// </summary>
        private void highlightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var parent = (TreeNodeState)windowsTreeView.SelectedNode.Tag;
            if (parent.Window.IsVisible)
            {
                parent.Window.SwitchToWindow();
                Highlighter.Flash(parent.Window, 1000);
            }
        }

        /// <summary>
        /// Same as Activate but only flashes, without switching to the window.
        /// </summary>
        private void highlightToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            var parent = (TreeNodeState)windowsTreeView.SelectedNode.Tag;
            if (parent.Window.IsVisible)
                Highlighter.Flash(parent.Window, 1000);
        }

        private void liveFocusedWindowViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var liveView = new LiveActiveWindowView();
            liveView.Show(this);
        }

        private void maximizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var parent = (TreeNodeState)windowsTreeView.SelectedNode.Tag;
            parent.Window.IsMaximized = true;
        }

        private void minimizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var parent = (TreeNodeState)windowsTreeView.SelectedNode.Tag;
            parent.Window.IsMinimized = true;
        }

        /// <summary>
        /// With OwnerDrawText the handler paints the label itself: handle, quoted title and class
        /// side by side, with state shown by background or text alpha.
        /// </summary>
        private void myTreeView_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            var treeNodeState = (TreeNodeState)e.Node.Tag;
            // The "..." placeholder nodes carry no Tag, and a zero-height bounds has nothing to
            // paint, so both are left to default drawing.
            if (treeNodeState is null || e.Bounds.Height == 0)
            {
                e.DrawDefault = true;
                return;
            }
            var window = treeNodeState.Window;

            var isSelected = e.Node.IsSelected;
            bool isDestroyed = window.IsDestroyed;

            bool isActivated = window.IsActivated;
            bool isHidden = !window.IsVisible;

            Font nodeFont = e.Node.NodeFont;
            if (nodeFont is null)
                nodeFont = ((TreeView)sender).Font;

            // Formats the handle as at least eight uppercase hex digits, e.g. 107188 becomes
            // 0x0001A2B4.
            var handleStr = string.Format("0x{0:X8}", window.Handle);
            var titleStr = "\"" + window.Title + "\"";
            var classStr = window.Class ?? "";

            // Measuring each string with an extra '_' makes every segment one character wider,
            // leaving a gap before the next one.
            SizeF handleStrSize = e.Graphics.MeasureString(handleStr + '_', nodeFont);
            SizeF titleStrSize = e.Graphics.MeasureString(titleStr + '_', nodeFont);
            SizeF classStrSize = e.Graphics.MeasureString(classStr + '_', nodeFont);

            // Each rectangle starts at the Right of the previous one, so the three segments run
            // left to right from the node's bounds.
            var handleRect = new Rectangle(e.Bounds.Location.X, e.Bounds.Location.Y, (int)handleStrSize.Width, (int)handleStrSize.Height);
            var titleRect = new Rectangle(handleRect.Right, e.Bounds.Location.Y, (int)titleStrSize.Width, (int)titleStrSize.Height);
            var classRect = new Rectangle(titleRect.Right, e.Bounds.Location.Y, (int)classStrSize.Width, (int)classStrSize.Height);

            // The background spans only the painted text, from the node's left edge to the end of
            // the class segment.
            var backgroundRect = new Rectangle(e.Bounds.Location.X, e.Bounds.Location.Y, classRect.Right - e.Bounds.Location.X, e.Bounds.Height);

            var backGroundBrush = new SolidBrush(Color.White);
            var handleBrush = new SolidBrush(Color.Black);
            var titleBrush = new SolidBrush(Color.Blue);
            var classBrush = new SolidBrush(Color.DarkGreen);

            // Only the first matching state applies: selected, then destroyed, then hidden, then
            // activated. Hidden changes the text brushes to alpha 128 instead of tinting the
            // background; each replaced brush is disposed by its using block.
            if (isSelected)
                using (var old = backGroundBrush) backGroundBrush = new SolidBrush(Color.LightSkyBlue);
            else if (isDestroyed)
                using (var old = backGroundBrush) backGroundBrush = new SolidBrush(Color.FromArgb(32, Color.Red));
            else if (isHidden)
            {
                using (var old = handleBrush) handleBrush = new SolidBrush(Color.FromArgb(128, old.Color));
                using (var old = titleBrush) titleBrush = new SolidBrush(Color.FromArgb(128, old.Color));
                using (var old = classBrush) classBrush = new SolidBrush(Color.FromArgb(128, old.Color));
            }
            else if (isActivated)
                using (var old = backGroundBrush) backGroundBrush = new SolidBrush(Color.FromArgb(32, Color.Green));

            e.Graphics.FillRectangle(backGroundBrush, backgroundRect);
            e.Graphics.DrawString(handleStr, nodeFont, handleBrush, handleRect);
            e.Graphics.DrawString(titleStr, nodeFont, titleBrush, titleRect);
            e.Graphics.DrawString(classStr, nodeFont, classBrush, classRect);
            backGroundBrush.Dispose();
            handleBrush.Dispose();
            titleBrush.Dispose();
            classBrush.Dispose();
            // The dotted selection frame is shrunk by one pixel so its right and bottom edges fall
            // inside the painted background.
            if (isSelected)
            {
                using (var p = new Pen(Color.Black))
                {
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    var rect = backgroundRect;
                    rect.Size = new Size(rect.Width - 1, rect.Height - 1);
                    e.Graphics.DrawRectangle(p, rect);
                }
            }
        }

        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var parent = (TreeNodeState)windowsTreeView.SelectedNode.Tag;

            var properties = new WindowProperties(windows, parent.Window);
            properties.Show(this);
        }

        private void reloadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GatherWindows();
        }

        private void restoreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var parent = (TreeNodeState)windowsTreeView.SelectedNode.Tag;
            parent.Window.Restore();
        }

        /// <summary>
        /// Checks every record at the current level before descending into any children, so a
        /// shallower match is returned first. Only records created so far are searched; returns
        /// null when none matches.
        /// </summary>
        private TreeNodeState SearchNode(long handle, List<TreeNodeState> nodeStates)
        {
            foreach (var nodeState in nodeStates)
            {
                if (nodeState.Window.Handle == handle)
                    return nodeState;
            }

            foreach (var nodeState in nodeStates)
            {
                var node = SearchNode(handle, nodeState.ChildNodes);
                if (node != null)
                    return node;
            }

            return null;
        }

        /// <summary>
        /// Refreshes colour and text, recurses into child records, then recomputes IsVisible: child
        /// records are always visible, top-level ones only when every filter matches, which is true
        /// when the list is empty. Destroyed windows turn red; hidden top-level windows turn grey,
        /// but hidden children stay black.
        /// </summary>
        private void UpdateNode(TreeNodeState nodeState, bool isChildNode = false, bool updateNodeTree = false)
        {
            var treeNode = nodeState.TreeNode;
            var window = nodeState.Window;

            if (window.IsDestroyed)
                treeNode.ForeColor = Color.Red;
            else
                treeNode.ForeColor = window.IsVisible || isChildNode ? Color.Black : Color.Gray;

            if (treeNode.Text != window.ToString())
                treeNode.Text = window.ToString();
            
            foreach (var child in nodeState.ChildNodes)
            {
                UpdateNode(child, true, updateNodeTree);
            }

            bool wasVisible = nodeState.IsVisible;
            nodeState.IsVisible = isChildNode || filters.All(filter => filter.IsMatch(window));
            // When visibility changed, the whole tree is re-synced from windowNodes, not just this
            // record's branch.
            if (updateNodeTree && wasVisible != nodeState.IsVisible)
                UpdateNodeTree(windowNodes);
        }

        /// <summary>
        /// Makes each TreeNode's membership in its parent collection match IsVisible: hidden ones
        /// are removed, newly visible ones are appended at the end, so their order can differ from
        /// the original. BeginUpdate and EndUpdate wrap only the outermost call on windowNodes, so
        /// recursive calls do not nest them.
        /// </summary>
        private void UpdateNodeTree(List<TreeNodeState> nodes)
        {
            if (nodes == windowNodes)
                windowsTreeView.BeginUpdate();

            foreach (var nodeState in nodes)
            {
                // Reading ParentNodeCollection on a child record may create the parent's TreeNode.
                var isInNodeCollection = nodeState.ParentNodeCollection.Contains(nodeState.TreeNode);
                if (isInNodeCollection && !nodeState.IsVisible)
                    nodeState.ParentNodeCollection.Remove(nodeState.TreeNode);
                else if (!isInNodeCollection && nodeState.IsVisible)
                    nodeState.ParentNodeCollection.Add(nodeState.TreeNode);

                UpdateNodeTree(nodeState.ChildNodes);
            }

            if (nodes == windowNodes)
                windowsTreeView.EndUpdate();
        }

        private void WindowsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            windows.Dispose();
        }

        private void WindowsForm_Load(object sender, EventArgs e)
        {
            GatherWindows();
        }

        /// <summary>
        /// The first expansion swaps the placeholder for a record per child window; later
        /// expansions return early, so a node's children stay as they were at that moment until
        /// Reload.
        /// </summary>
        private void windowsTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            var parent = (TreeNodeState)e.Node.Tag;
            if (parent.HasExpandedInitially)
                return;
            parent.HasExpandedInitially = true;

            parent.TreeNode.Nodes.Clear();
            foreach (Window window in parent.Window.Children)
            {
                AddWindow(window, parent);
            }

            // Child records are visible regardless of filters, so this adds all of them under the
            // expanded node.
            UpdateNodeTree(parent.ChildNodes);
        }

        /// <summary>
        /// Selecting the right-clicked node lets the context-menu handlers, which read
        /// SelectedNode, act on it.
        /// </summary>
        private void windowsTreeView_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                Point clickPoint = new Point(e.X, e.Y);
                TreeNode clickedNode = windowsTreeView.GetNodeAt(clickPoint);
                if (clickedNode != null)
                {
                    windowsTreeView.SelectedNode = clickedNode;
                }
            }
        }

        private void windowsTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            var parent = (TreeNodeState)e.Node.Tag;

            var properties = new WindowProperties(windows, parent.Window);
            properties.Show(this);
        }

        private void whatsBelowTheMouseViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var window = new WhatsBelowTheMouse();
            window.Show(this);
        }

        /// <summary>
        /// filters must all match for a top-level window to be shown; windowNodes holds only
        /// top-level records, with children reached through ChildNodes.
        /// </summary>
        List<Filter> filters = new List<Filter>();
        List<TreeNodeState> windowNodes = new List<TreeNodeState>();

        /// <summary>
        /// Replaced on each GatherWindows and passed to the dialogs and views opened from this
        /// form.
        /// </summary>
        private Windows windows;

        private void showEventsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var eventsView = new WindowEventsView(windows);
            eventsView.Show(this);
        }
    }
}

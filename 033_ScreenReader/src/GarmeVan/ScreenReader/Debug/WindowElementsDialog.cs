/*
 * Mirrors the UI Automation tree under a given element into a TreeView, walking it on a pool
 * thread and labelling each node with the element's non-blank property values. Clicking or
 * selecting a node flashes an orange overlay on its element, and double-clicking opens an
 * ElementDisplay for it.
 */
using GarmeVan.Common;
using GarmeVan.ScreenReader.Highlight;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.Events;
using GarmeVan.UIAutomation.TreeWalker;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GarmeVan.ScreenReader.Debug
{
    public sealed partial class WindowElementsDialog : Form
    {
        private readonly ScreenReader screenReader;
        private readonly UIAutomationElement root;
        /// <summary>
        /// Property list taken from the screen reader; its order is the line order in every node's
        /// label.
        /// </summary>
        private readonly PropertyIds[] propertyIds;

        public WindowElementsDialog(ScreenReader screenReader, UIAutomationElement root)
        {
            this.screenReader = screenReader;
            this.root = root;
            propertyIds = screenReader.NeededProperties;
            // InitializeComponent must run first, since the background walk adds nodes to
            // treeView.
            InitializeComponent();
            InitializeData();
        }

        private void InitializeData()
        {
            // Fire-and-forget: the constructor returns at once, and a faulted walk is only written
            // to Trace.
            var task = Task.Run(GetElementTreeAsync);
            task.ContinueWith(t => System.Diagnostics.Trace.TraceError(t.Exception?.ToString()), TaskContinuationOptions.OnlyOnFaulted);
        }

        private async Task GetElementTreeAsync()
        {
            var treeWalker = screenReader.GetTreeWalker();
            var cacheRequest = screenReader.GetCacheRequest();
            var element = root.GetInProcessRootElementSafe(treeWalker, cacheRequest);

            var task = GetElementSubTree(element, treeView.Nodes, treeWalker, cacheRequest);
            await task;
        }

        private async Task GetElementSubTree(UIAutomationElement currentElement, TreeNodeCollection parentNodes, UIAutomationTreeWalkerBase treeWalker,
            UIAutomationCacheRequest cacheRequest)
        {
            var stringBuilder = new StringBuilder();

            foreach (var propertyId in propertyIds)
            {
                var property = currentElement.Properties.From(propertyId, true);
                if (string.IsNullOrWhiteSpace(property.Value?.ToString()))
                    continue;

                // Each non-blank property becomes one line such as (Id = OK), followed by a
                // newline; null or whitespace values are skipped.
                stringBuilder.AppendLine($"({propertyId} = {property.Value}), ");
            }

            // The Replace calls strip leftover empty and (error) fragments, and Trim removes
            // spaces and commas at both ends.
            var treeNodeText = stringBuilder.ToString()
                .Replace(" = , ", string.Empty)
                .Replace("(error), ", string.Empty)
                .Replace(" = (error), ", ": ")
                .Trim(new[] { ' ', ',' });

            // The node is created and added through InvokeAsync so the TreeView is changed on the
            // form's thread; the returned node parents this element's children.
            var nodeTask = this.InvokeAsync(() =>
            {
                var node = new TreeNode(treeNodeText);
                node.Tag = currentElement;
                parentNodes.Add(node);
                return node;
            });

            var treeNode = await nodeTask;
            var child = treeWalker.GetFirstChildElement(currentElement, cacheRequest);

            // Depth-first: each child's whole subtree is awaited before moving to its sibling, so
            // nodes are added in tree order.
            while (child != null)
            {
                await GetElementSubTree(child, treeNode.Nodes, treeWalker, cacheRequest);
                child = treeWalker.GetNextSiblingElement(child, cacheRequest);
            }
        }

        protected override CreateParams CreateParams 
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= 0x08000008;//this turns on WS_EX_NOACTIVATE and WS_EX_TOPMOST
                return cp;
            }
        }

        /// <summary>
        /// Together with the extended style above, the window appears without taking focus from the
        /// application being inspected.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        /// <summary>
        /// Shows an orange bounding-rectangle around the element.
        /// </summary>
        private void HighlightElement(UIAutomationElement element)
        {
            if (element == null)
                return;

            // Each call starts its own highlighter, shows it for 500 ms and disposes it, so rapid
            // selections overlap rather than replace each other.
            _ = Task.Run(async () =>
            {
                var config = new HighlighterConfig
                {
                    Color = System.Drawing.Color.Orange,
                    BackgroundColor = System.Drawing.Color.FromArgb(32, System.Drawing.Color.Orange)
                };

                using (var highlighter = new ElementHighlighter(config, "WindowElementsDialog"))
                {
                    highlighter.SetBoundsProvider(element);
                    await Task.Delay(500);
                }
            });
        }

        private void TreeView_MouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            var element = (UIAutomationElement)e.Node.Tag;
            if (element == null)
                return;

            // A new non-modal ElementDisplay opens for every double-click.
            var dialog = new ElementDisplay(screenReader, element);
            dialog.Show();
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var element = (UIAutomationElement)e.Node.Tag;
            HighlightElement(element);
        }
    }
}

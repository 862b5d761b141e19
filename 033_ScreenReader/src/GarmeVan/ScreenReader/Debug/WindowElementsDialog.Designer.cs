using GarmeVan.UIAutomation;

namespace GarmeVan.ScreenReader.Debug
{
    partial class WindowElementsDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            treeView = new System.Windows.Forms.TreeView();
            
            SuspendLayout();

            // 
            // treeView
            // 
            treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            treeView.Location = new System.Drawing.Point(0, 0);
            treeView.Name = "elementTree";
            treeView.Size = new System.Drawing.Size(800, 450);
            treeView.TabIndex = 0;
            treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(treeView_AfterSelect);
            treeView.NodeMouseClick += (s, e) =>
            {
                var element = (UIAutomationElement)e.Node.Tag;
                HighlightElement(element);
            };
            treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(TreeView_MouseDoubleClick);
            // 
            // WindowElementsDialog
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 450);
            Controls.Add(treeView);
            Name = "WindowElementsDialog";
            Text = "WindowElementsDialog";
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TreeView treeView;
    }
}

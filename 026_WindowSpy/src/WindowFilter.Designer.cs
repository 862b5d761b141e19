namespace WindowSpy
{
    partial class WindowFilter
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.ComboBox isOrHasComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox negateComboBox;
        private System.Windows.Forms.ComboBox type1ComboBox;
        private System.Windows.Forms.ComboBox type0ComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button deleteButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.isOrHasComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.negateComboBox = new System.Windows.Forms.ComboBox();
            this.type1ComboBox = new System.Windows.Forms.ComboBox();
            this.type0ComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.deleteButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // isOrHasComboBox
            // 
            this.isOrHasComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.isOrHasComboBox.FormattingEnabled = true;
            this.isOrHasComboBox.Items.AddRange(new object[] {
            "has",
            "is"});
            this.isOrHasComboBox.Location = new System.Drawing.Point(55, 0);
            this.isOrHasComboBox.Name = "isOrHasComboBox";
            this.isOrHasComboBox.Size = new System.Drawing.Size(59, 21);
            this.isOrHasComboBox.TabIndex = 0;
            this.isOrHasComboBox.SelectedIndexChanged += new System.EventHandler(this.isOrHasComboBox_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Window";
            // 
            // negateComboBox
            // 
            this.negateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.negateComboBox.FormattingEnabled = true;
            this.negateComboBox.Items.AddRange(new object[] {
            "\u00A0",
            "not"});
            this.negateComboBox.Location = new System.Drawing.Point(120, 0);
            this.negateComboBox.Name = "negateComboBox";
            this.negateComboBox.Size = new System.Drawing.Size(59, 21);
            this.negateComboBox.TabIndex = 2;
            this.negateComboBox.SelectedIndexChanged += new System.EventHandler(this.negateComboBox_SelectedIndexChanged);
            // 
            // type1ComboBox
            // 
            this.type1ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.type1ComboBox.FormattingEnabled = true;
            this.type1ComboBox.Items.AddRange(new object[] {
            "Title",
            "Class",
            "Module Path",
            "WindowStyle",
            "WindowStyleEx"});
            this.type1ComboBox.Location = new System.Drawing.Point(185, 0);
            this.type1ComboBox.Name = "type1ComboBox";
            this.type1ComboBox.Size = new System.Drawing.Size(106, 21);
            this.type1ComboBox.TabIndex = 3;
            this.type1ComboBox.SelectedIndexChanged += new System.EventHandler(this.typeComboBox_SelectedIndexChanged);
            // 
            // type0ComboBox
            // 
            this.type0ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.type0ComboBox.FormattingEnabled = true;
            this.type0ComboBox.Items.AddRange(new object[] {
            "Visible",
            "Destroyed",
            "Taskbar Visible",
            "UWP Window"});
            this.type0ComboBox.Location = new System.Drawing.Point(185, 0);
            this.type0ComboBox.Name = "type0ComboBox";
            this.type0ComboBox.Size = new System.Drawing.Size(106, 21);
            this.type0ComboBox.TabIndex = 4;
            this.type0ComboBox.SelectedIndexChanged += new System.EventHandler(this.typeComboBox_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(297, 3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(16, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "of";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(319, 0);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(236, 20);
            this.textBox1.TabIndex = 6;
            this.textBox1.Leave += new System.EventHandler(this.textBox1_Leave);
            // 
            // deleteButton
            // 
            this.deleteButton.Location = new System.Drawing.Point(561, 0);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(26, 23);
            this.deleteButton.TabIndex = 7;
            this.deleteButton.Text = "X";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // WindowFilter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.type0ComboBox);
            this.Controls.Add(this.type1ComboBox);
            this.Controls.Add(this.negateComboBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.isOrHasComboBox);
            this.Name = "WindowFilter";
            this.Size = new System.Drawing.Size(590, 26);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

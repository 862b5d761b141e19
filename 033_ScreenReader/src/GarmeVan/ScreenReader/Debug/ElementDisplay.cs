/*
 * Shows a topmost, non-activating debug window that describes one UI Automation element. It lists
 * the element's neighbours in a tree view, the addons responsible for it, the speak commands and
 * speech prompt they produce, the text extracted from it, and a bound list of its properties.
 * DescribeElement clears the view and cancels any earlier run by replacing the
 * CancellationTokenSource. It then runs the slow automation queries on a thread-pool task and
 * hands each result to the UI thread through BeginOnMainThread or AfterMainThread. Clicking a tree
 * node briefly highlights that element on screen, and double-clicking describes it here or, with
 * Shift held, in a new window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using GarmeVan.ScreenReader.Addons;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Highlight;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.ValueQuery;
using Control = System.Windows.Forms.Control;

namespace GarmeVan.ScreenReader.Debug
{
	public sealed class ElementDisplay : Form
	{
		#region Fields

		/// <summary>
		/// Element being described. Each DescribeElement call replaces it, and the buttons and the
		/// property double-click handler read it.
		/// </summary>
		private UIAutomationElement elementProxy;
		private readonly IScreenReader screenReader;
		/// <summary>
		/// One source per description. It is replaced, never reset, so a task from an earlier
		/// description keeps the token of its own cancelled source.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		/// <summary>
		/// A fresh list for each description, so rows added by a superseded task land in a list
		/// that is no longer bound.
		/// </summary>
		private BindingList<ElementProperty> properties;
		/// <summary>
		/// True only while describing the element the window was opened with. Navigating by
		/// double-clicking the tree sets it to false.
		/// </summary>
		private bool hasOriginalElement;
		private IContainer components;

		#endregion Fields

		public ElementDisplay( IScreenReader screenReader, UIAutomationElement elementProxy )
		{
			this.screenReader = screenReader;

			InitializeComponent();

			this.DescribeElement( elementProxy, true );
		}

		public bool HasOriginalElement
		{
			get => this.hasOriginalElement;
			private set => this.hasOriginalElement = value;
		}

		public void DescribeElement( UIAutomationElement elementProxy, bool isOriginalElement )
		{
			this.HasOriginalElement = isOriginalElement;

			this.elementProxy = elementProxy;

			this.properties = new BindingList<ElementProperty>();
			var boundProperties = this.properties;

			// Unbinds the list box at once; the new list is bound only after every row has been
			// added to it.
			this.propertiesListBox.DataSource = null;

			this.treeView.Nodes.Clear();

			// Cancel comes before Dispose so the still-running task observes cancellation through
			// the token it already captured.
			this.cancellationTokenSource?.Cancel();

			this.cancellationTokenSource?.Dispose();
			this.cancellationTokenSource = new CancellationTokenSource();
			var cancellationToken = this.cancellationTokenSource.Token;

			this.valueTextBox.Text = String.Empty;

			// A null element leaves the window cleared and starts no background work.
			if (elementProxy is null)
				return;

			// Every automation query runs off the UI thread, and every control update inside goes
			// back through the marshalling helpers.
			Task.Run(
				async
				() =>
				{
					var sb = new StringBuilder();

					// Describe writes into the shared sb and clears it before returning, so these
					// calls must stay sequential and must not interleave with other uses of sb.
					var currentElementDescription = Describe( elementProxy, "Element" );
					var nextElement = await this.screenReader.FindNextElementAsync( SearchDirection.Next, elementProxy, "element display", cancellationToken );
					var prevElement = await this.screenReader.FindNextElementAsync( SearchDirection.Previous, elementProxy, "element display", cancellationToken );
					var nextSiblingElement = await this.screenReader.GetNextSiblingAsync( elementProxy );
					var prevSiblingElement = await this.screenReader.GetPreviousSiblingAsync( elementProxy );
					var firstChildElement = await this.screenReader.GetFirstChildAsync( elementProxy );
					var parentElement = await this.screenReader.GetParentAsync( elementProxy );

					string nextElementDescription = Describe( nextElement, "Next tab element" );
					string prevElementDescription = Describe( prevElement, "Previous tab element" );
					string nextSiblingElementDescription = Describe( nextSiblingElement, "Next sibling element" );
					string prevSiblingElementDescription = Describe( prevSiblingElement, "Previous sibling element" );
					string firstChildElementDescription = Describe( firstChildElement, "First child element" );
					string parentElementDescription = Describe( parentElement, "Parent element" );

					// BeginInvoke queues the tree build without waiting. With parent P, previous
					// sibling S1, origin E, next sibling S2, child C and tab neighbours A and B,
					// the roots are A, P, B, with P holding S1, E, S2 and E holding C. Without a
					// parent, S1, E and S2 become roots between A and B.
					this.BeginOnMainThread(
						()
						=>
						{
							var treeViewNode = new TreeNode( currentElementDescription ) { Tag = elementProxy, };

							if (!(prevElement is null))
							{
								var node = new TreeNode( prevElementDescription ) { Tag = prevElement, };
								this.treeView.Nodes.Add( node );
							}

							if (!(firstChildElement is null))
							{
								var node = new TreeNode( firstChildElementDescription ) { Tag = firstChildElement, };
								treeViewNode.Nodes.Add( node );
							}

							var treeNodeCollection = this.treeView.Nodes;
							var currentCollection = treeNodeCollection;

							if (!(parentElement is null))
							{
								var node = new TreeNode( parentElementDescription ) { Tag = parentElement, };

								treeNodeCollection.Add( node );
								currentCollection = node.Nodes;
							}

							if (!(prevSiblingElement is null))
							{
								var node = new TreeNode( prevSiblingElementDescription ) { Tag = prevSiblingElement, };
								currentCollection.Add( node );
							}

							currentCollection.Add( treeViewNode );

							if (!(nextSiblingElement is null))
							{
								var node = new TreeNode( nextSiblingElementDescription ) { Tag = nextSiblingElement, };
								currentCollection.Add( node );
							}

							if (!(nextElement is null))
							{
								var node = new TreeNode( nextElementDescription ) { Tag = nextElement, };
								this.treeView.Nodes.Add( node );
							}

							this.treeView.ExpandAll();
							this.treeView.SelectedNode = treeViewNode;
						}
					);

					var addons = await this.screenReader.FindResponsibleAddonsAsync( elementProxy, cancellationToken );

					sb.AppendLine( "Responsible addon:" );

					foreach (var addon in addons)
						sb.AppendLine( "\t" + addon.Name );

					// AfterMainThread blocks until the text is appended, and sb.ToString() runs
					// inside the lambda, so clearing sb right after cannot erase text before it is
					// shown.
					this.AfterMainThread( () => this.valueTextBox.AppendText( sb.ToString() ) );

					sb.Clear();

					// The two value-pattern ids are always added to the screen reader's own list;
					// Distinct drops them if they were already there.
					var screenReaderProperties = this.screenReader.NeededProperties
						.Concat( new[] { PropertyIds.ValueIsReadOnly, PropertyIds.IsValuePatternAvailable } )
						.Distinct()
						.ToArray();

					// Distinct compares whole id and name pairs. Sorting descending on membership
					// puts screen-reader properties first, each group then ordered by name.
					var sortedProperties = elementProxy.Properties.PollForPotentialSupportedProperties()
						.Concat( screenReaderProperties.Select( x => new KeyValuePair<PropertyIds, string>( x, x.ToString() ) ) )
						.Distinct()
						.OrderByDescending( x => screenReaderProperties.Contains( x.Key ) )
						.ThenBy( x => x.Value );

					foreach (var pair in sortedProperties)
					{
						var property = new ElementProperty
						{
							ImportantToScreenReader = screenReaderProperties.Contains( pair.Key ),
							Name = pair.Value,
							PropertyId = pair.Key
						};

						// Only important rows are fetched now and the task is not awaited. Other
						// rows read "not calculated" until double-clicked.
						if (property.ImportantToScreenReader)
							property.CalculateAsync( elementProxy, cancellationToken, this.AfterMainThread );

						boundProperties.Add( property );
					}

					this.AfterMainThread( () =>
					{
						// A newer DescribeElement cancels this token, so a superseded run never
						// binds its list over the current one.
						if (!cancellationToken.IsCancellationRequested)
							this.propertiesListBox.DataSource = boundProperties;
					} );

					var commands = await GarmeVan.ScreenReader.Addons.AddonHelper.SpeakElementRequestAsync( addons, elementProxy, null, null, cancellationToken );

					if (!(commands is null) && commands.Length != 0)
					{
						sb.AppendLine( "Speak commands:" );
						sb.AppendLine( "\t(culture " + this.screenReader.DefaultCulture.Name + ")" );

						foreach (var command in commands)
							sb.AppendLine( "\t" + command.ToString().Replace( Environment.NewLine, Environment.NewLine + "\t" ) );

						sb.AppendLine();

						// The commands are rendered to prompt XML, reformatted by UnescapeXml, and
						// indented by one tab per line.
						var promptBuilder = await ((ScreenReader)this.screenReader).GetSpeechController().GetPromptBuilderAsync( commands, default );

						sb.AppendLine( "\t" + UnescapeXml( promptBuilder.ToXml() ).Replace( Environment.NewLine, Environment.NewLine + "\t" ) );
					}

					this.AfterMainThread( () => this.valueTextBox.AppendText( sb.ToString() ) );

					sb.Clear();

					this.ExtractText( elementProxy, sb );

					this.AfterMainThread(
						()
						=>
						{
							// Moves the caret to the start so the text box shows the top of the
							// accumulated report.
							this.valueTextBox.SelectionStart = 0;
							this.valueTextBox.ScrollToCaret();
						}
					);

					// Builds a one-line label. With values ControlType "Button" and Name "OK
					// button", sb holds "\nControlType: Button\nName: OK button\n", giving
					// "Element, ControlType:Button, Name:OKbutton". Spaces inside values are
					// removed as well.
					string Describe( UIAutomationElement element, string name )
					{
						if (element is null)
							return null;

						var properties = this.screenReader.NeededProperties.OrderBy( x => x.ToString() ).ToArray();

						sb.AppendLine();

						foreach (var propertyId in properties)
						{
							// Properties whose value is null are left out of both the label and
							// the listing.
							var value = element.Properties.From( propertyId, true ).Value?.ToString();

							if (!(value is null))
								sb.AppendLine( $"{propertyId}: {value}" );
						}

						// When a neighbour compares equal (==) to the origin, the text box records
						// the match with the full multi-line listing.
						if (element == elementProxy)
							this.AfterMainThread( () => this.valueTextBox.AppendText( $"Matches the origin element with {name}{sb}" ) );

						string result = $"{name}, {sb.ToString().Replace( "\t", String.Empty ).Replace( " ", String.Empty ).Replace( Environment.NewLine, ", " ).Trim( ' ', ',' )}";

						sb.Clear();
						return result;
					}
				}
			);
		}

		/// <summary>
		/// Appends word-unit text under a heading and shows it. A null extraction adds nothing and
		/// leaves sb untouched.
		/// </summary>
		private void ExtractText( UIAutomationElement element, StringBuilder sb )
		{
			var text = TextRangeExtractor.Extract( element, global::Interop.UIAutomationClient.TextUnit.TextUnit_Word );

			if (text is null)
				return;

			sb.AppendLine();
			sb.AppendLine( "Extracted text:" );
			sb.AppendLine( "\t" + text.ToString().Replace( Environment.NewLine, Environment.NewLine + "\t" ).Trim() );

			this.AfterMainThread( () => this.valueTextBox.AppendText( sb.ToString() ) );

			sb.Clear();
		}

		/// <summary>
		/// Parsing and re-serialising with XDocument yields an indented layout. Input that fails to
		/// parse is returned unchanged.
		/// </summary>
		private static string UnescapeXml( string s )
		{
			try
			{
				return XDocument.Parse( s ).ToString();
			}
			catch (Exception)
			{
				return s;
			}
		}

		/// <summary>
		/// Returns without waiting, so the caller's task continues while the UI thread runs the
		/// action.
		/// </summary>
		private IAsyncResult BeginOnMainThread( Action action )
		{
			return this.BeginInvoke( action );
		}

		/// <summary>
		/// Invoke blocks the calling thread until the action has run on the UI thread; on the UI
		/// thread the action runs inline.
		/// </summary>
		private void AfterMainThread( Action action )
		{
			if (this.InvokeRequired)
				this.Invoke( action );
			else
				action();
		}

		/// <summary>
		/// Stops the current background description when the window closes.
		/// </summary>
		private void ElementDisplay_FormClosing( object sender, FormClosingEventArgs e )
		{
			this.cancellationTokenSource.Cancel();
			this.cancellationTokenSource.Dispose();
		}

		/// <summary>
		/// Together with ShowWithoutActivation, keeps the window above others without taking focus
		/// from the application being inspected.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// WS_EX_NOACTIVATE (0x08000000) plus WS_EX_TOPMOST (0x00000008)
				cp.ExStyle |= 0x08000000 | 0x00000008;
				return cp;
			}
		}

		protected override bool ShowWithoutActivation => true;

		/// <summary>
		/// Fetches or re-fetches the selected row's value on demand with the current description's
		/// token.
		/// </summary>
		private void propertiesListBox_MouseDoubleClick( object sender, MouseEventArgs e )
		{
			var element = this.propertiesListBox.SelectedItem as ElementProperty;

			if (element is null)
				return;

			element.CalculateAsync( this.elementProxy, this.cancellationTokenSource.Token, this.AfterMainThread );
		}

		/// <summary>
		/// Null shows a message. Otherwise it either opens a separate window or redescribes this
		/// one as a non-original element.
		/// </summary>
		private void showElement( UIAutomationElement element, bool display )
		{
			if (element is null)
			{
				MessageBox.Show( "Element could not be found." );
				return;
			}

			if (display)
			{
				var description = new ElementDisplay( this.screenReader, element );
				description.Show();
			}
			else
			{
				this.DescribeElement( element, false );
			}
		}

		private void treeView_NodeMouseDoubleClick( object sender, TreeNodeMouseClickEventArgs e )
		{
			var element = (UIAutomationElement)e.Node.Tag;

			if (element is null)
				return;

			// Holding Shift while double-clicking opens a new window instead of replacing this
			// description.
			this.showElement( element, (ModifierKeys & Keys.Shift) == Keys.Shift );
		}

		/// <summary>
		/// Draws an orange highlight around the clicked node's element for 500 ms. The finally
		/// block disposes it even if setup throws.
		/// </summary>
		private void treeView_NodeMouseClick( object sender, TreeNodeMouseClickEventArgs e )
		{
			var element = (UIAutomationElement)e.Node.Tag;

			if (element is null)
				return;

			Task.Run(
				async () =>
				{
					ElementHighlighter highlighter = null;

					try
					{
						highlighter = new ElementHighlighter( new HighlighterConfig
						{
							Color = Color.Orange,
							BackgroundColor = Color.FromArgb( 32, Color.Orange )
						}, "tree view selection highlighter" );

						highlighter.SetBoundsProvider( element );
						await Task.Delay( 500 );
					}
					finally
					{
						highlighter?.Dispose();
						highlighter = null;
					}
				}
			);
		}

		private void buttonSiblingsTab_Click( object sender, EventArgs e )
		{
			var window = new WindowElementsDialog( (ScreenReader)this.screenReader, this.elementProxy );
			window.Show();
		}

		private void buttonShowOrigin_Click( object sender, EventArgs e )
		{
			// Sets the screen reader's current element to the one this window describes.
			this.screenReader.CurrentElement = this.elementProxy;
		}

		private void buttonFocus_Click( object sender, EventArgs e )
		{
			this.elementProxy?.Focus();
		}

		private void buttonRefresh_Click( object sender, EventArgs e )
		{
			// Reads the live state on the clicking thread before appending it to the report.
			var isAlive = this.elementProxy.IsAlive;
			var isOffscreen = this.elementProxy.Properties.IsOffscreen.CurrentValue;

			this.AfterMainThread( ()
			=>
			{
				this.valueTextBox.AppendText( $"Element's current alive state: {isAlive}" );
				this.valueTextBox.AppendText( $"Element's current offscreen state: {isOffscreen}" );
			} );
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// Lays out the report text box and buttons on top, a splitter, the property list filling
		/// the rest, and the tree view panel docked at the bottom.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.propertiesListBox = new System.Windows.Forms.ListBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.valueTextBox = new System.Windows.Forms.TextBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.buttonRefresh = new System.Windows.Forms.Button();
			this.buttonFocus = new System.Windows.Forms.Button();
			this.buttonShowOrigin = new System.Windows.Forms.Button();
			this.panel3 = new System.Windows.Forms.Panel();
			this.treeView = new System.Windows.Forms.TreeView();
			this.buttonSiblingsTab = new System.Windows.Forms.Button();
			this.panel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel
			// 
			this.panel.BackColor = System.Drawing.SystemColors.Control;
			this.panel.Controls.Add(this.panel1);
			this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel.Location = new System.Drawing.Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(917, 733);
			this.panel.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.groupBox2);
			this.panel1.Controls.Add(this.splitter1);
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(917, 733);
			this.panel1.TabIndex = 0;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.propertiesListBox);
			this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox2.Location = new System.Drawing.Point(0, 383);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(917, 350);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Element properties";
			// 
			// propertiesListBox
			// 
			this.propertiesListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertiesListBox.FormattingEnabled = true;
			this.propertiesListBox.Location = new System.Drawing.Point(3, 16);
			this.propertiesListBox.Name = "propertiesListBox";
			this.propertiesListBox.Size = new System.Drawing.Size(911, 331);
			this.propertiesListBox.TabIndex = 0;
			this.propertiesListBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.propertiesListBox_MouseDoubleClick);
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 380);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(917, 3);
			this.splitter1.TabIndex = 2;
			this.splitter1.TabStop = false;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.valueTextBox);
			this.groupBox1.Controls.Add(this.panel2);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(917, 380);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Origin element";
			// 
			// valueTextBox
			// 
			this.valueTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.valueTextBox.Location = new System.Drawing.Point(3, 16);
			this.valueTextBox.Multiline = true;
			this.valueTextBox.Name = "valueTextBox";
			this.valueTextBox.ReadOnly = true;
			this.valueTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.valueTextBox.Size = new System.Drawing.Size(911, 325);
			this.valueTextBox.TabIndex = 0;
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.buttonSiblingsTab);
			this.panel2.Controls.Add(this.buttonRefresh);
			this.panel2.Controls.Add(this.buttonFocus);
			this.panel2.Controls.Add(this.buttonShowOrigin);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel2.Location = new System.Drawing.Point(3, 341);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(911, 36);
			this.panel2.TabIndex = 1;
			// 
			// buttonRefresh
			// 
			this.buttonRefresh.Location = new System.Drawing.Point(270, 6);
			this.buttonRefresh.Name = "buttonRefresh";
			this.buttonRefresh.Size = new System.Drawing.Size(119, 23);
			this.buttonRefresh.TabIndex = 3;
			this.buttonRefresh.Text = "Refresh";
			this.buttonRefresh.UseVisualStyleBackColor = true;
			this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
			// 
			// buttonFocus
			// 
			this.buttonFocus.Location = new System.Drawing.Point(148, 6);
			this.buttonFocus.Name = "buttonFocus";
			this.buttonFocus.Size = new System.Drawing.Size(116, 23);
			this.buttonFocus.TabIndex = 2;
			this.buttonFocus.Text = "Focus element";
			this.buttonFocus.UseVisualStyleBackColor = true;
			this.buttonFocus.Click += new System.EventHandler(this.buttonFocus_Click);
			// 
			// buttonShowOrigin
			// 
			this.buttonShowOrigin.Location = new System.Drawing.Point(9, 6);
			this.buttonShowOrigin.Name = "buttonShowOrigin";
			this.buttonShowOrigin.Size = new System.Drawing.Size(133, 23);
			this.buttonShowOrigin.TabIndex = 1;
			this.buttonShowOrigin.Text = "Show in Siblings tab";
			this.buttonShowOrigin.UseVisualStyleBackColor = true;
			this.buttonShowOrigin.Click += new System.EventHandler(this.buttonSiblingsTab_Click);
			// 
			// panel3
			// 
			this.panel3.Controls.Add(this.treeView);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel3.Location = new System.Drawing.Point(0, 733);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(917, 156);
			this.panel3.TabIndex = 0;
			// 
			// treeView
			// 
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.Location = new System.Drawing.Point(0, 0);
			this.treeView.Name = "treeView";
			this.treeView.Size = new System.Drawing.Size(917, 156);
			this.treeView.TabIndex = 9;
			this.treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_NodeMouseClick);
			this.treeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_NodeMouseDoubleClick);
			// 
			// buttonSiblingsTab
			// 
			this.buttonSiblingsTab.Location = new System.Drawing.Point(395, 6);
			this.buttonSiblingsTab.Name = "button1";
			this.buttonSiblingsTab.Size = new System.Drawing.Size(75, 23);
			this.buttonSiblingsTab.TabIndex = 4;
			this.buttonSiblingsTab.Text = "button1";
			this.buttonSiblingsTab.UseVisualStyleBackColor = true;
			this.buttonSiblingsTab.Click += new System.EventHandler(this.buttonRefresh_Click);
			// 
			// ElementDisplay
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(917, 889);
			this.Controls.Add(this.panel);
			this.Controls.Add(this.panel3);
			this.DoubleBuffered = true;
			this.Name = "ElementDisplay";
			this.Text = "ElementDisplay";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ElementDisplay_FormClosing);
			this.panel.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private Panel panel;
		private Panel panel3;
		private Panel panel1;
		private GroupBox groupBox1;
		private Panel panel2;
		private GroupBox groupBox2;
		private ListBox propertiesListBox;
		private Splitter splitter1;
		private Button buttonShowOrigin;
		private TextBox valueTextBox;
		private Button buttonFocus;
		private TreeView treeView;
		private Button buttonRefresh;
		private Button buttonSiblingsTab;

		/// <summary>
		/// One row of the property list. ListBox shows ToString, and BindingList relays
		/// PropertyChanged so the row can be redrawn.
		/// </summary>
		private sealed class ElementProperty : INotifyPropertyChanged
		{
			/// <summary>
			/// Set while a fetch is running; ToString reports "calculating..." while it is set.
			/// </summary>
			private bool calculating;
			private ValueQueryResult value;
			private Exception exception;
			public string Name;
			public PropertyIds PropertyId;
			public bool ImportantToScreenReader;

			/// <summary>
			/// Clears the value and signals a full change (empty name), then runs the query on the
			/// thread pool. The token only keeps the query from starting. Any exception,
			/// cancellation included, is stored in Exception, and the flag is cleared last. Without
			/// a marshaller, updates are posted to the caller's SynchronizationContext.
			/// </summary>
			public async Task CalculateAsync( UIAutomationElement element, CancellationToken cancellationToken = default, Action<Action> invokeOnMainThread = null )
			{
				invokeOnMainThread = invokeOnMainThread ?? (action => SynchronizationContext.Current.Post( ( x ) => action(), null ));

				try
				{
					this.calculating = true;
					invokeOnMainThread( () =>
					{
						this.Value = null;
						this.OnPropertyChanged( String.Empty );
					} );

					var result = await Task.Run( () => element.Properties.From( this.PropertyId, true ).Get( (ValueQuerySettings)null ), cancellationToken );

					invokeOnMainThread( () => this.Value = result );
				}
				catch (Exception ex)
				{
					invokeOnMainThread( () => this.Exception = ex );
				}
				finally
				{
					invokeOnMainThread( () =>
					{
						this.calculating = false;
						this.OnPropertyChanged( String.Empty );
					} );
				}
			}

			public ValueQueryResult Value
			{
				get => this.value;
				set
				{
					this.value = value;
					this.OnPropertyChanged( nameof(this.Value) );
				}
			}

			public Exception Exception
			{
				get => this.exception;
				private set
				{
					this.exception = value;
					this.OnPropertyChanged( nameof(this.Exception) );
				}
			}

			/// <summary>
			/// Precedence is error, calculating, not calculated, no value, null, then the value. An
			/// int array {1, 2} gives "System.Int32[2]" followed by one tabbed line per item, such
			/// as "1 (Int32)".
			/// </summary>
			public override string ToString()
			{
				var sb = new StringBuilder();
				sb.Append( $"{this.Name} ({(int)this.PropertyId}): " );

				if (this.Exception != null)
				{
					sb.Append( "Error: " + this.Exception );
				}
				else if (this.calculating)
				{
					sb.Append( "calculating..." );
				}
				else if (this.Value is null)
				{
					sb.Append( "not calculated" );
				}
				else if (!this.Value.HasValue)
				{
					sb.Append( "no value" );
				}
				else
				{
					object value = this.Value.Value;

					if (value is null)
					{
						sb.Append( "null" );
					}
					else
					{
						if (this.Value.FoundInCache)
							sb.Append( "(cached) " );

						if (value is IEnumerable enumerable)
						{
							var elementType = value.GetType().GetInterfaces()
								.Where( x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>) )
								.Select( x => x.GetGenericArguments()[0] )
								.FirstOrDefault() ?? typeof(object);

							// Strings are IEnumerable<char>, so character sequences are formatted
							// as one value rather than item by item.
							if (!elementType.IsClass && elementType == typeof(char))
							{
								sb.Append( FormatValue( value ) );
							}
							else
							{
								var items = enumerable.Cast<object>().ToArray();
								sb.AppendLine( $"{elementType.FullName}[{items.Length}]" );

								foreach (var item in items)
									sb.AppendLine( "\t" + FormatValue( item ) );
							}
						}
						else
						{
							sb.Append( FormatValue( value ) );
						}
					}
				}

				return sb.ToString().TrimEnd();
			}

			public event PropertyChangedEventHandler PropertyChanged;

			private void OnPropertyChanged( string name )
			{
				this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( name ) );
			}

			/// <summary>
			/// Elements start on a new line with their listing folded to one line. Strings show
			/// their length, cultures their English name, and anything else its type name.
			/// </summary>
			internal static string FormatValue( object value )
			{
				switch ( value )
				{
					case UIAutomationElement element:
						return "\nElement (" + element.ToString( Array.Empty<PropertyIds>() ).Replace( Environment.NewLine, ", " );

					case string str:
						return $"{value} ({value.GetType().Name} with the length {str.Length})";

					case CultureInfo culture:
						return culture.EnglishName ?? String.Empty;

					default:
						return $"{value} ({value.GetType().Name})";
				}
			}
		}
	}
}

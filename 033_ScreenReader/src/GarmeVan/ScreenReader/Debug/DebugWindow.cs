/*
 * Shows a debug form that mirrors the screen reader's settings as check boxes, writes each change
 * back, and prints the focused and current elements with their descendant trees. Element-change
 * events from the screen reader and the keyboard shortcuts can arrive off the UI thread, so every
 * control access goes through the private Invoke wrapper, which does nothing once closing has
 * begun. OnLoad must run first: it loads the settings into the controls and hooks the events. Two
 * optional ElementDisplay windows, opened with the clone buttons, are tracked under a shared lock
 * and refreshed on later element changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarmeVan.Common;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Utility;
using GarmeVan.UIAutomation;

namespace GarmeVan.ScreenReader.Debug;

public sealed partial class DebugWindow : Form
{
	private IScreenReader screenReader;

	private ElementDisplay currentElementDisplay;

	private ElementDisplay focusedElementDisplay;

	/// <summary>
	/// Guards the two ElementDisplay fields and the isClosing flag between the UI thread and event
	/// threads.
	/// </summary>
	private readonly object threadLock = new();

	private bool isClosing;

	/// <summary>
	/// Every element-change event hands UpdateDisplay to this container rather than starting it
	/// directly.
	/// </summary>
	private SingleTaskContainer updateDisplayTaskContainer = new();

	private IContainer components;

	private CheckBox chkAutoReadMode;

	private CheckBox chkSelectByClick;

	private CheckBox chkDetailedElements;

	private CheckBox chkSoundPlayback;

	private TextBox txtInfo;

	private Panel Panel1;

	private CheckBox chkEnableFocusDetection;

	private Panel Panel2;

	private Button btnFocusedClone;

	private Button btnCurrentClone;

	private Label lbl1;

	private ComboBox cboDirection;

	private CheckBox chkAutoJump;

	private CheckBox chkEnableHighlighter;

	private CheckBox chkAllowSpeech;

	private CheckBox chkAutoFocus;

	private Button btnInvoke;

	private Button btnSearchForward;

	private Button btnSearchBackward;

	public DebugWindow(IScreenReader screenReader)
	{
		this.screenReader = screenReader;
		InitializeComponent();
	}

	protected override CreateParams CreateParams
	{
		get
		{
			var cp = base.CreateParams;
			// ORs extra extended-style bits onto whatever the base form already sets, so the base
			// bits are kept.
			cp.ExStyle |= 0x08000008;
			return cp;
		}
	}

	/// <summary>
	/// Together with the extended styles above, this lets the form appear without taking activation
	/// from the window being read.
	/// </summary>
	protected override bool ShowWithoutActivation => true;

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);

		chkAutoReadMode.Checked = this.screenReader.AllowAutoReadMode;
		chkSelectByClick.Checked = this.screenReader.AllowSelectElementOnClick;
		chkDetailedElements.Checked = this.screenReader.UseDetailedAutomationElements;
		chkSoundPlayback.Checked = this.screenReader.PlaySoundInsteadOfPause;
		chkEnableFocusDetection.Checked = this.screenReader.AllowFocusDetection;
		chkAutoJump.Checked = this.screenReader.AutoJumpToSpeakableOnFocusChange;
		chkEnableHighlighter.Checked = this.screenReader.CurrentHighlighterConfig.Enabled;
		chkAllowSpeech.Checked = this.screenReader.AllowSpeech;
		chkAutoFocus.Checked = this.screenReader.AutoMoveSystemFocus;
		// Index 0 selects "Any", the first item the designer adds to the combo box.
		cboDirection.SelectedIndex = 0;

		this.screenReader.FocusedElementChanged += FocusedElementChanged;
		this.screenReader.CurrentElementChanged += CurrentElementChanged;

		// The command-line check skips argument zero, the program path. This early return also
		// skips the TranslationRequested handler below, not just the shortcuts.
		if (Environment.GetCommandLineArgs().Skip(1).Contains("-nokeys"))
		{
			return;
		}

		screenReader.CreateKeyboardShortcut(true, false, VirtualKey.Right).Triggered += x =>
		{
			screenReader.SelectElementAsync(SearchDirection.Next, GetSearchString(), CancellationToken.None);
		};
		screenReader.CreateKeyboardShortcut(true, false, VirtualKey.Left).Triggered += x =>
		{
			screenReader.SelectElementAsync(SearchDirection.Previous, GetSearchString(), CancellationToken.None);
		};
		screenReader.CreateKeyboardShortcut(true, false, VirtualKey.Return).Triggered += x =>
		{
			var element = screenReader.CurrentElement;
			if (element == null)
			{
				return;
			}

			// The result of Invoke is discarded, so failures are not observed here.
			_ = element.Invoke();
		};
		screenReader.CreateKeyboardShortcut(true, false, VirtualKey.Space).Triggered += x =>
		{
			_ = screenReader.SelectElementFromPointAsync(System.Windows.Forms.Cursor.Position, CancellationToken.None);
		};

		screenReader.TranslationRequested += x =>
		{
			var stringId = x.StringId;
			// Drops everything up to and including the first dot: "Menu.File.Open" becomes
			// "File.Open". An id with no dot is returned unchanged.
			var pos = stringId.IndexOf('.');
			if (pos >= 0)
			{
				stringId = stringId.Substring(pos + 1);
			}

			x.Respond(stringId);
		};
	}

	/// <summary>
	/// Shortcut handlers may run off the UI thread, so the combo text is read through the
	/// marshalling Invoke. If the window is closing, the action never runs and "" is returned.
	/// </summary>
	private string GetSearchString()
	{
		var result = "";
		Invoke(() =>
		{
			result = cboDirection.Text;
		});
		return result;
	}

	private void FocusedElementChanged(UIAutomationElement element)
	{
		// The field is passed by value, so this calls the refresh-only overload of DisplayElement
		// and never opens a window.
		updateDisplayTaskContainer.Run(UpdateDisplay);

		DisplayElement(element, focusedElementDisplay);
	}

	private void CurrentElementChanged(UIAutomationElement element)
	{
		updateDisplayTaskContainer.Run(UpdateDisplay);

		DisplayElement(element, currentElementDisplay);
	}

	private async Task UpdateDisplay(CancellationToken cancellationToken)
	{
		// Both elements are read once so that the button states and the printed text describe the
		// same pair.
		var current = screenReader.CurrentElement;
		var focused = screenReader.FocusedElement;

		Invoke(() =>
		{
			btnFocusedClone.Enabled = focused != null;
			btnCurrentClone.Enabled = current != null;
			var enabled = current != null;
			btnInvoke.Enabled = enabled;
			btnSearchForward.Enabled = enabled;
			btnSearchBackward.Enabled = enabled;
		});

		var sb = new StringBuilder();

		sb.Append("=== Focused Element ===\r\n");
		// The tree text is built off the UI thread, and only the finished string is marshalled
		// back.
		await this.DescendAsync(sb, focused, cancellationToken);

		sb.AppendLine();
		sb.Append("=== Current Element ===\r\n");
		await this.DescendAsync(sb, current, cancellationToken);

		Invoke(() =>
		{
			txtInfo.Text = sb.ToString();
		});
	}

	private Task DescendAsync(StringBuilder sb, UIAutomationElement element, CancellationToken cancellationToken)
	{
		// The token only prevents the walk from starting; once started, DescendRecursive runs to
		// the end.
		return Task.Run(() => DescendRecursive(sb, element), cancellationToken);
	}

	// The element and, indented below it, its children in the screen reader's tree view.
	private void DescendRecursive(StringBuilder sb, UIAutomationElement element, int depth = 0)
	{
		if (element == null)
			return;

		// Each depth level indents by two spaces, so a grandchild (depth 2) gets four. The cast
		// below requires the concrete ScreenReader type; any other IScreenReader throws
		// InvalidCastException.
		sb.Append(' ', depth * 2).Append(element.Properties.ControlType.Value).Append(": ").Append(element.Properties.Name.Value).Append("\r\n");
		var treeWalker = ((ScreenReader)screenReader).GetTreeWalker();
		for (var child = treeWalker.GetFirstChildElement(element); child != null; child = treeWalker.GetNextSiblingElement(child))
			DescendRecursive(sb, child, depth + 1);
	}

	private void Invoke(Action action)
	{
		// If the window is currently closing, there's no point in invoking anything.
		if (isClosing)
		{
			return;
		}

		try
		{
			// The cast to Delegate selects Control.Invoke rather than this private overload,
			// avoiding recursion. The call blocks until the UI thread has run the action.
			this.Invoke((Delegate)action);
		}
		catch (ObjectDisposedException)
		{
			// Ignore: Canceled because the window was closed
		}
	}

	private void AutoReadModeChanged(object sender, EventArgs e)
	{
		screenReader.AllowAutoReadMode = chkAutoReadMode.Checked;
	}

	private void SelectByClickChanged(object sender, EventArgs e)
	{
		screenReader.AllowSelectElementOnClick = chkSelectByClick.Checked;
	}

	private void DetailedAutomationElementsChanged(object sender, EventArgs e)
	{
		screenReader.UseDetailedAutomationElements = chkDetailedElements.Checked;
	}

	private void SoundPlaybackChanged(object sender, EventArgs e)
	{
		screenReader.PlaySoundInsteadOfPause = chkSoundPlayback.Checked;
	}

	private void EnableFocusDetectionChanged(object sender, EventArgs e)
	{
		screenReader.AllowFocusDetection = chkEnableFocusDetection.Checked;
	}

	private void DisplayElement(UIAutomationElement element, ElementDisplay elementDisplay)
	{
		lock (threadLock)
		{
			// If we have already window for this element, we don't create or show it again, instead we refresh it.
			if (elementDisplay?.HasOriginalElement != true)
			{
				return;
			}

			elementDisplay.InvokeAsync(() => elementDisplay.DescribeElement(element, true));
		}
	}

	private void DisplayElement(UIAutomationElement element, ref ElementDisplay ed)
	{
		lock (threadLock)
		{
			// If we have already window for this element, we don't create or show it again.
			if (ed?.HasOriginalElement ?? false)
			{
				return;
			}

			var elementDisplay = new ElementDisplay(screenReader, element);
			ed = elementDisplay;
			elementDisplay.Show();
			elementDisplay.Closed += (x, y) =>
			{
				lock (threadLock)
				{
					if (ReferenceEquals(elementDisplay, currentElementDisplay))
					{
						currentElementDisplay = null;
					}
					else if (ReferenceEquals(elementDisplay, focusedElementDisplay))
					{
						focusedElementDisplay = null;
					}
				}
			};
		}
	}

	private void AutoJumpChanged(object sender, EventArgs e)
	{
		screenReader.AutoJumpToSpeakableOnFocusChange = chkAutoJump.Checked;
	}

	private void EnableHighlighterChanged(object sender, EventArgs e)
	{
		screenReader.CurrentHighlighterConfig.Enabled = chkEnableHighlighter.Checked;
		// Each config is written back through its property setter after Enabled changes, so any
		// setter logic runs for all three highlighters.
		screenReader.CurrentHighlighterConfig = screenReader.CurrentHighlighterConfig;

		screenReader.FocusHighlighterConfig.Enabled = chkEnableHighlighter.Checked;
		screenReader.FocusHighlighterConfig = screenReader.FocusHighlighterConfig;

		screenReader.TextRangeHighlighterConfig.Enabled = chkEnableHighlighter.Checked;
		screenReader.TextRangeHighlighterConfig = screenReader.TextRangeHighlighterConfig;
	}

	private void AllowSpeechChanged(object sender, EventArgs e)
	{
		screenReader.AllowSpeech = chkAllowSpeech.Checked;
	}

	private void AutoMoveFocusChanged(object sender, EventArgs e)
	{
		screenReader.AutoMoveSystemFocus = chkAutoFocus.Checked;
	}

	private void ButtonSearchForwardClick(object sender, EventArgs e)
	{
		screenReader.SelectElementAsync(SearchDirection.Next, GetSearchString(), CancellationToken.None);
	}

	private void ButtonSearchBackwardClick(object sender, EventArgs e)
	{
		screenReader.SelectElementAsync(SearchDirection.Previous, GetSearchString(), CancellationToken.None);
	}

	private void ButtonInvokeClick(object sender, EventArgs e)
	{
		// The returned task is discarded; errors from the invoke are not observed here.
		_ = screenReader.InvokeCurrentElementAsync();
	}

	private void DebugWindowFormClosing(object sender, FormClosingEventArgs e)
	{
		lock (threadLock)
		{
			// Set under the lock. Later Invoke calls then return without touching the disposed
			// form.
			isClosing = true;
		}
	}

	private void ButtonFocused(object sender, EventArgs e)
	{
		DisplayElement(screenReader.FocusedElement, ref focusedElementDisplay);
	}

	private void ButtonCurrent(object sender, EventArgs e)
	{
		DisplayElement(screenReader.CurrentElement, ref currentElementDisplay);
	}

	/// <summary>
	///     Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose(bool disposing)
	{
		// Disposes only designer-created components here; the base form disposes the controls.
		if (disposing && components != null)
		{
			components.Dispose();
		}

		base.Dispose(disposing);
	}

	#region Windows Form Designer generated code

	/// <summary>
	///     Required method for Designer support - do not modify
	///     the contents of this method with the codeeditor.
	/// </summary>
	private void InitializeComponent()
	{
		chkAutoReadMode = new CheckBox();
		chkSelectByClick = new CheckBox();
		chkDetailedElements = new CheckBox();
		chkSoundPlayback = new CheckBox();
		txtInfo = new TextBox();
		Panel1 = new Panel();
		chkAutoFocus = new CheckBox();
		chkAllowSpeech = new CheckBox();
		chkEnableHighlighter = new CheckBox();
		chkAutoJump = new CheckBox();
		chkEnableFocusDetection = new CheckBox();
		lbl1 = new Label();
		cboDirection = new ComboBox();
		Panel2 = new Panel();
		btnInvoke = new Button();
		btnSearchForward = new Button();
		btnSearchBackward = new Button();
		btnCurrentClone = new Button();
		btnFocusedClone = new Button();
		Panel1.SuspendLayout();
		Panel2.SuspendLayout();
		SuspendLayout();
		// 
		// chkAutoReadMode
		// 
		chkAutoReadMode.AutoSize = true;
		chkAutoReadMode.Location = new Point(12, 12);
		chkAutoReadMode.Name = "chkAutoReadMode";
		chkAutoReadMode.Size = new Size(77, 17);
		chkAutoReadMode.TabIndex = 5;
		chkAutoReadMode.Text = "Auto Read";
		chkAutoReadMode.UseVisualStyleBackColor = true;
		chkAutoReadMode.CheckedChanged += AutoReadModeChanged;
		// 
		// chkSelectByClick
		// 
		chkSelectByClick.AutoSize = true;
		chkSelectByClick.Location = new Point(12, 35);
		chkSelectByClick.Name = "chkSelectByClick";
		chkSelectByClick.Size = new Size(258, 17);
		chkSelectByClick.TabIndex = 6;
		chkSelectByClick.Text = "Select elements by click using right mouse button";
		chkSelectByClick.UseVisualStyleBackColor = true;
		chkSelectByClick.CheckedChanged += SelectByClickChanged;
		// 
		// chkDetailedElements
		// 
		chkDetailedElements.AutoSize = true;
		chkDetailedElements.Location = new Point(12, 58);
		chkDetailedElements.Name = "chkDetailedElements";
		chkDetailedElements.Size = new Size(186, 17);
		chkDetailedElements.TabIndex = 11;
		chkDetailedElements.Text = "Use detailed automation elements";
		chkDetailedElements.UseVisualStyleBackColor = true;
		chkDetailedElements.CheckedChanged += DetailedAutomationElementsChanged;
		// 
		// chkSoundPlayback
		// 
		chkSoundPlayback.AutoSize = true;
		chkSoundPlayback.Location = new Point(12, 81);
		chkSoundPlayback.Name = "chkSoundPlayback";
		chkSoundPlayback.Size = new Size(165, 17);
		chkSoundPlayback.TabIndex = 12;
		chkSoundPlayback.Text = "Sound playback instead of pause";
		chkSoundPlayback.UseVisualStyleBackColor = true;
		chkSoundPlayback.CheckedChanged += SoundPlaybackChanged;
		// 
		// txtInfo
		// 
		txtInfo.Dock = DockStyle.Fill;
		txtInfo.Location = new Point(0, 143);
		txtInfo.Multiline = true;
		txtInfo.Name = "txtInfo";
		txtInfo.ReadOnly = true;
		txtInfo.ScrollBars = ScrollBars.Both;
		txtInfo.Size = new Size(622, 233);
		txtInfo.TabIndex = 13;
		txtInfo.WordWrap = false;
		// 
		// Panel1
		// 
		Panel1.Controls.Add(chkAutoFocus);
		Panel1.Controls.Add(chkAllowSpeech);
		Panel1.Controls.Add(chkEnableHighlighter);
		Panel1.Controls.Add(chkAutoJump);
		Panel1.Controls.Add(chkEnableFocusDetection);
		Panel1.Controls.Add(chkAutoReadMode);
		Panel1.Controls.Add(chkSelectByClick);
		Panel1.Controls.Add(chkSoundPlayback);
		Panel1.Controls.Add(chkDetailedElements);
		Panel1.Dock = DockStyle.Top;
		Panel1.Location = new Point(0, 0);
		Panel1.Name = "Panel1";
		Panel1.Size = new Size(622, 143);
		Panel1.TabIndex = 14;
		// 
		// chkAutoFocus
		// 
		chkAutoFocus.AutoSize = true;
		chkAutoFocus.Checked = true;
		chkAutoFocus.CheckState = CheckState.Checked;
		chkAutoFocus.Location = new Point(269, 81);
		chkAutoFocus.Name = "chkAutoFocus";
		chkAutoFocus.Size = new Size(143, 17);
		chkAutoFocus.TabIndex = 20;
		chkAutoFocus.Text = "Automatically move focus";
		chkAutoFocus.UseVisualStyleBackColor = true;
		chkAutoFocus.CheckedChanged += AutoMoveFocusChanged;
		// 
		// chkAllowSpeech
		// 
		chkAllowSpeech.AutoSize = true;
		chkAllowSpeech.Checked = true;
		chkAllowSpeech.CheckState = CheckState.Checked;
		chkAllowSpeech.Location = new Point(12, 104);
		chkAllowSpeech.Name = "chkAllowSpeech";
		chkAllowSpeech.Size = new Size(91, 17);
		chkAllowSpeech.TabIndex = 19;
		chkAllowSpeech.Text = "Allow speech";
		chkAllowSpeech.UseVisualStyleBackColor = true;
		chkAllowSpeech.CheckedChanged += AllowSpeechChanged;
		// 
		// chkEnableHighlighter
		// 
		chkEnableHighlighter.AutoSize = true;
		chkEnableHighlighter.Checked = true;
		chkEnableHighlighter.CheckState = CheckState.Checked;
		chkEnableHighlighter.Location = new Point(269, 35);
		chkEnableHighlighter.Name = "chkEnableHighlighter";
		chkEnableHighlighter.Size = new Size(106, 17);
		chkEnableHighlighter.TabIndex = 18;
		chkEnableHighlighter.Text = "Enable Highlighter";
		chkEnableHighlighter.UseVisualStyleBackColor = true;
		chkEnableHighlighter.CheckedChanged += EnableHighlighterChanged;
		// 
		// chkAutoJump
		// 
		chkAutoJump.AutoSize = true;
		chkAutoJump.Location = new Point(269, 58);
		chkAutoJump.Name = "chkAutoJump";
		chkAutoJump.Size = new Size(115, 17);
		chkAutoJump.TabIndex = 17;
		chkAutoJump.Text = "Auto Jump to element";
		chkAutoJump.UseVisualStyleBackColor = true;
		chkAutoJump.CheckedChanged += AutoJumpChanged;
		// 
		// chkEnableFocusDetection
		// 
		chkEnableFocusDetection.AutoSize = true;
		chkEnableFocusDetection.Checked = true;
		chkEnableFocusDetection.CheckState = CheckState.Checked;
		chkEnableFocusDetection.Location = new Point(269, 12);
		chkEnableFocusDetection.Name = "chkEnableFocusDetection";
		chkEnableFocusDetection.Size = new Size(132, 17);
		chkEnableFocusDetection.TabIndex = 13;
		chkEnableFocusDetection.Text = "Enable focus detection";
		chkEnableFocusDetection.UseVisualStyleBackColor = true;
		chkEnableFocusDetection.CheckedChanged += EnableFocusDetectionChanged;
		// 
		// lbl1
		// 
		lbl1.AutoSize = true;
		lbl1.Location = new Point(14, 42);
		lbl1.Name = "lbl1";
		lbl1.Size = new Size(75, 13);
		lbl1.TabIndex = 16;
		lbl1.Text = "Search String:";
		// 
		// cboDirection
		// 
		cboDirection.FormattingEnabled = true;
		cboDirection.Items.AddRange(new object[] { "Any", "Speakable", "Focusable", "Invokable" });
		cboDirection.Location = new Point(95, 37);
		cboDirection.Name = "cboDirection";
		cboDirection.Size = new Size(121, 21);
		cboDirection.TabIndex = 15;
		// 
		// Panel2
		// 
		Panel2.Controls.Add(btnInvoke);
		Panel2.Controls.Add(btnSearchForward);
		Panel2.Controls.Add(btnSearchBackward);
		Panel2.Controls.Add(btnCurrentClone);
		Panel2.Controls.Add(btnFocusedClone);
		Panel2.Controls.Add(lbl1);
		Panel2.Controls.Add(cboDirection);
		Panel2.Dock = DockStyle.Bottom;
		Panel2.Location = new Point(0, 376);
		Panel2.Name = "Panel2";
		Panel2.Size = new Size(622, 70);
		Panel2.TabIndex = 15;
		// 
		// btnInvoke
		// 
		btnInvoke.Enabled = false;
		btnInvoke.Location = new Point(384, 37);
		btnInvoke.Name = "btnInvoke";
		btnInvoke.Size = new Size(75, 23);
		btnInvoke.TabIndex = 19;
		btnInvoke.Text = "Invoke";
		btnInvoke.UseVisualStyleBackColor = true;
		btnInvoke.Click += ButtonInvokeClick;
		// 
		// btnSearchForward
		// 
		btnSearchForward.Enabled = false;
		btnSearchForward.Location = new Point(303, 37);
		btnSearchForward.Name = "btnSearchForward";
		btnSearchForward.Size = new Size(75, 23);
		btnSearchForward.TabIndex = 18;
		btnSearchForward.Text = "Fwd";
		btnSearchForward.UseVisualStyleBackColor = true;
		btnSearchForward.Click += ButtonSearchForwardClick;
		// 
		// btnSearchBackward
		// 
		btnSearchBackward.Enabled = false;
		btnSearchBackward.Location = new Point(222, 37);
		btnSearchBackward.Name = "btnSearchBackward";
		btnSearchBackward.Size = new Size(75, 23);
		btnSearchBackward.TabIndex = 17;
		btnSearchBackward.Text = "Back";
		btnSearchBackward.UseVisualStyleBackColor = true;
		btnSearchBackward.Click += ButtonSearchBackwardClick;
		// 
		// btnCurrentClone
		// 
		btnCurrentClone.Enabled = false;
		btnCurrentClone.Location = new Point(12, 6);
		btnCurrentClone.Name = "btnCurrentClone";
		btnCurrentClone.Size = new Size(194, 23);
		btnCurrentClone.TabIndex = 0;
		btnCurrentClone.Text = "Clone Current";
		btnCurrentClone.UseVisualStyleBackColor = true;
		btnCurrentClone.Click += ButtonCurrent;
		// 
		// btnFocusedClone
		// 
		btnFocusedClone.Enabled = false;
		btnFocusedClone.Location = new Point(212, 6);
		btnFocusedClone.Name = "btnFocusedClone";
		btnFocusedClone.Size = new Size(194, 23);
		btnFocusedClone.TabIndex = 1;
		btnFocusedClone.Text = "Clone Focused";
		btnFocusedClone.UseVisualStyleBackColor = true;
		btnFocusedClone.Click += ButtonFocused;
		// 
		// DebugWindow
		// 
		AutoScaleDimensions = new SizeF(6F, 13F);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(622, 446);
		Controls.Add(txtInfo);
		Controls.Add(Panel2);
		Controls.Add(Panel1);
		Name = "DebugWindow";
		Text = "DebugWindow";
		TopMost = true;
		FormClosing += DebugWindowFormClosing;
		Panel1.ResumeLayout(false);
		Panel1.PerformLayout();
		Panel2.ResumeLayout(false);
		Panel2.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}

	#endregion
}

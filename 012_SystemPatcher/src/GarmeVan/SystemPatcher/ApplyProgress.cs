/*
 * Applies the confirmed settings in a modal progress window: it optionally renames the service's
 * user, changes that user's password, then applies the system security settings. Progress and
 * audit messages stream into the window and the service log as it goes. TryStart decides whether
 * the window opens at all. Its Shown event runs the sequence, and Finish then enables the close
 * button with an OK or Cancel result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Security.Applicators;
using GarmeVan.Common.StringTable;
using GarmeVan.Common.User;
namespace GarmeVan.SystemPatcher;
public sealed class ApplyProgress : Form, IProgress<ProgressData>
{
 public sealed class ApplySettings
 {
  public bool AllowCustomizedMarking;
  public string NewUserPassword;
  public SystemSecuritySettings Settings;
  public string UserDisplayName;
 }
 private readonly ApplySettings settings;
 private readonly IGarmeVanServiceLogger logger;
 private readonly IGarmeVanServiceSystem system;
 private readonly IGarmeVanServiceUsers users;
 private readonly StringTable stringTable;
 private IContainer components;
 private ProgressBar progressBar;
 private TextBox protocolTextBox;
 private Button closeButton;
 private Panel buttonPanel;
 private Panel closeButtonPanel;
 private SplitContainer splitContainer;
 private RichTextBox errorTextBox;
 public ApplyProgress(ApplySettings settings, IGarmeVanServiceUsers garmeVanServiceUsers, IGarmeVanServiceLogger garmeVanServiceLogger, IGarmeVanServiceSystem garmeVanServiceSystem, StringTable stringTable)
 {
  this.settings = settings;
  users = garmeVanServiceUsers;
  logger = garmeVanServiceLogger;
  system = garmeVanServiceSystem;
  this.stringTable = stringTable;
  InitializeComponent();
  splitContainer.Panel2Collapsed = true;
  ControlTranslator.Translate(this, stringTable);
 }
 /// <summary>
 /// Callable from any thread, because Invoke runs the update on the form's UI thread. Maximum is
 /// set before Value so the value is checked against the new range. Any non-Normal type goes to the
 /// error pane.
 /// </summary>
 public void Report(ProgressData data)
 {
  this.Invoke((Action)delegate
  {
   progressBar.Maximum = data.Max;
   progressBar.Value = data.Current;
   if (data.Type != AuditType.Normal)
   {
    AppendError(data.Text, data.Type);
   }
   else
   {
    AppendProtocol(data.Text);
   }
  });
 }
 private async Task ApplySettingsAsync()
 {
  UserCredentials userCredentials = system.GarmeVanUserCredentials;
  logger.Info($"Service runs as {userCredentials}");
  if (settings.UserDisplayName != null)
  {
   Report(new ProgressData(0, 0, stringTable.GetString("Progress_ChangeUserName"), AuditType.Normal));
   logger.Info($"Change display name for user {userCredentials} to \"{settings.UserDisplayName}\"");
   await users.ChangeDisplayName(userCredentials, settings.UserDisplayName);
   logger.Info($"Changed display name for user {userCredentials} to \"{settings.UserDisplayName}\"");
  }
  if (settings.NewUserPassword != null)
  {
   Report(new ProgressData(0, 0, stringTable.GetString("Progress_ChangePassword"), AuditType.Normal));
   logger.Info($"Change password for user {userCredentials}");
   await users.ChangePassword(userCredentials, settings.NewUserPassword);
   logger.Info($"Changed password for user {userCredentials}");
   // Called with the old credentials before they are replaced below, so the startup file's
   // auto-logon user is matched against the account whose password just changed; the security step
   // after this then uses the new password.
   UpdateStartupSettingsPassword(userCredentials, settings.NewUserPassword);
   userCredentials = new UserCredentials(userCredentials.UserName, settings.NewUserPassword, userCredentials.Domain);
  }
  Report(new ProgressData(0, 0, stringTable.GetString("Progress_ApplySecuritySettings"), AuditType.Normal));
  logger.Info($"Apply system security settings with user {userCredentials}");
  // The finally removes the handler even if the call fails, so audit events are forwarded only
  // while this call runs.
  users.ApplySecuritySettingsAudit += OnApplySecuritySettingsAudit;
  try
  {
   await users.ApplySystemSecuritySettings(userCredentials, settings.Settings);
   logger.Info($"Applied system security settings with user {userCredentials}");
  }
  finally
  {
   users.ApplySecuritySettingsAudit -= OnApplySecuritySettingsAudit;
  }
  Report(new ProgressData(1, 1, stringTable.GetString("Progress_Finished"), AuditType.Normal));
  logger.Info($"Process finished with user credentials: {userCredentials}");
 }
 /// <summary>
 /// Rewrites the auto-logon password in a startup settings file under the working directory, only
 /// if the file exists and its auto-logon user matches the given credentials. The file is decrypted
 /// with the service's credentials and written back encrypted.
 /// </summary>
 private void UpdateStartupSettingsPassword(UserCredentials credentials, string newPassword)
 {
  string settingsPath = Path.Combine(Directory.GetCurrentDirectory(), "SKStartupSettings.temp", "SKStartupSettings.json");
  if (!File.Exists(settingsPath))
  {
   return;
  }
  StartupSettings startupSettings = StartupSettings.FromJson(File.ReadAllText(settingsPath), mustDecrypt: true, system.GarmeVanUserCredentials);
  if (!startupSettings.AutoLogonCredentials.IsSameUser(credentials))
  {
   return;
  }
  startupSettings.AutoLogonCredentials = new UserCredentials(credentials.UserName, newPassword, credentials.Domain);
  File.WriteAllText(settingsPath, startupSettings.ToJson(mustEncrypt: true).ToString());
 }
 private void CloseButton_Click(object sender, EventArgs e)
 {
  Close();
 }
 /// <summary>
 /// Runs when the dialog first appears. Every exception is caught and shown in the window, and the
 /// logger call is guarded on its own so a logging failure still reaches Finish and the close
 /// button is still enabled.
 /// </summary>
 private async void ApplyProgress_Shown(object sender, EventArgs e)
 {
  try
  {
   await ApplySettingsAsync();
   Finish(null);
  }
  catch (Exception ex)
  {
   try
   {
    logger.Error(ex.ToString());
   }
   catch
   {
   }
   Finish(ex);
  }
 }
 /// <summary>
 /// If the confirmation dialog returns anything but Yes, the form ends with Cancel. Yes without
 /// changes ends with OK and applies nothing. Only Yes with changes opens this window modally,
 /// which starts the apply.
 /// </summary>
 public void TryStart()
 {
  ConfirmChanges confirmChanges = new ConfirmChanges(settings, system, users, logger, stringTable);
  if (confirmChanges.ShowDialog() != DialogResult.Yes)
  {
   DialogResult = DialogResult.Cancel;
   Close();
  }
  else if (confirmChanges.HasChanges)
  {
   if (settings.AllowCustomizedMarking)
   {
    settings.Settings.Type = SystemSecuritySettingsType.Customized;
   }
   ShowDialog();
  }
  else
  {
   DialogResult = DialogResult.OK;
   Close();
  }
 }
 /// <summary>
 /// The control box is hidden, so the close button is the only way out; its DialogResult becomes
 /// the form's result when it is clicked.
 /// </summary>
 private void Finish(Exception exception)
 {
  if (exception != null)
  {
   AppendError(exception.Message, AuditType.Error);
   closeButton.DialogResult = DialogResult.Cancel;
  }
  else
  {
   closeButton.DialogResult = DialogResult.OK;
  }
  closeButton.Enabled = true;
 }
 private void AppendProtocol(string text)
 {
  protocolTextBox.Text = protocolTextBox.Text + text + "\r\n";
  protocolTextBox.SelectionStart = protocolTextBox.TextLength;
  protocolTextBox.ScrollToCaret();
 }
 /// <summary>
 /// Opens the collapsed error pane and turns the bar red. The caret goes to the end with an empty
 /// selection so the next color applies only to the appended text: red for Error, dark orange for
 /// other types, then reset.
 /// </summary>
 private void AppendError(string text, AuditType type)
 {
  progressBar.ForeColor = Color.Red;
  splitContainer.Panel2Collapsed = false;
  errorTextBox.SelectionStart = errorTextBox.TextLength;
  errorTextBox.SelectionLength = 0;
  errorTextBox.SelectionColor = ((type == AuditType.Error) ? Color.Red : Color.DarkOrange);
  errorTextBox.AppendText(text + "\r\n");
  errorTextBox.SelectionColor = errorTextBox.ForeColor;
  errorTextBox.SelectionStart = errorTextBox.TextLength;
  errorTextBox.ScrollToCaret();
 }
 protected override void Dispose(bool disposing)
 {
  if (disposing && components != null)
  {
   components.Dispose();
  }
  base.Dispose(disposing);
 }
 private void InitializeComponent()
 {
  progressBar = new ProgressBar();
  protocolTextBox = new TextBox();
  closeButton = new Button();
  buttonPanel = new Panel();
  closeButtonPanel = new Panel();
  splitContainer = new SplitContainer();
  errorTextBox = new RichTextBox();
  buttonPanel.SuspendLayout();
  closeButtonPanel.SuspendLayout();
  ((ISupportInitialize)splitContainer).BeginInit();
  splitContainer.Panel1.SuspendLayout();
  splitContainer.Panel2.SuspendLayout();
  splitContainer.SuspendLayout();
  SuspendLayout();
  progressBar.Dock = DockStyle.Bottom;
  progressBar.Location = new Point(0, 534);
  progressBar.Name = "ProgressBar";
  progressBar.Size = new Size(654, 23);
  progressBar.TabIndex = 0;
  protocolTextBox.BackColor = Color.White;
  protocolTextBox.Dock = DockStyle.Fill;
  protocolTextBox.Location = new Point(0, 0);
  protocolTextBox.Multiline = true;
  protocolTextBox.Name = "Protocol";
  protocolTextBox.ReadOnly = true;
  protocolTextBox.ScrollBars = ScrollBars.Both;
  protocolTextBox.Size = new Size(654, 383);
  protocolTextBox.TabIndex = 1;
  protocolTextBox.WordWrap = false;
  closeButton.Enabled = false;
  closeButton.Location = new Point(115, 3);
  closeButton.Name = "CloseButton";
  closeButton.Size = new Size(82, 23);
  closeButton.TabIndex = 2;
  closeButton.Text = "Close";
  closeButton.UseVisualStyleBackColor = true;
  closeButton.Click += new EventHandler(CloseButton_Click);
  buttonPanel.Controls.Add(closeButtonPanel);
  buttonPanel.Dock = DockStyle.Bottom;
  buttonPanel.Location = new Point(0, 557);
  buttonPanel.Name = "ButtonPanel";
  buttonPanel.Size = new Size(654, 30);
  buttonPanel.TabIndex = 3;
  closeButtonPanel.Controls.Add(closeButton);
  closeButtonPanel.Dock = DockStyle.Right;
  closeButtonPanel.Location = new Point(454, 0);
  closeButtonPanel.Name = "Panel3";
  closeButtonPanel.Size = new Size(200, 30);
  closeButtonPanel.TabIndex = 0;
  splitContainer.Dock = DockStyle.Fill;
  splitContainer.Location = new Point(0, 0);
  splitContainer.Name = "SplitContainer1";
  splitContainer.Orientation = Orientation.Horizontal;
  splitContainer.Panel1.Controls.Add(protocolTextBox);
  splitContainer.Panel2.Controls.Add(errorTextBox);
  splitContainer.Size = new Size(654, 534);
  splitContainer.SplitterDistance = 383;
  splitContainer.TabIndex = 4;
  errorTextBox.BackColor = Color.White;
  errorTextBox.BorderStyle = BorderStyle.None;
  errorTextBox.DetectUrls = false;
  errorTextBox.Dock = DockStyle.Fill;
  errorTextBox.ForeColor = Color.FromArgb(255, 128, 0);
  errorTextBox.Location = new Point(0, 0);
  errorTextBox.Name = "Protocol";
  errorTextBox.ReadOnly = true;
  errorTextBox.Size = new Size(654, 147);
  errorTextBox.TabIndex = 0;
  errorTextBox.Text = string.Empty;
  errorTextBox.WordWrap = false;
  base.AutoScaleDimensions = new SizeF(6f, 13f);
  base.AutoScaleMode = AutoScaleMode.Font;
  base.ClientSize = new Size(654, 587);
  base.ControlBox = false;
  Controls.Add(splitContainer);
  Controls.Add(progressBar);
  Controls.Add(buttonPanel);
  base.FormBorderStyle = FormBorderStyle.SizableToolWindow;
  base.MaximizeBox = false;
  base.MinimizeBox = false;
  Name = "ApplyProgress";
  base.ShowIcon = false;
  base.ShowInTaskbar = false;
  base.StartPosition = FormStartPosition.CenterParent;
  Text = "Writing settings...";
  base.Shown += ApplyProgress_Shown;
  buttonPanel.ResumeLayout(false);
  closeButtonPanel.ResumeLayout(false);
  splitContainer.Panel1.ResumeLayout(false);
  splitContainer.Panel1.PerformLayout();
  splitContainer.Panel2.ResumeLayout(false);
  ((ISupportInitialize)splitContainer).EndInit();
  splitContainer.ResumeLayout(false);
  ResumeLayout(false);
 }
 /// <summary>
 /// Overall progress is the total of the finished applicators plus the current one's progress, out
 /// of the total for all of them: 40 finished plus 5 current against 100 shows 45 of 100. Types
 /// other than Normal, Warning and Error are shown but not logged.
 /// </summary>
 private void OnApplySecuritySettingsAudit(AuditEventArgs e)
 {
  Report(new ProgressData(e.CurrentProgressOfAllFinishedApplicators + e.CurrentProgress, e.MaxProgressOfAllApplicators, e.Category + ": " + e.Message, e.Type));
  switch (e.Type)
  {
  case AuditType.Normal:
   logger.Info(e.Category + ": " + e.Message);
   break;
  case AuditType.Warning:
   logger.Warn(e.Category + ": " + e.Message);
   break;
  case AuditType.Error:
   logger.Error(e.Category + ": " + e.Message);
   break;
  }
 }
}

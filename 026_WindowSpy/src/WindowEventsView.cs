/*
 * Shows a live log of window events raised by a shared Windows object. The constructor subscribes
 * nine handlers and adds one checked menu item per event name. Each handler builds a message and
 * passes it to LogAction, which drops it unless "Listen to Events" is checked and the event's name
 * is still in allowedEvents, then inserts it at the top of the list box on the UI thread.
 * FormClosing removes the same nine handlers.
 */
using GarmeVan.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WindowSpy
{
    using Windows = GarmeVan.Windows.Windows;
    public partial class WindowEventsView
        : Form
    {
        /// <summary>
        /// Event source shared with the caller, kept so FormClosing can unsubscribe from the same
        /// instance.
        /// </summary>
        private readonly Windows windows;

        /// <summary>
        /// Names of the events currently shown. It starts with all nine names because each
        /// AddEventFilterElement call adds its name and creates the item already checked; LogAction
        /// looks names up here by exact string equality.
        /// </summary>
        private readonly List<string> allowedEvents = new List<string>();

        public WindowEventsView(Windows windows)
        {
            InitializeComponent();
            this.windows = windows;

            windows.Activated += Windows_Activated;
            windows.Created += Windows_Created;
            windows.Deactivated += Windows_Deactivated;
            windows.Destroyed += Windows_Destroyed;
            windows.Hidden += Windows_Hidden;
            windows.IsTaskbarWindowChanged += Windows_IsTaskbarWindowChanged;
            windows.MovedOrResized += Windows_MovedOrResized;
            windows.Showed += Windows_Showed;
            windows.TitleChanged += Windows_TitleChanged;

            AddEventFilterElement("Activated");
            AddEventFilterElement("Created");
            AddEventFilterElement("Deactivated");
            AddEventFilterElement("Destroyed");
            AddEventFilterElement("Hidden");
            AddEventFilterElement("IsTaskbarWindowChanged");
            AddEventFilterElement("MovedOrResized");
            AddEventFilterElement("Showed");
            AddEventFilterElement("TitleChanged");
        }

        private void AddEventFilterElement(string name)
        {
            allowedEvents.Add(name);
            // Keeps the Events drop-down open after an item is clicked, so several filters can be
            // toggled in a row; clearToolStripMenuItem_Click briefly turns auto-close back on to
            // hide it.
            eventsMenuItem.DropDown.AutoClose = false;
            eventsMenuItem.DropDownItems.Add(new ToolStripMenuItem(name, null, (s, e) =>
            {
                ToolStripMenuItem menuItem = (ToolStripMenuItem)s;

                // These items have no CheckOnClick, so the check mark is flipped here and
                // allowedEvents is kept in step: checking adds the name, unchecking removes one
                // copy.
                menuItem.Checked = !menuItem.Checked;

                if (menuItem.Checked)
                {
                    allowedEvents.Add(menuItem.Text);
                }
                else
                {
                    allowedEvents.Remove(menuItem.Text);
                }
            })
            {
                Checked = true
            });
        }

        /// <summary>
        /// Unsubscribes all nine handlers, so the Windows object stops calling into this form and
        /// no longer holds references to it once the form closes.
        /// </summary>
        private void WindowEventsView_FormClosing(object sender, FormClosingEventArgs e)
        {
            windows.Activated -= Windows_Activated;
            windows.Created -= Windows_Created;
            windows.Deactivated -= Windows_Deactivated;
            windows.Destroyed -= Windows_Destroyed;
            windows.Hidden -= Windows_Hidden;
            windows.IsTaskbarWindowChanged -= Windows_IsTaskbarWindowChanged;
            windows.MovedOrResized -= Windows_MovedOrResized;
            windows.Showed -= Windows_Showed;
            windows.TitleChanged -= Windows_TitleChanged;
        }

        private void Windows_TitleChanged(Window window)
        {
            // If reading Title throws, this placeholder is logged instead. The eventName argument
            // is needed because the message includes the title and so no longer equals the filter
            // name.
            string title = "<unknown>";

            try
            {
                title = window.Title;
            }
            catch { }

            LogAction(window, "Changed title to: " + title, "TitleChanged");
        }

        private void Windows_Showed(Window window)
        {
            LogAction(window, $"Showed");
        }

        private void Windows_MovedOrResized(Window window)
        {
            // If reading Rectangle throws, the default empty rectangle is logged.
            Rectangle rect = default;

            try
            {
                rect = window.Rectangle;
            }
            catch { }
            
            LogAction(window, $"MovedOrResized: {rect}", "MovedOrResized");
        }

        private void Windows_IsTaskbarWindowChanged(Window window, bool isTaskbarWindow)
        {
            LogAction(window, $"IsTaskbarWindowChanged: {isTaskbarWindow}", "IsTaskbarWindowChanged");
        }

        private void Windows_Hidden(Window window)
        {
            LogAction(window, $"Hidden");
        }

        private void Windows_Destroyed(Window window)
        {
            LogAction(window, $"Destroyed");
        }

        private void Windows_Deactivated(Window window)
        {
            LogAction(window, $"Deactivated");
        }

        private void Windows_Created(Window window)
        {
            LogAction(window, $"Created");
        }

        private void Windows_Activated(Window window)
        {
            LogAction(window, $"Activated");
        }

        /// <summary>
        /// The filter key is eventName when given, otherwise the text itself, so handlers whose
        /// text is exactly the event name, such as Showed, leave it out. For example, "Changed
        /// title to: Foo" is filtered under "TitleChanged".
        /// </summary>
        private void LogAction(Window window, string text, string eventName = null)
        {
            if (!listenToEventsMenuItem.Checked)
            {
                return;
            }

            if (!allowedEvents.Contains(eventName ?? text))
            {
                return;
            }

            try
            {
                // Invoke runs the update on the form's UI thread whatever thread raised the event;
                // any exception from Invoke itself is discarded and that event is lost.
                Invoke(new Action(() =>
                {
                    try
                    {
                        // Newest entries go at index 0. If formatting the window throws, a line
                        // without the window is inserted instead.
                        listBox1.Items.Insert(0, $"{DateTime.Now} - {window}: {text}");
                    }
                    catch
                    {
                        listBox1.Items.Insert(0, $"{DateTime.Now} - Unable to process event: {text}");
                    }
                }));
            }
            catch { }
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // After clearing, auto-close is turned on just long enough for Hide to close the
            // drop-down, then turned off again so the event toggles keep it open.
            listBox1.Items.Clear();
            eventsMenuItem.DropDown.AutoClose = true;
            eventsMenuItem.DropDown.Hide();
            eventsMenuItem.DropDown.AutoClose = false;
        }
    }
}

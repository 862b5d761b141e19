using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using GarmeVan.Windows;
using WindowSpy;
using Xunit;

namespace GarmeVan.Tests.WindowSpy
{
    // 049's Windows and Window read user32 when created (host's edge): the tests hand the views window values made
    // without it, holding the class name and a cached title.
    public class WindowSpyTests
    {
        private static Window MakeWindow(string className, string title)
        {
            var window = (Window)FormatterServices.GetUninitializedObject(typeof(Window));
            Set(window, "_class", className);
            Set(window, "_cacheTitle", title);
            Set(window, "_titleStringBuilder", new StringBuilder());
            return window;
        }

        private static void Set(object owner, string field, object value) =>
            owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);

        private static T Get<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        // "has Class ^Notepad$" keeps only such windows; negation inverts; title regexes ignore case.
        [Fact]
        public void FilterMatchesClassAndTitleRegexes()
        {
            var notepad = MakeWindow("Notepad", "Untitled - Editor");
            var other = MakeWindow("NotepadPlus", "Readme");
            var byClass = new global::WindowSpy.WindowFilter.Filter { Is = false, Type = "Class", RegexText = "^Notepad$" };
            Assert.True(byClass.IsMatch(notepad));
            Assert.False(byClass.IsMatch(other));
            byClass.Negate = true;
            Assert.True(byClass.IsMatch(other));
            var byTitle = new global::WindowSpy.WindowFilter.Filter { Is = false, Type = "Title", RegexText = "readme" };
            Assert.True(byTitle.IsMatch(other));
            Assert.False(byTitle.IsMatch(notepad));
        }

        // the event log, once listening is switched on, lists the windows' events newest first, drops them when it is off again, and lets go of the
        // events when closed.
        [Fact]
        public void EventLogListsEventsNewestFirstAndUnsubscribes()
        {
            var windows = (GarmeVan.Windows.Windows)FormatterServices.GetUninitializedObject(typeof(GarmeVan.Windows.Windows));
            var window = MakeWindow("Notepad", "Untitled");
            using (var view = new WindowEventsView(windows))
            {
                view.Show();
                var listen = Get<ToolStripMenuItem>(view, "listenToEventsMenuItem");
                listen.PerformClick();
                Get<WindowCreatedEventHandler>(windows, "Created")(window);
                Get<WindowDestroyedEventHandler>(windows, "Destroyed")(window);
                var list = Get<ListBox>(view, "listBox1");
                Assert.Equal(2, list.Items.Count);
                Assert.EndsWith("Destroyed", (string)list.Items[0]);

                listen.PerformClick();
                Get<WindowCreatedEventHandler>(windows, "Created")(window);
                Assert.Equal(2, list.Items.Count);

                view.Close();
                Assert.Null(Get<WindowCreatedEventHandler>(windows, "Created"));
            }
        }

        // 049: an activate event for the window that is already the active one (restoring it sends minimize-end, then
        // foreground) leaves it active; the event log shows no Deactivated for it.
        [Fact]
        public void EventLogShowsNoDeactivationWhenActiveWindowIsActivatedAgain()
        {
            var windows = (GarmeVan.Windows.Windows)FormatterServices.GetUninitializedObject(typeof(GarmeVan.Windows.Windows));
            var window = MakeWindow("Notepad", "Untitled");
            var hwnd = new Vanara.PInvoke.HWND(new IntPtr(0x1234));
            Set(window, "_hwnd", hwnd);
            Set(window, "_refreshLock", new object());
            Set(window, "_isFullyProcessed", true);
            Set(windows, "objWindowLock", new object());
            Set(windows, "objActiveWindowLock", new object());
            Set(windows, "windows", new System.Collections.Generic.Dictionary<Vanara.PInvoke.HWND, Window> { { hwnd, window } });
            window.Activated += (WindowActivatedEventHandler)Delegate.CreateDelegate(typeof(WindowActivatedEventHandler), windows, "OnWindow_Activated_RaiseEvent");
            var onEvent = typeof(GarmeVan.Windows.Windows).GetMethod("OnWindowsWatcher_Event", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var view = new WindowEventsView(windows))
            {
                view.Show();
                Get<ToolStripMenuItem>(view, "listenToEventsMenuItem").PerformClick();
                onEvent.Invoke(windows, new object[] { hwnd, WindowWatchFlags.Activate });
                onEvent.Invoke(windows, new object[] { hwnd, WindowWatchFlags.Activate });

                var list = Get<ListBox>(view, "listBox1");
                Assert.DoesNotContain(list.Items.Cast<string>(), item => item.EndsWith("Deactivated"));
                Assert.True(window.IsActivated);
                view.Close();
            }
        }
    }
}

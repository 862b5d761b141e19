using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using GarmeVan.ScreenReader;
using GarmeVan.ScreenReader.CLDR;
using GarmeVan.ScreenReader.Highlight;
using GarmeVan.ScreenReader.LowLevelHooks;
using GarmeVan.ScreenReader.Utility;
using GarmeVan.UIAutomation.Enums;
using Vanara.PInvoke;
using Xunit;

namespace GarmeVan.Tests.ScreenReader
{
    // The host-free logic of the screen reader; UI Automation, System.Speech and the Win32 hooks are the host's edge.
    public class ScreenReaderTests
    {
        [Fact]
        public void ControlTypeAndLandmarkBecomeTranslatableTexts()
        {
            Assert.Equal("$localize_control_type_Button", AccessibilityDescriptions.ControlType(ControlTypes.Button, null).Text);
            Assert.Equal("$localize_landmark_type_Navigation", AccessibilityDescriptions.LandmarkType(LandmarkType.Navigation, null).Text);
            Assert.Null(AccessibilityDescriptions.ControlType(ControlTypes.Text, null));
            Assert.Null(AccessibilityDescriptions.LandmarkType(LandmarkType.None, null));
        }

        [Fact]
        public void EmojiAreNamedInsideTheSpokenRangeOnly()
        {
            var assets = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(assets, "Annotations"));
            File.WriteAllText(Path.Combine(assets, "Annotations", "en.json"), "{ \"🎲\": [\"game die\"] }");
            var annotations = new Annotations(assets);

            Assert.Equal("roll (game die) ", annotations.ReplaceSymbols("xroll 🎲 y", "en", 1, 9));
            Assert.Equal("roll🎲", annotations.ReplaceSymbols("xroll🎲y", "en", 1, 7));
            Assert.Equal("roll", annotations.ReplaceSymbols("xrolly", "de", 1, 5));
        }

        [Fact]
        public void ShortcutTriggersAndEatsItsKeys()
        {
            var hook = new LowLevelKeyboardHookHandler();
            var shortcuts = new KeyboardShortcuts { ScreenReaderKey = VirtualKey.Capital };
            shortcuts.Start(hook);
            var triggered = new TaskCompletionSource<bool>();
            shortcuts.CreateShortcut(true, true, VirtualKey.Right).Triggered += _ => triggered.TrySetResult(true);
            bool Key(VirtualKey key, User32.WindowMessage message) => hook.OnInput(message, new User32.KBDLLHOOKSTRUCT { vkCode = (uint)key });

            Assert.False(Key(VirtualKey.Left, User32.WindowMessage.WM_KEYDOWN));
            Assert.True(Key(VirtualKey.Capital, User32.WindowMessage.WM_KEYDOWN));
            Assert.True(Key(VirtualKey.Right, User32.WindowMessage.WM_KEYDOWN));
            Assert.True(triggered.Task.Wait(5000));
            Assert.True(Key(VirtualKey.Right, User32.WindowMessage.WM_KEYUP));
            Assert.True(Key(VirtualKey.Capital, User32.WindowMessage.WM_KEYUP));
            Assert.False(Key(VirtualKey.Left, User32.WindowMessage.WM_KEYDOWN));
        }

        [Fact]
        public void QueuedTasksRunOneAfterAnother()
        {
            var container = new SingleTaskContainer();
            var started = new TaskCompletionSource<bool>();
            var release = new TaskCompletionSource<bool>();
            container.Run(async _ => { started.SetResult(true); await release.Task; });
            Assert.True(started.Task.Wait(5000));
            container.Run(_ => Task.CompletedTask);
            var third = container.Run(_ => Task.CompletedTask);

            Assert.False(third.Wait(500));
            release.SetResult(true);
            Assert.True(third.Wait(5000));
        }

        [Fact]
        public void ABusyContainerHandsBackTheRunningTask()
        {
            var container = new SingleTaskContainer();
            var release = new TaskCompletionSource<bool>();
            var running = container.Run(_ => release.Task);

            Assert.Same(running, container.Run(_ => Task.CompletedTask, new SingleTaskContainerRunOptions { ReturnRunningTaskIfNotFree = true }));
            release.SetResult(true);
        }

        [Fact]
        public async Task AFailedTranslationIsRequestedAgain()
        {
            var translations = new TranslationCache();
            var requests = 0;
            translations.TranslationRequested += request =>
            {
                if (++requests == 1)
                    throw new InvalidOperationException();
                request.Respond("Taste");
            };

            await Assert.ThrowsAsync<InvalidOperationException>(() => translations.GetStringAsync("key"));
            Assert.Equal("Taste", await translations.GetStringAsync("key"));
        }

        [Fact]
        public void HighlightRingsSurroundTheElement()
        {
            using var bitmap = new Bitmap(40, 40);
            using var graphics = Graphics.FromImage(bitmap);
            using var pen = new Pen(Color.Red, 1f);
            var index = 1;

            Highlighter.DrawBorderRing(graphics, pen, new Rectangle(10, 10, 20, 20), ref index, 2, HighlighterStyle.Normal);

            Assert.Equal(3, index);
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(20, 9).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(8, 20).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(20, 7).ToArgb());
            Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(20, 20).ToArgb());
        }
    }
}

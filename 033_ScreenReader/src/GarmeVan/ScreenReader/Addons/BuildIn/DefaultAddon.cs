/*
 * Decides which UI Automation elements the screen reader stops on and what it speaks for them.
 * Initialize builds one shared search condition and registers it under the addon's name, then
 * registers three narrower named conditions built on it. It also declares the patterns and
 * properties the speech generators read, and subscribes to find, speak and can-speak requests.
 * Find and can-speak requests both go through IsInteractiveControlType. Speak requests turn an
 * element into speech commands through the control-role registry or the text-child generator,
 * depending on speak mode. All handlers read the screen reader and search condition that
 * Initialize stores.
 */
namespace GarmeVan.ScreenReader.Addons.BuildIn
{
    using GarmeVan.ScreenReader.Events;
    using GarmeVan.ScreenReader.Speech;
    using GarmeVan.ScreenReader.Speech.SpeakCommands;
    using GarmeVan.ScreenReader.Speech.SpeechControlTypes;
    using GarmeVan.UIAutomation;
    using GarmeVan.UIAutomation.Conditions;
    using GarmeVan.UIAutomation.Enums;
    using GarmeVan.UIAutomation.Search;
    using GarmeVan.UIAutomation.ValueQuery;
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Default Addon
    /// </summary>
    public class DefaultAddon : IAddonModule
    {
        /// <summary>
        /// Concrete screen reader cast from the interface in Initialize; it supplies the tree
        /// walker and is handed to the speech generators.
        /// </summary>
        private ScreenReader screenReader;
        /// <summary>
        /// Built once in Initialize; every registered named condition extends it, and Normal-mode
        /// speech passes it on to the control-role generators.
        /// </summary>
        private Condition defaultSearchCondition;

        /// <inheritdoc/>
        public void Initialize(IExternalAddon addon, IScreenReader screenReader)
        {
            // The cast throws InvalidCastException for any other IScreenReader implementation, so
            // this addon only works with the concrete ScreenReader.
            this.screenReader = (ScreenReader)screenReader;

            var factory = ConditionFactory.Instance;

            // Documents and panes acting as plain containers and calendars are not searched
            var excludedContainers = factory.NotAnyOf(
                factory.AllOf(
                    factory.IsControlType(ControlTypes.Document),
                    factory.IsAriaRole(new[] { string.Empty, ControlTypes.Document.ToString() })),
                factory.Or(
                    factory.IsControlType(ControlTypes.Pane),
                    factory.IsAriaRole(new[] { ControlTypes.Pane.ToString() })),
                factory.IsAriaRole("calendar"));

            // Elements whose framework id equals this string-table entry must pass the container
            // exclusion; elements of any other framework satisfy the Or through
            // Not(firstFramework) and skip it.
            var firstFramework = factory.Property(PropertyIds.FrameworkId, SpeechStringTable.GetString(1245146020));
            var firstFrameworkFilter = factory.Or(
                factory.Not(firstFramework),
                excludedContainers);

            // NotAnyOf over a single condition rejects exactly the elements whose IsEnabled is
            // false.
            var enabledFilter = factory.NotAnyOf(
                factory.Property(PropertyIds.IsEnabled, false));
            // Same shape as the first filter: elements of this second framework are dropped when
            // disabled, while other frameworks pass whatever their enabled state.
            var secondFramework = factory.Property(PropertyIds.FrameworkId, SpeechStringTable.GetString(1245146001));
            var secondFrameworkFilter = factory.Or(
                factory.Not(secondFramework),
                enabledFilter);

            // Both framework rules must hold; an element belonging to neither framework passes
            // both trivially.
            var frameworkFilters = factory.AllOf(firstFrameworkFilter, secondFrameworkFilter);

            // An element counts as a landmark when its landmark type is anything other than None.
            var isLandmark = factory.Not(
                factory.Property(PropertyIds.LandmarkType, LandmarkType.None));
            // Together with isLandmark in the final AnyOf, this lets every non-Text element
            // satisfy that group, landmark or not.
            var nonTextWithoutLandmark = factory.AllOf(
                factory.IsNotControlType(ControlTypes.Text),
                factory.Not(isLandmark));

            // An element must come from the start element's process, have bounds, and be a control
            // or a non-Custom content element. It must also pass the framework filters and match
            // at least one final alternative. So a Text element is kept only when it is
            // interactive, invokable, has text in one of the four properties, supports one of the
            // three patterns, or is a landmark.
            this.defaultSearchCondition = factory.AllOf(
                factory.IsFromStartElementProcess(),
                factory.HasBounds(),
                factory.AnyOf(
                    factory.IsControl(),
                    factory.AllOf(
                        factory.IsContentControl(),
                        factory.Not(
                            factory.IsControlType(ControlTypes.Custom)))),
                frameworkFilters,
                factory.AnyOf(
                    factory.IsInteractive(),
                    factory.IsInvokable(),
                    factory.AnyOf(
                        factory.PropertyHasText(PropertyIds.FullDescription),
                        factory.PropertyHasText(PropertyIds.Name),
                        factory.PropertyHasText(PropertyIds.HelpText),
                        factory.PropertyHasText(PropertyIds.ValueValue)),
                    factory.AnyOf(
                        factory.HasPattern(PatternIds.Text),
                        factory.HasPattern(PatternIds.RangeValue),
                        factory.HasPattern(PatternIds.SelectionItem)),
                    nonTextWithoutLandmark,
                    isLandmark));

            // One above the lowest possible int value.
            addon.Priority = int.MinValue + 1;
            // The union of every registered generator's patterns, with duplicates removed.
            addon.NeededPatterns = SpeechGenerators.Generators.SelectMany(x => x.NeededPatterns).Distinct().ToArray();
            // IsPassword and FrameworkId are added to the generators' properties; FrameworkId is
            // what the framework filters compare against.
            addon.NeededProperties = SpeechGenerators.Generators.SelectMany(x => x.NeededProperties).Concat(new[] { PropertyIds.IsPassword, PropertyIds.FrameworkId }).Distinct().ToArray();
            addon.AddFindElementCondition(nameof(DefaultAddon), this.defaultSearchCondition);
            // Drops an element only when both HeadingLevel is None and Level is 0, so either a
            // heading level or a nonzero Level qualifies.
            addon.AddFindElementCondition(
                "ObjectModel.Define",
                factory.AllOf(
                    this.defaultSearchCondition,
                    factory.NotAllOf(
                        factory.Property(PropertyIds.HeadingLevel, HeadingLevel.None),
                        factory.Property(PropertyIds.Level, 0))));
            // Keeps only elements with a landmark type other than None.
            addon.AddFindElementCondition(
                "ObjectModel.Landmarks",
                factory.AllOf(
                    this.defaultSearchCondition,
                    factory.Not(
                        factory.Property(PropertyIds.LandmarkType, LandmarkType.None))));
            // Restricts the default condition to keyboard-focusable elements.
            addon.AddFindElementCondition(
                "ObjectModel.MoveForward",
                factory.AllOf(
                    this.defaultSearchCondition,
                    factory.Property(PropertyIds.IsKeyboardFocusable, true)));
            addon.FindElementRequest += this.OnFindElementRequest;
            // The lambda discards the sender and forwards only the request args.
            addon.SpeakElementRequest += (x, y) => this.OnSpeakElementRequest(y);
            addon.CanSpeakElementRequest += this.OnCanSpeakElementRequest;
        }

        /// <summary>
        /// Passes the Task-returning overload below to args.Use; the two overloads share a name and
        /// differ only in their parameters.
        /// </summary>
        private void OnCanSpeakElementRequest(IAddon addon, IAsyncElementCanSpeakEventRequestArgs args) => args.Use(this.OnCanSpeakElementRequest);

        private void OnFindElementRequest(IAsyncFindElementEventRequestArgs args) => args.Use(this.FindElementAsync);

        /// <summary>
        /// The can-speak answer is exactly the interactivity check, the same one FindElementAsync
        /// uses.
        /// </summary>
        private async Task<bool> OnCanSpeakElementRequest(IAsyncElementCanSpeakEventRequestArgs args) =>
            await this.IsInteractiveControlType(args.Element, args.CancellationToken);

        /// <summary>
        /// Control types outside the non-interactive set return true at once. A non-interactive
        /// Text element yields false when the tree walk with ClassifyElement returns an element.
        /// Any other non-interactive element is speakable only if Normal-mode generation produces
        /// at least one command.
        /// </summary>
        private async Task<bool> IsInteractiveControlType(UIAutomationElement elementProxy, CancellationToken cancellationToken)
        {
            // Reads the cached control type, whereas ClassifyElement reads the live Value.
            var controlType = elementProxy.Properties.ControlType.CachedValue;
            if (!ConditionFactory.NonInteractiveControlTypes.Contains(controlType))
            {
                return true;
            }

            // text inside an interactive element is read together with that element
            if (controlType == ControlTypes.Text
                && elementProxy.GetInProcessRootElementSafe(this.screenReader.GetTreeWalker(), null, ClassifyElement) != null)
            {
                return false;
            }

            // The check generates the full Normal-mode speech just to see whether any command
            // results.
            var results = await this.ToEfficientControlTypeCommands(elementProxy, SpeakMode.Normal, cancellationToken);
            return CollectionChecks.HasElements(results.SelectMany(result => result.Commands).ToArray());
        }

        /// <summary>
        /// Returns the element itself when it passes and null otherwise, so find and can-speak
        /// requests accept the same elements.
        /// </summary>
        private async Task<UIAutomationElement> FindElementAsync(IAsyncFindElementEventRequestArgs args)
        {
            return await this.IsInteractiveControlType(args.Element, args.CancellationToken) ? args.Element : null;
        }

        private void OnSpeakElementRequest(IAsyncElementSpeakEventRequestArgs args) => args.Use(this.SpeakElementAsync);

        private async Task<SpeakCommand[]> SpeakElementAsync(IAsyncElementSpeakEventRequestArgs args)
        {
            return await this.ToSpeakCommands(args.Element, args.SpeakMode, args.CancellationToken);
        }

        /// <summary>
        /// Flattens the commands of every generator result into one array, keeping result order.
        /// </summary>
        private async Task<SpeakCommand[]> ToSpeakCommands(UIAutomationElement element, SpeakMode speakMode, CancellationToken cancellationToken)
        {
            var results = await this.ToEfficientControlTypeCommands(element, speakMode, cancellationToken).ConfigureAwait(false);
            return results.SelectMany(result => result.Commands).ToArray();
        }

        /// <summary>
        /// Runs on the thread pool; the token stops the task from starting if already cancelled and
        /// is passed to the Normal-mode generators. Content mode wraps text-child output,
        /// preferring the current value, in one result whose first argument is null. Normal mode
        /// uses the generator registered for the cached control type. Any other mode yields an
        /// empty array, which ToSpeakCommands turns into no commands.
        /// </summary>
        private Task<SpeechGenerator.Result[]> ToEfficientControlTypeCommands(UIAutomationElement element, SpeakMode speakMode, CancellationToken cancellationToken) => Task.Run(
            async () =>
            {
                if (speakMode == SpeakMode.Content)
                {
                    var setting = new SpeechGenerator.Settings(element, this.screenReader)
                    {
                        PreferCurrentValue = true,
                    };
                    var result = SpeechGenerators.TextChildPattern.Generate(setting);
                    return new[]
                    {
                        new SpeechGenerator.Result(null, result.Commands),
                    };
                }
                else if (speakMode == SpeakMode.Normal)
                {
                    return await ControlRoleRegistry
                        .Get(element.Properties.ControlType.CachedValue)
                        .GenerateResultsAsync(new SpeechControlTypeGenerateSettings
                        {
                            CancellationToken = cancellationToken,
                            DefaultSearchCondition = this.defaultSearchCondition,
                            Element = element,
                            ScreenReader = this.screenReader,
                        })
                        .ConfigureAwait(false);
                }
                else
                {
                    return Array.Empty<SpeechGenerator.Result>();
                }
            },
            cancellationToken);

        /// <summary>
        /// Adapts the two-argument event shape to the one-argument handler above by dropping the
        /// addon.
        /// </summary>
        private void OnFindElementRequest(IAddon addon, IAsyncFindElementEventRequestArgs args) => this.OnFindElementRequest(args);

        /// <summary>
        /// Checks run in order: a Document or Window stops the walk, and an interactive control
        /// type or a keyboard-focusable Custom element counts as found. Anything else lets the walk
        /// continue.
        /// </summary>
        private static UIAutomationElementSearchCallbackResult ClassifyElement(UIAutomationElement element)
        {
            var controlType = element.Properties.ControlType.Value;
            if (controlType == ControlTypes.Document || controlType == ControlTypes.Window)
            {
                return UIAutomationElementSearchCallbackResult.Stop;
            }

            if (ConditionFactory.InteractiveControlTypes.Contains(controlType))
            {
                return UIAutomationElementSearchCallbackResult.Found;
            }

            if (controlType == ControlTypes.Custom && element.Properties.IsKeyboardFocusable.Value)
            {
                return UIAutomationElementSearchCallbackResult.Found;
            }

            return UIAutomationElementSearchCallbackResult.Continue;
        }
    }
}

/*
 * Declares the RPC-exposed contract for an addon: its name, priority and activation state, the
 * automation patterns and properties it needs, and the conditions for responsibility, speakability
 * and per-target element finding. It also declares the events through which it asks for elements
 * to be found, spoken, checked or selected. Each request event passes the addon as sender plus an
 * args object. Because the handler delegates return void, answers go back through methods on that
 * args object.
 */
using JsonRPC;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Speech;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Conditions;
using GarmeVan.UIAutomation.Enums;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.ScreenReader.Addons
{
    public delegate void AddonActivatedEventHandler( IAddon sender );

    [RPC()]
    public interface IAddon : IRPCLifeTimeBoundToOwningClientConnection
    {
        /// <summary>
        /// Name and Priority are the only members here marked UseCache; IExternalAddon redeclares
        /// both with setters.
        /// </summary>
        [RPC( UseCache = true )]
        string Name { get; }

        [RPC( UseCache = true )]
        int Priority { get; }

        [RPC()]
        bool IsActive { get; }

        [RPC()]
        void Activate();

        [RPC()]
        PatternIds[] NeededPatterns { get; set; }

        [RPC()]
        PropertyIds[] NeededProperties { get; set; }

        [RPC()]
        Task<bool> IsResponsible( UIAutomationElement element, CancellationToken cancellationToken = default );

        /// <summary>
        /// Activated passes only the addon.
        /// </summary>
        [RPC()]
        event AddonActivatedEventHandler? Activated;

        [RPC()]
        event AsyncFindElementEventHandler<IAddon>? FindElementRequest;

        [RPC()]
        event AsyncElementSpeakEventHandler<IAddon>? SpeakElementRequest;

        [RPC()]
        event AsyncElementCanSpeakEventHandler<IAddon>? CanSpeakElementRequest;

        /// <summary>
        /// Both select events share one handler type, one for the current element and one for the
        /// focused element.
        /// </summary>
        [RPC()]
        event AsyncSelectElementEventHandler<IAddon>? SelectCurrentElementRequest;

        [RPC()]
        event AsyncSelectElementEventHandler<IAddon>? SelectFocusedElementRequest;

        [RPC()]
        Task<bool> CanSpeakAsync( UIAutomationElement element, SpeakMode speakMode, CancellationToken cancellationToken = default );

        [RPC()]
        Task<SpeakCommand[]> GetSpeakCommandsAsync( UIAutomationElement element, SpeakMode speakMode, CancellationToken cancellationToken = default );

        [RPC()]
        Condition? ResponsibilityCondition { get; set; }

        /// <summary>
        /// Conditions are keyed by a search-target string, the same string that appears as
        /// SearchTarget on find requests and as searchTarget in IScreenReader searches, whose
        /// default is "default".
        /// </summary>
        [RPC()]
        void AddFindElementCondition( string searchTarget, Condition condition );

        [RPC()]
        void RemoveFindElementCondition( string searchTarget );

        [RPC()]
        Condition? FindFindElementCondition( string searchTarget );

        [RPC()]
        Condition? CanSpeakCondition { get; set; }
    }
}

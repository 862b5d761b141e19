/*
 * Coordinates a set of add-ons to choose, describe and search for UI Automation elements, with
 * each helper casting the given add-ons to Addon and querying them one after another in array
 * order. The two selection helpers chain the add-ons, so each one sees the element picked by the
 * one before it. The speak, can-speak and find helpers stop at the first add-on that answers.
 * Cancellation is checked between add-ons, and only FindElementAsync turns it into a null result
 * instead of an exception.
 */
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Speech;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.UIAutomation;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC;

namespace GarmeVan.ScreenReader.Addons
{
    public static class AddonHelper
    {
        /// <summary>
        /// The search target of speakable elements: the default add-on's search condition.
        /// </summary>
        public const string SpeakElementDirectiveName = nameof(BuildIn.DefaultAddon);

        public static async Task<UIAutomationElement> SelectCurrentElementRequestAsync(IAddon[] addons, UIAutomationElement element, UIAutomationElement oldElement, UIAutomationCacheRequest cacheRequest, CancellationToken cancellationToken)
        {
            while (element != null)
            {
                // The while loop runs its body at most once because of the break, so it acts as a
                // null check. Each add-on receives the element chosen by the previous one. A null
                // response keeps the current element, but a response whose Element is null passes
                // null on to the later add-ons.
                foreach (Addon addon in addons.Cast<Addon>().ToArray())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    SelectElementResponse elementResponse = await addon.SelectCurrentElementAsync(element, oldElement, cacheRequest, cancellationToken);
                    if (elementResponse != null)
                    {
                        element = elementResponse.Element;
                    }
                }
                break;
            }
            return element;
        }

        public static async Task<UIAutomationElement> SelectFocusedElementRequestAsync(IAddon[] addons, UIAutomationElement element, UIAutomationElement oldElement, UIAutomationCacheRequest cacheRequest, CancellationToken cancellationToken)
        {
            if (element != null)
            {
                // Same chaining as the current-element selection: with add-ons A then B, B is
                // asked about whatever element A returned.
                foreach (Addon addon in addons.Cast<Addon>().ToArray())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    SelectElementResponse elementResponse = await addon.SelectFocusedElementAsync(element, oldElement, cacheRequest, cancellationToken);
                    if (elementResponse != null)
                    {
                        element = elementResponse.Element;
                    }
                }
            }
            return element;
        }

        public static Task<Addon[]> FindResponsibleAddonsAsync(IAddon[] addons, UIAutomationElement element, CancellationToken cancellationToken)
        {
            // Runs on the thread pool. If the token is already cancelled, the task is cancelled
            // before any add-on is asked.
            return Task.Run(async () =>
            {
                List<Addon> responsibleAddons = new List<Addon>();
                foreach (Addon addon in addons.Cast<Addon>().ToArray())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (await addon.IsResponsible(element, cancellationToken))
                    {
                        responsibleAddons.Add(addon);
                    }
                }
                // The sort is stable, so add-ons with equal Priority keep their order from the
                // input array.
                return responsibleAddons.OrderByDescending(x => x.Priority).ToArray();
            }, cancellationToken);
        }

        public static async Task<SpeakCommand[]> SpeakElementRequestAsync(IAddon[] addons, UIAutomationElement element, SpeakSettings settings, UIAutomationCacheRequest cacheRequest, CancellationToken cancellationToken)
        {
            // A null settings object is replaced with a default one, so settings.SpeakMode can be
            // read safely.
            settings = settings ?? new SpeakSettings();

            SpeakCommand[] commands = null;
            foreach (Addon addon in addons.Cast<Addon>().ToArray())
            {
                commands = await addon.RequestSpeakCommandsAsync(element, settings.SpeakMode, cacheRequest, cancellationToken);
                // The first add-on that returns a non-null array wins, even if that array is
                // empty. If no add-on answers, or the array is empty, the result is null.
                if (commands != null)
                {
                    break;
                }
            }
            return commands;
        }

        public static async Task<bool> CanSpeakAsync(IAddon[] addons, UIAutomationElement element, SpeakSettings settings, CancellationToken cancellationToken)
        {
            settings = settings ?? new SpeakSettings();

            Addon[] concreteAddons = addons.Cast<Addon>().ToArray();
            for (int i = 0; i < concreteAddons.Length; i++)
            {
                // Returns at the first add-on that can speak, so later add-ons are not queried.
                if (await concreteAddons[i].CanSpeakAsync(element, settings.SpeakMode, cancellationToken))
                {
                    return true;
                }
            }
            return false;
        }

        public static async Task<UIAutomationElement> FindElementAsync(IAddon[] addons, string searchTarget, SearchDirection direction, UIAutomationElement startElement, UIAutomationCacheRequest cacheRequest, CancellationToken cancellationToken)
        {
            if (startElement == null)
                return null;

            try
            {
                Addon[] concreteAddons = addons.Cast<Addon>().ToArray();
                for (int i = 0; i < concreteAddons.Length; i++)
                {
                    Addon addon = concreteAddons[i];
                    cancellationToken.ThrowIfCancellationRequested();
                    // Each add-on gets its own token source built from the caller's token, and it
                    // is disposed when that add-on's request finishes.
                    using (var cts = new RPCCancellationTokenSource(cancellationToken))
                    {
                        // The start element is passed in both element positions of the request.
                        FindElementRequest request = new FindElementRequest(startElement, startElement, direction, searchTarget, cts);
                        FindElementResponse elementResponse = await addon.FindElementRequestAsync(request);
                        if (elementResponse != null)
                        {
                            // The first non-null response ends the search, even when its Element
                            // is null.
                            return elementResponse.Element;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation, whether from the caller's token or from inside an add-on request,
                // is reported as a null result rather than thrown.
                return null;
            }

            return null;
        }
    }
}

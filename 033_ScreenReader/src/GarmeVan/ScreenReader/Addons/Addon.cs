using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Speech;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Conditions;
using GarmeVan.UIAutomation.Enums;
using PatternIds = GarmeVan.UIAutomation.Enums.PatternIds;

namespace GarmeVan.ScreenReader.Addons
{
    public class Addon : RPCLifeTimeAwareInstance, IAddon
    {
        internal readonly ScreenReader ScreenReaderHost;
        private readonly object _syncLock = new object();
        private readonly Dictionary<string, Condition> _findElementResponsibilityConditions = new Dictionary<string, Condition>();
        private PatternIds[] _neededPatterns =  System.Array.Empty<PatternIds>();
        private PropertyIds[] _neededProperties = System.Array.Empty<PropertyIds>();
        private bool _isActive;
        private string _name;
        private int _priority;
        private AddonActivatedEventHandler _activated;
        private AsyncFindElementEventHandler<IAddon> _findElementRequest;
        private AsyncElementSpeakEventHandler<IAddon> _speakElementRequest;
        private AsyncElementCanSpeakEventHandler<IAddon> _canSpeakElementRequest;
        private AsyncSelectElementEventHandler<IAddon> _selectCurrentElementRequest;
        private AsyncSelectElementEventHandler<IAddon> _selectFocusedElementRequest;
        private Condition _canSpeakCondition;
        private Condition _responsibilityCondition;

        public string Name
        {
            get => _name;
            protected set => _name = value;
        }

        public int Priority
        {
            get => _priority;
            protected set => _priority = value;
        }

        internal Addon(ScreenReader screenReader, string name, int priority)
        {
            ScreenReaderHost = screenReader;
            Destroyed += OnDestroy;
            Name = name;
            Priority = priority;
        }

        private void OnDestroy(object obj)
        {
            this.ScreenReaderHost.RemoveAddon(this);
        }

        /// <summary>
        /// If this is <see langword="true" />, this <see cref="IAddon" /> has been activated.
        /// </summary>
        public bool IsActive
        {
            get
            {
                lock (_syncLock)
                    return _isActive;
            }
        }

        /// <summary>
        /// Activates this addon and raises <see cref="Activated"/> the first time it is called.
        /// </summary>
        public void Activate()
        {
            lock (_syncLock)
            {
                if (_isActive)
                    return;

                _isActive = true;
            }

            _activated?.Invoke(this);
        }

        /// <summary>
        /// Indicates whether the specified element is conforming to the <see cref="IAddon.ResponsibilityCondition"/>.
        /// </summary>
        /// <param name="element">The element to be checked.</param>
        /// <param name="cancellationToken">If this token is canceled, the operation will be cancelled.</param>
        public virtual async Task<bool> IsResponsible(UIAutomationElement element, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!IsActive) return false;
            if (element == null) return false;
            var condition = ResponsibilityCondition;
            if (condition == null) return true;
            return await ScreenReaderHost.CheckElementAsync(condition, element, cancellationToken);
        }

        /// <summary>
        /// This event is triggered when this <see cref="IAddon"/> is activated for the first time.
        /// </summary>
        public event AddonActivatedEventHandler Activated
        {
            add{ ThreadingHelper.OptimisticAdd(ref _activated, value);}
            remove { ThreadingHelper.OptimisticRemove(ref _activated, value); }
        }

        /// <summary>
        /// Triggered when the <see cref="ScreenReader"/> asks this addon to find an element for a search target.
        /// </summary>
        public event AsyncFindElementEventHandler<IAddon> FindElementRequest
        {
            add{ ThreadingHelper.OptimisticAdd(ref _findElementRequest, value); }
            remove { ThreadingHelper.OptimisticRemove(ref _findElementRequest, value); }
        }

        /// <summary>
        /// Triggered when the <see cref="ScreenReader"/> needs speak commands for an element.
        /// </summary>
        public event AsyncElementSpeakEventHandler<IAddon> SpeakElementRequest
        {
            add{ ThreadingHelper.OptimisticAdd(ref _speakElementRequest, value); }
            remove { ThreadingHelper.OptimisticRemove(ref _speakElementRequest, value); }
        }

        /// <summary>
        /// Triggered when the <see cref="ScreenReader"/> needs to check, whether the specified element can be spoken
        /// and no <see cref="CanSpeakCondition"/> is set.
        /// </summary>
       public event AsyncElementCanSpeakEventHandler<IAddon> CanSpeakElementRequest
        {
            add{ ThreadingHelper.OptimisticAdd(ref _canSpeakElementRequest, value);}
            remove { ThreadingHelper.OptimisticRemove(ref _canSpeakElementRequest, value); }
        }

        public event AsyncSelectElementEventHandler<IAddon> SelectCurrentElementRequest
        {
            add{ ThreadingHelper.OptimisticAdd(ref _selectCurrentElementRequest, value); }
            remove { ThreadingHelper.OptimisticRemove(ref _selectCurrentElementRequest, value); }
        }

        public event AsyncSelectElementEventHandler<IAddon> SelectFocusedElementRequest
        {
            add{ ThreadingHelper.OptimisticAdd(ref _selectFocusedElementRequest, value); }
            remove { ThreadingHelper.OptimisticRemove(ref _selectFocusedElementRequest, value); }
        }

        /// <summary>
        /// Registers a <paramref name="condition"/> used to find elements for the given <paramref name="searchTarget"/>.
        /// The search target is compared case-insensitively.
        /// </summary>
        public void AddFindElementCondition(string searchTarget, Condition condition)
        {
            lock (_syncLock)
                _findElementResponsibilityConditions.Add(searchTarget.ToLowerInvariant(), condition);
        }

        public void RemoveFindElementCondition(string searchTarget)
        {
            lock (_syncLock)
                _findElementResponsibilityConditions.Remove(searchTarget.ToLowerInvariant());
        }

        public Condition FindFindElementCondition(string searchTarget)
        {
            lock (_syncLock)
                return _findElementResponsibilityConditions.TryGetValue(searchTarget.ToLowerInvariant(), out var conditions) ? conditions : null;
        }

        /// <summary>
        /// Specifies which elements this <see cref="IAddon"/> can speak. If this value is set, it is checked instead of
        /// raising <see cref="CanSpeakElementRequest"/>.
        /// </summary>
        public Condition CanSpeakCondition
        {
            get => _canSpeakCondition;
            set => _canSpeakCondition = value;
        }

        /// <summary>
        /// Specifies when this addon is responsible for an element.
        /// If this value is <see langword="null" />, this addon is responsible for every element while it is active.
        /// </summary>
        public Condition ResponsibilityCondition
        {
            get => _responsibilityCondition;
            set => _responsibilityCondition = value;
        }

        /// <summary>
        /// If a find element condition is registered for the search target, elements matching it are searched one after another
        /// and offered to <see cref="FindElementRequest"/> until a handler accepts one or no element is left.
        /// Without such a condition, <see cref="FindElementRequest"/> is triggered with the original request.
        /// </summary>
        internal async Task<FindElementResponse> FindElementRequestAsync(FindElementRequest args)
        {
            var condition = FindFindElementCondition(args.SearchTarget);
            if (condition != null)
            {
                UIAutomationElement next = args.Element;
                do
                {
                    var element = await ScreenReaderHost.FindNextElementByConditionAsync(condition, args.SearchDirection, next, args.CancellationToken);
                    var handler = _findElementRequest;
                    if (element == null || handler == null)
                        return new FindElementResponse(element);

                    var innerArgs = new FindElementRequest(element, args);
                    handler(this, innerArgs);
                    var response = await innerArgs.GetTask();
                    if (response?.Element != null)
                        return response;

                    next = element;
                } while (true);
            }
            
            var findElementRequest = _findElementRequest;
            if (findElementRequest == null)
                return null;
            
            findElementRequest(this, args);
            return await args.GetTask();
        }

        internal async Task<SelectElementResponse> SelectCurrentElementAsync(UIAutomationElement element, UIAutomationElement oldElement, UIAutomationCacheRequest cacheRequest, CancellationToken cancellationToken)
        {
            if (_selectCurrentElementRequest == null)
                return null;

            using (var cancellationTokenSource = new RPCCancellationTokenSource(cancellationToken))
            {
                var args = new SelectElementRequest(element, oldElement, cancellationTokenSource);
                this._selectCurrentElementRequest(this, args);
                return await args.GetTask();
            }
        }

        internal async Task<SelectElementResponse> SelectFocusedElementAsync(UIAutomationElement element, UIAutomationElement oldElement, UIAutomationCacheRequest cacheRequest, CancellationToken cancellationToken)
        {
            if (_selectFocusedElementRequest == null)
                return null;

            using (var cancellationTokenSource = new RPCCancellationTokenSource(cancellationToken))
            {
                var args = new SelectElementRequest(element, oldElement, cancellationTokenSource);
                this._selectFocusedElementRequest(this, args);
                return await args.GetTask();
            }
        }

        /// <summary>
        /// If <see cref="CanSpeakCondition"/> is set, the element is checked against it. Otherwise <see cref="CanSpeakElementRequest"/> is triggered,
        /// or, without a handler for it, the speak commands are requested and checked for being non-empty.
        /// If neither <see cref="CanSpeakElementRequest"/> nor <see cref="SpeakElementRequest"/> has a handler, we return null.
        /// </summary>
        internal async Task<CanSpeakResponse> CanSpeakElementAsync(UIAutomationElement element, SpeakMode speakMode, UIAutomationCacheRequest cacheRequest, CancellationToken cancellationToken)
        {
            if (this.CanSpeakCondition != null)
                return new CanSpeakResponse(await this.ScreenReaderHost.CheckElementAsync(this.CanSpeakCondition, element, cancellationToken));

            if (_canSpeakElementRequest == null && _speakElementRequest == null)
                return null;

            if (_canSpeakElementRequest != null)
            {
                using (var cancellationTokenSource = new RPCCancellationTokenSource(cancellationToken))
                {
                    var args = new ElementSpeakRequest(element, speakMode, cancellationTokenSource);
                    this._canSpeakElementRequest(this, args);
                    return await args.GetTask();
                }
            }
            
            var response = await this.RequestSpeakCommandsAsync(element, speakMode, cacheRequest, cancellationToken);
            return new CanSpeakResponse(response?.Length > 0);
        }

        /// <summary>
        /// Triggers <see cref="SpeakElementRequest"/> and returns the speak commands of the response.
        /// If no handler was subscribed, we return <see langword="null" />.
        /// </summary>
        internal async Task<SpeakCommand[]> RequestSpeakCommandsAsync(UIAutomationElement element, SpeakMode speakMode, UIAutomationCacheRequest cacheRequest, CancellationToken cancellationToken)
        {
            if (_speakElementRequest == null)
                return null;

            using (var cancellationTokenSource = new RPCCancellationTokenSource(cancellationToken))
            {
                var args = new SpeakElementRequest(element, speakMode, cancellationTokenSource);
                this._speakElementRequest(this, args);
                return await args.GetTask();
            }
        }

        public async Task<bool> CanSpeakAsync(UIAutomationElement element, SpeakMode speakMode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var response = await this.CanSpeakElementAsync(element, speakMode, null, cancellationToken);
            return response?.CanSpeak ?? false;
        }

        public async Task<SpeakCommand[]> GetSpeakCommandsAsync(UIAutomationElement element, SpeakMode speakMode, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await this.RequestSpeakCommandsAsync(element, speakMode, null, cancellationToken) ?? System.Array.Empty<SpeakCommand>();
        }

        internal PatternIds[] GetNeededPatternIds()
        {
            return this.NeededPatterns.Distinct().ToArray();
        }

        internal PropertyIds[] GetNeededPropertyIds()
        {
            var properties = new List<PropertyIds>(this.NeededProperties);

            if (ResponsibilityCondition != null)
                properties.AddRange(ResponsibilityCondition.NeededProperties);

            if (CanSpeakCondition != null)
                properties.AddRange(CanSpeakCondition.NeededProperties);

            lock (_syncLock)
            {
                foreach (var searchTargetWithCondition in this._findElementResponsibilityConditions)
                    properties.AddRange(searchTargetWithCondition.Value.NeededProperties);
            }

            return properties.Distinct().ToArray();
        }

        /// <summary>
        /// This list contains the PatternIds, for which this addon needs specific keys in the <see cref="UIAutomationElement"/> cache.
        /// </summary>
        public virtual PatternIds[] NeededPatterns
        {
            get => _neededPatterns;
            set => _neededPatterns = value;
        }

        /// <summary>
        /// This list contains the PropertyIds, for which this addon needs specific keys in the <see cref="UIAutomationElement"/> cache.
        /// </summary>
        public virtual PropertyIds[] NeededProperties
        {
            get => _neededProperties;
            set => _neededProperties = value;
        }
    }
}

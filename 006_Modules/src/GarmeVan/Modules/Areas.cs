/*
 * Keeps a registry of named screen areas. Each area is stored under its creation name in one
 * dictionary, and extra alias names live in a second dictionary that points at the same area
 * objects. Creating an area builds a plain or work-area object from the area type, registers it
 * with the message handler and raises a creation event. Deleting an area removes it and all of its
 * aliases, raises a deletion event and then disposes it. A single lock guards both dictionaries,
 * and display-setting changes are re-raised as a screen-bounds event on a thread-pool task.
 */
using JsonRPC;
using GarmeVan.Common.Module;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Displays;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rectangle = GarmeVan.Configuration.Rectangle;
using DryIoc;

namespace GarmeVan.Modules
{
    namespace Areas
    {
        public class Areas : IAreas, IDisposable
        {
            /// <summary>
            /// Alias names added through RegisterArea; several keys may map to the same area.
            /// </summary>
            readonly Dictionary<string, Area> nameMap = new Dictionary<string, Area>();
            /// <summary>
            /// Areas keyed by the name they were created with; creation rejects a name already
            /// present in either dictionary.
            /// </summary>
            readonly Dictionary<string, Area> areas = new Dictionary<string, Area>();
            readonly IMessageHandler messageHandler;
            readonly IContainer container;

            readonly object areasLock = new object();

            public Areas(IContainer container, IMessageHandler messageHandler, ILogger logger)
            {
                this.container = container;
                this.messageHandler = messageHandler;
                // Removed again in Dispose so the static event no longer references this instance.
                SystemEventsWatcher.DisplaySettingsChanged += DisplaySettingsChanged;
            }

            private void DisplaySettingsChanged(object sender, EventArgs e)
            {
                // Raising the event on a thread-pool task keeps subscribers out of the
                // display-change callback.
                Task.Run(InvokeScreenBoundsChanged);
            }

            #region IAreas
            /// <summary>
            /// The array is copied under the lock, so callers can iterate it while areas are added
            /// or removed.
            /// </summary>
            public IArea[] AllAreas { get { lock(areasLock) { return areas.Values.ToArray(); } } }
            /// <summary>
            /// Like Get, each of these returns null when no area or alias carries the known name.
            /// </summary>
            public IArea PrimaryMonitor => Get(KnownAreaNames.PrimaryMonitor);
            public IArea Main => Get(KnownAreaNames.Main);
            public IArea All => Get(KnownAreaNames.All);
            public IArea WorkArea => Get(KnownAreaNames.WorkArea);
            public IArea Taskbar => Get(KnownAreaNames.Taskbar);
            public IArea VirtualKeyboard => Get(KnownAreaNames.VirtualKeyboard);
            public IArea WorkAreaReducer => Get(KnownAreaNames.WorkAreaReducer);

            public IArea GetMonitorArea(int monitorIndex) => Get(KnownAreaNames.Monitor(monitorIndex));

            public Rectangle GetInteractableBounds(int? x = null, int? y = null)
            {
                // With the restriction off, both coordinates pick the display nearest that point,
                // falling back to the All bounds when none is found; x = 100 with y = null gives
                // All.Bounds directly. With the restriction on, Main.Bounds is returned whatever
                // the point.
                if (!container.Resolve<GarmeVanConfig>().Security.WindowManagement.RestrictToMainArea)
                    return x == null || y == null ? All.Bounds : container.Resolve<IDisplays>().FindDisplayNearPoint(x.Value, y.Value)?.Bounds ?? All.Bounds;
                return Main.Bounds;
            }

            public event WorkAreaChangedEventHandler WorkAreaChanged;
            public event AreaCreatedEventhandler AreaCreated;
            public event AreaDeletedEventhandler AreaDeleted;
            public event ScreenBoundsChangedEventHandler ScreenBoundsChanged;

            public IArea CreateArea(string name, AreaType areaType = AreaType.Normal)
            {
                var config = new AreaConfig() { Name = name, AreaType = areaType };
                return CreateAreaWithConfig(config);
            }

            public IArea CreateAreaWithConfig(AreaConfig config)
            {
                lock(areasLock)
                {
                    if (areas.ContainsKey(config.Name))
                        throw new InvalidOperationException("Area with name " + config.Name + " has already been created.");
                    // An existing alias also blocks creation, so creating "Main" fails while
                    // "Main" is an alias of another area.
                    if (nameMap.ContainsKey(config.Name))
                        throw new InvalidOperationException("Name " + config.Name + " is already taken.");

                    Area area = null;

                    switch (config.AreaType)
                    {
                        case AreaType.Normal:
                            area = new Area(this, config);
                            break;
                        case AreaType.WorkArea:
                            area = new WorkArea(this, config, container.Resolve<IWindows>());
                            ((WorkArea)area).WorkAreaChanged += () => WorkAreaChanged?.Invoke();
                            break;
                        default:
                            throw new ArgumentException("AreaType is not supported");
                    }

                    areas.Add(config.Name, area);

                    // The static type passed to RegisterInstance differs: work areas go in as
                    // IWorkArea, all others as Area.
                    if (config.AreaType == AreaType.WorkArea)
                        messageHandler?.RegisterInstance(area as IWorkArea);
                    else
                        messageHandler?.RegisterInstance(area);

                    // Raised while the lock is held; the lock is reentrant, so a handler on the
                    // same thread can call back in, but other threads wait.
                    AreaCreated?.Invoke(area, config.Name);
                    return area;
                }
            }

            public void DeleteArea(IArea area)
            {
                if (area == null)
                    throw new InvalidOperationException("area mustn't be null");

                string name;
                lock(areasLock)
                {
                    name = area.Name;
                    areas.Remove(name);
                    // A snapshot is taken because alias entries are removed from nameMap inside
                    // the loop.
                    var areaMap = nameMap.ToArray();

                    for(int i = 0; i < areaMap.Length; i++)
                    {
                        var entry = areaMap[i];
                        if (entry.Value == area)
                            nameMap.Remove(entry.Key);
                    }

                    // Subscribers are notified before Dispose, so they still see a live area.
                    AreaDeleted?.Invoke(area, name);
                    area.Dispose();
                }
            }

            public void DeleteArea(string name)
            {
                lock(areasLock)
                {
                    // Lookup and deletion share one lock, so the area cannot be removed between
                    // them; an alias name deletes the whole area.
                    var area = Get(name);
                    if (area == null)
                        throw new InvalidOperationException("Can't delete area " + name + ", because it doesn't exist.");

                    DeleteArea(area);
                }
            }

            public IArea Get(string name)
            {
                lock(areasLock)
                {
                    // Creation names are checked before aliases.
                    if (areas.TryGetValue(name, out var area))
                        return area;
                    else if (nameMap.TryGetValue(name, out area))
                        return area;

                    return null;
                }
            }
            #endregion

            public void Dispose()
            {
                SystemEventsWatcher.DisplaySettingsChanged -= DisplaySettingsChanged;
                lock(areasLock)
                    foreach (var area in areas.Values.ToArray())
                        if (areas.ContainsKey(area.Name))
                            DeleteArea(area);
            }

            internal void RefreshAreas()
            {
                // Raises a change notification on every area held under a creation name, while
                // holding the lock.
                lock (areasLock)
                    foreach (var area in areas.Values)
                        area.RaiseAreaChanged();
            }

            /// <summary>
            /// Adds an alias for an area; the cast requires context to be an Area, and a duplicate
            /// alias throws.
            /// </summary>
            internal void RegisterArea(IArea context, string name)
            {
                lock(areasLock)
                {
                    if (nameMap.ContainsKey(name))
                        throw new ArgumentException("Another area already contains this name", "Area " + name + " already exists");

                    nameMap.Add(name, (Area)context);
                }
            }

            internal void UnregisterArea(string name)
            {
                lock (areasLock)
                {
                    // Removing an alias that was never registered throws instead of being ignored.
                    if (!nameMap.ContainsKey(name))
                        throw new ArgumentException("No area has this name", "Area " + name + " doesn't exist");

                    nameMap.Remove(name);
                }
            }

            /// <summary>
            /// Returns every alias that points at the given area, or an empty array when there are
            /// none.
            /// </summary>
            internal string[] GetAreaNames(Area context)
            {
                lock (areasLock)
                    return (from entry in nameMap where entry.Value == context select entry.Key).ToArray();
            }

            private void InvokeScreenBoundsChanged()
            {
                // Runs on the thread-pool task started in DisplaySettingsChanged.
                ScreenBoundsChanged?.Invoke();
            }
        }
    }
}

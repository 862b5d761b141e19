/*
 * Carries the outcome of a scan and lets handlers decide what happens next: they can queue imprint
 * entries and choose an eject direction. EjectFront or EjectBack records the direction and signals
 * the eject event, which a waiter observes through WaitForEject. If no handler chooses, the
 * direction stays at its default of back.
 */
using System.Collections.Generic;
using System.Threading;
using GarmeVan.Modules.Devices.Native;

namespace GarmeVan.Modules.Devices
{
    public class ScanCompletedEventArgs : IScanCompletedEventArgs
    {
        private readonly bool _allValid;
        private readonly ManualResetEvent _ejectEvent = new ManualResetEvent(false);
        private readonly List<ImprintEntry> _imprintEntries = new List<ImprintEntry>();
        private pd_eject_directions _preferredEjectDirection = pd_eject_directions.PD_EJECT_DIRECTION_BACK;

        public ScanCompletedEventArgs(bool allValid)
        {
            _allValid = allValid;
        }

        /// <summary>
        /// Returns false if no eject choice is signaled within the given milliseconds. Once
        /// signaled, the event stays set, so later calls return true at once.
        /// </summary>
        public bool WaitForEject(int milliseconds)
        {
            return _ejectEvent.WaitOne(milliseconds);
        }

        public pd_eject_directions PreferredEjectDirection => _preferredEjectDirection;
        public IEnumerable<ImprintEntry> ImprintEntries => _imprintEntries;

        public void Dispose()
        {
            _ejectEvent.Dispose();
        }

        public bool AllValid => _allValid;

        public void EjectFront()
        {
            _preferredEjectDirection = pd_eject_directions.PD_EJECT_DIRECTION_FRONT_HOLD;
            _ejectEvent.Set();
        }

        public void EjectBack()
        {
            _preferredEjectDirection = pd_eject_directions.PD_EJECT_DIRECTION_BACK;
            _ejectEvent.Set();
        }

        public void Imprint(ImprintEntry entry)
        {
            _imprintEntries.Add(entry);
        }

    }
}

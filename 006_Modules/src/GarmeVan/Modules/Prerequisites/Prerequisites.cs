/*
 * Evaluates a fixed pair of prerequisite checks once, at construction, and exposes them as an
 * array together with a flag that is true when any check is unfulfilled. One check tests whether
 * the current Windows identity is in the Administrator role; the other asks the service through
 * the message client whether its driver is active. The results are never refreshed afterwards.
 */
using JsonRPC;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Contracts.Prerequisites;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace GarmeVan.Modules.Prerequisites
{
    public class Prerequisites : IPrerequisites
    {
        private readonly MessageClient _serviceWorkerClient;
        private Prerequisite[] _prerequisites;
        public Prerequisites(MessageClient serviceMessageClient)
        {
            _serviceWorkerClient = serviceMessageClient;

            InitializeChecks();
        }

        /// <summary>
        /// All is assigned in the constructor, so it is not null here; an unfulfilled check such as
        /// running elevated makes this true.
        /// </summary>
        public bool HasUnfullfilledPrerequisites => All.Any(a => !a.IsFullfilled);

        public Prerequisite[] All
        {
            get => _prerequisites;
            private set => _prerequisites = value;
        }

        private void InitializeChecks()
        {
            List<Prerequisite> prerequisites = new List<Prerequisite>();

            ValidateIsAdmin(prerequisites);
            ValidateIsServiceDriverActive(prerequisites);
            All = prerequisites.ToArray();
        }

        private void ValidateIsAdmin(List<Prerequisite> prerequisites)
        {
            // IsFullfilled below is the negation: a process running as administrator reports this
            // prerequisite as unfulfilled.
            var isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            prerequisites.Add(new Prerequisite
            {
                Id = "IsAdmin",
                IsFullfilled = !isAdmin,
                TitleStringId = "PREREQUISITE_IS_ADMIN_TITLE",
                FailureDescriptionStringId = "PREREQUISITE_IS_ADMIN_DESCRIPTION"
            });
        }

        private bool ValidateIsServiceDriverActive(List<Prerequisite> prerequisites)
        {
            // Construction depends on this remote call succeeding; the returned flag is not used
            // by InitializeChecks.
            var isRunning = _serviceWorkerClient.GetProxy<IGarmeVanServiceKeyboardDriver>().IsGarmeVanDriverActive;
            prerequisites.Add(new Prerequisite
            {
                Id = "IsGarmeVanInputDriverActive",
                IsFullfilled = isRunning,
                TitleStringId = "PREREQUISITE_IS_DRIVER_ACTIVE_TITLE",
                FailureDescriptionStringId = "PREREQUISITE_IS_DRIVER_ACTIVE_DESCRIPTION"
            });

            return isRunning;
        }
    }
}

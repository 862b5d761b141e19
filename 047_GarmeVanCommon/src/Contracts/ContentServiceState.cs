/*
 * Holds a content service instance's id, start page, readiness and pending-update flags, and
 * untyped options.
 */
using System;

namespace GarmeVan.Common.Contracts
{
    public class ContentServiceState
    {
        public Guid InstanceId { get; set; }

        public string Startpage { get; set; }

        public bool IsReady { get; set; }

        public bool IsUpdatePending { get; set; }

        public object Options { get; set; }
    }
}

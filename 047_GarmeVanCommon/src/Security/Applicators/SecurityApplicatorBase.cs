using GarmeVan.Common.Contracts.Service;

namespace GarmeVan.Common.Security.Applicators
{
    /// <summary>
    /// One category of security changes applied to a user; reports each step through <see cref="Audit"/>.
    /// </summary>
    public abstract class SecurityApplicatorBase
    {
        protected SystemSecurityChanges changes;
        protected ImpersonatedUserAccess user;
        protected int currentProgress;

        public event AuditEventHandler Audit;

        public abstract string Category { get; }

        public abstract int MaxProgress { get; }

        public int CurrentProgress => currentProgress;

        public int MaxProgressOfAllApplicators { get; set; }

        public int CurrentProgressOfAllFinishedApplicators { get; set; }

        /// <summary>Hands the changes and the user in; MaxProgress is known from then on.</summary>
        public void Setup(SystemSecurityChanges changes, ImpersonatedUserAccess user)
        {
            this.changes = changes;
            this.user = user;
            currentProgress = 0;
        }

        public void ApplySettings() => OnApplySettings();

        protected abstract void OnApplySettings();

        protected void FireAudit(string message, AuditType type)
        {
            Audit?.Invoke(new AuditEventArgs
            {
                Category = Category,
                Message = message,
                Type = type,
                CurrentProgress = currentProgress,
                MaxProgress = MaxProgress,
                MaxProgressOfAllApplicators = MaxProgressOfAllApplicators,
                CurrentProgressOfAllFinishedApplicators = CurrentProgressOfAllFinishedApplicators
            });
        }
    }
}

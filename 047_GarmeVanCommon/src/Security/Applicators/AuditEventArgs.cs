/*
 * Audit payload holding a category, a message and a severity, plus progress for the current
 * applicator and totals across all applicators.
 */
namespace GarmeVan.Common.Security.Applicators
{
	public class AuditEventArgs
	{
		public string Category;
		public string Message;
		public AuditType Type;
		public int CurrentProgress;
		public int MaxProgress;
		public int MaxProgressOfAllApplicators;
		public int CurrentProgressOfAllFinishedApplicators;
	}

	public enum AuditType
	{
		Normal,
		Warning,
		Error
	}

	public delegate void AuditEventHandler(AuditEventArgs args);
}

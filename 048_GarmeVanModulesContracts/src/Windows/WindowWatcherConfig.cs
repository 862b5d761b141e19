/*
 * Holds one switch per window event that can trigger a watcher.
 */
namespace GarmeVan.Modules.Contracts.Windows
{
	public class WindowWatcherConfig
	{
		/// <summary>
		/// Only this flag and TriggerOnCreated default to true; every other trigger starts off
		/// false.
		/// </summary>
		public bool TriggerOnWatcherStart = true;

		public bool TriggerOnCreated = true;

		public bool TriggerOnActivated;

		public bool TriggerOnDeactivated;

		public bool TriggerOnDestroyed;

		public bool TriggerOnHidden;

		public bool TriggerOnShowed;

		public bool TriggerOnTitleChanged;

		public bool TriggerOnMovedOrResized;

		public bool TriggerOnIsTaskbarWindowChanged;

		public bool TriggerOnApplicationChanged;

		public bool TriggerOnTagChanged;
	}
}

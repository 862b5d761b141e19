namespace Dralevio.Longinus.Client.Watchdog.Actions
{
	public static class IActionExt
	{
		/// <summary>
		/// Combines the action with another one into an and-composition.
		/// </summary>
		/// <param name="ak_Action">Left-hand-side action</param>
		/// <param name="ak_Other">Right-hand-side action</param>
		/// <returns>And-composition of the two given actions</returns>
		public static IAction And(this IAction ak_Action, IAction ak_Other)
		{
			return new k_AndAction(ak_Action, ak_Other);
		}

		public static IAction Or(this IAction ak_Action, IAction ak_Other)
		{
			return new k_OrAction(ak_Action, ak_Other);
		}

		public static IAction Not(this IAction ak_Action)
		{
			return new k_NotAction(ak_Action);
		}
	}
}

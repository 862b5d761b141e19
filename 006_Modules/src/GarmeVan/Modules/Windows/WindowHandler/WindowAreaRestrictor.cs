/*
 * Keeps visible top-level windows inside the area given by each WindowAreaRestrictionRule, either
 * a named area looked up through IAreas or a fixed raw screen rectangle. HandleAsync applies
 * WindowRestrictor repeatedly until the window's bounds settle. A rule that uses a named area
 * subscribes this handler to that area's AreaChanged event, and a change rechecks all windows. A
 * per-area count makes the subscription happen once per area and removes it when the last rule for
 * that area is removed.
 */
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Windows;
using System;
using System.Drawing;
using System.Threading.Tasks;
using Vanara.PInvoke;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Modules.Windows.WindowHandler
{
	public class WindowAreaRestrictor : WindowHandlerBase<WindowAreaRestrictionRule>, IWindowAreaRestrictor
	{
		#region Fields

		private readonly IAreas areas;

		private readonly ILogger logger;

		#endregion Fields

		#region Constructors

		public WindowAreaRestrictor(IWindows windows, IAreas areas, ILogger logger) : base(windows, WindowHandlerTrigger.All)
		{
			this.logger = logger;
			this.areas = areas;
		}

		/// <summary>
		/// Counts the rules that refer to each named area. An area is subscribed to AreaChanged on
		/// its first count and unsubscribed when its count drops to zero.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<IArea, int> areaChangedHandlerAreaUsageCount = new System.Collections.Generic.Dictionary<IArea, int>();

		protected override bool IsWindowUsable(IWindow window)
		{
			if (!base.IsWindowUsable(window)) return false;
			// Skips windows of one resolved class that have an owner and no area restriction of
			// their own. Beyond that, only visible windows without a parent are handled.
			if (window.Class == StringResolver.GetString(-1889649091) && window.Owner != null && window.AreaRestriction == null) return false;
			if (!window.IsVisible) return false;
			if (window.Parent != null) return false;
			return true;
		}

		protected override void OnAddRule(WindowAreaRestrictionRule rule)
		{
			base.OnAddRule(rule);
			if (rule.AreaRestrictionConfig.WindowAreaMode != WindowAreaMode.UseAreaName) return;
			var area = this.areas.Get(rule.AreaRestrictionConfig.AreaName);
			if (area == null)
			{
				// A rule whose named area cannot be resolved cannot be applied, so it is logged
				// and removed instead of being kept.
				this.logger.Error($"Area for restriction not found; rule will be removed: {rule}", null, LogType.Normal);
				this.RemoveRule(rule);
				return;
			}
			if (this.areaChangedHandlerAreaUsageCount.TryGetValue(area, out var count))
			{
				this.areaChangedHandlerAreaUsageCount[area] = count + 1;
				return;
			}
			this.areaChangedHandlerAreaUsageCount.Add(area, 1);
			area.AreaChanged += this.Area_AreaChanged;
		}

		protected override void OnRemoveRule(WindowAreaRestrictionRule rule)
		{
			base.OnRemoveRule(rule);
			if (rule.AreaRestrictionConfig.WindowAreaMode != WindowAreaMode.UseAreaName) return;
			var area = this.areas.Get(rule.AreaRestrictionConfig.AreaName);
			if (area == null) return;
			// An area with no count was never subscribed, so there is nothing to undo.
			if (!areaChangedHandlerAreaUsageCount.TryGetValue(area, out var count)) return;
			count--;
			if (count == 0)
			{
				areaChangedHandlerAreaUsageCount.Remove(area);
				area.AreaChanged -= Area_AreaChanged;
				return;
			}
			areaChangedHandlerAreaUsageCount[area] = count;
		}

		private void Area_AreaChanged(IArea area)
		{
			AsyncCheckAllWindows();
		}

		#endregion Constructors

		#region Protected Methods

		protected override async Task HandleAsync(IWindow window, WindowAreaRestrictionRule rule)
		{
			if (rule.AreaRestrictionConfig.WindowAreaRestrictMode == WindowAreaRestrictMode.Ignore) return;
			if (rule.AreaRestrictionConfig.AllowMinimizing && window.IsMinimized) return;
			var area = rule.AreaRestrictionConfig.WindowAreaMode == WindowAreaMode.UseAreaName ? areas.Get(rule.AreaRestrictionConfig.AreaName) : null;
			// Falls back to the rule's raw screen rectangle when the rule is not name-based or the
			// named area no longer resolves.
			var areaBounds = area?.Bounds ?? rule.AreaRestrictionConfig.RawArea.ScreenRect;

			// Starts as an empty rectangle, so the first changed result counts as new unless it is
			// itself empty.
			System.Drawing.Rectangle lastWindowBounds = new System.Drawing.Rectangle();
			var tries = 0;
			// Each pass applies the restriction. New bounds reset tries and recheck after 100 ms,
			// while bounds equal to the previous result add one try and wait 500 ms. For example,
			// results A, A, A, A give tries 0, 1, 2, 3, so four applications end the loop. A pass
			// reporting no change, or a window that is no longer usable, ends it at once.
			while (tries < 3 && IsWindowUsable(window))
			{
				var delay = 500u;
				if (WindowRestrictor.ApplyRestrictionToWindow(this.logger, window, rule, area, (System.Drawing.Rectangle)areaBounds, out var resultWindowBounds)
				    == WindowAreaRestrictionResult.SizeOrPositionChanged)
				{
					if (lastWindowBounds != resultWindowBounds)
					{
						tries = 0;
						delay = 100u;
					}
					else
					{
						tries++;
					}
					lastWindowBounds = resultWindowBounds;
					//After applying the restriction, we have to wait again until the restriction
					// is really applied (some windows do not refresh instantly)
					await Task.Delay(TimeSpan.FromMilliseconds(delay)).ConfigureAwait(false);
				}
				else
				{
					//If there is no need for restriction change, we can exit our loop
					break;
				}
			}
		}

		#endregion Protected Methods
	}
}

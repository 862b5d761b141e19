/*
 * Decides whether a URL is blocked by matching it against filters built from the web-filter
 * configuration, and uses BlockUnknownUrls when no filter applies. Initialize rebuilds the filter
 * list under the shared lock and sets per-user rights. MustBlockUrl and FireUrlBlocked then look
 * up the first matching filter through the base class. FireUrlBlocked logs the URL, may show a
 * dialog and raises UrlBlocked. Each filter set is registered with the message handler when
 * created and unregistered when removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Contracts.Users;
using GarmeVan.Modules.Contracts.WebFilter;
using DryIoc;
using JsonRPC;

namespace GarmeVan.Modules.WebFilter
{
	
	public class UrlBlocker : UrlFilterHandlerWithFilterSetSupportBase<UrlBlockFilter, IUrlBlockSet>, IUrlBlocker, IUrlFilterHandlerWithFilterSetSupport<UrlBlockFilter, IUrlBlockSet>, IUrlFilterHandler<UrlBlockFilter>, IGarmeVanModule, IDisposable
	{
		readonly IMessageHandler messageHandler;

		readonly IEnvironment environment;

		readonly UrlFilterConfig config;

		readonly GarmeVan.Modules.Contracts.Logger.ILogger logger;

		readonly IDialogs dialogs;

		/// <summary>
		/// Resolved from the container on first Value access, not in the constructor; that
		/// resolution throws if no browser helper is registered.
		/// </summary>
		readonly Lazy<GarmeVan.Modules.Contracts.Browsers.IBrowserHelper> browserHelper;

		readonly IUsers users;

		
		public UrlBlocker(IMessageHandler messageHandler, IEnvironment environment, GarmeVanConfig config, GarmeVan.Modules.Contracts.Logger.ILogger logger, IDialogs dialogs, IContainer container, IUsers users)
		{
			this.messageHandler = messageHandler;
			this.environment = environment;
			this.config = config.WebFilter.UrlFilter;
			this.logger = logger;
			this.dialogs = dialogs;
			this.users = users;
			browserHelper = new Lazy<GarmeVan.Modules.Contracts.Browsers.IBrowserHelper>(() => container.Resolve<GarmeVan.Modules.Contracts.Browsers.IBrowserHelper>(IfUnresolved.Throw));
		}

		public void Dispose()
		{
		}

		
		public event UrlBlockedEventHandler UrlBlocked;


		public bool MustBlockUrl(string url)
		{
			// A null filter means the URL was empty, could not be parsed, was a javascript URL or
			// matched nothing; in each of these cases BlockUnknownUrls decides.
			return GetFilterForUrl(url)?.Block ?? BlockUnknownUrls;
		}

		public bool BlockUnknownUrls { get; set; }

		public void FireUrlBlocked(string url, bool wasFrame, string frameName, ITab tab)
		{
			UrlBlockFilter filter = GetFilterForUrl(url);
			var shortenedForLog = browserHelper.Value.RemovePrivacyDataFromUrlWhenNeeded(url);
			logger.Warn("Blocked URL: " + shortenedForLog, "Modules", LogType.Browsing, !string.IsNullOrEmpty(frameName) ? new Dictionary<string, string>
			{
				{
					"frame_name",
					frameName
				}
			} : null);
			if (config.ShowBlockDialog)
			{
				dialogs.ShowForbidden(browserHelper.Value.GetShortenedUrl(url, 100), "");
			}
			// The handler is copied to a local before the null check so an unsubscribe on another
			// thread cannot null it mid-call; filter is null when nothing matched.
			UrlBlockedEventHandler uRLBlockedEventHandler = this.UrlBlocked;
			uRLBlockedEventHandler?.Invoke(url, wasFrame, filter, frameName, tab);
		}

		protected override IUrlBlockSet OnCreateFilterSet()
		{
			UrlBlockSet urlBlockSet = new UrlBlockSet(environment);
			messageHandler.RegisterInstance(urlBlockSet);
			return urlBlockSet;
		}

		protected override void OnDestroyFilterSet(IUrlBlockSet filterSet)
		{
			messageHandler.UnregisterInstance(filterSet);
		}

		protected override bool CanFilter(Uri uri)
		{
			// Javascript URLs, and view-source URLs of the one host named here, skip the filter
			// list; every other URI is filtered.
			if (!(uri.Scheme == "view-source") || !(uri.Host == "site-information.trial.eguide.local"))
			{
				return uri.Scheme != "javascript";
			}
			return false;
		}

		/// <summary>
		/// For javascript the result is null, so MustBlockUrl falls back to BlockUnknownUrls; the
		/// view-source case gets a synthetic allowing filter.
		/// </summary>
		protected override UrlBlockFilter GenerateWillNotFilterResult(Uri uri)
		{
			if (uri.Scheme == "javascript")
			{
				return null;
			}
			return new UrlBlockFilter
			{
				Block = false,
				Filter = new GarmeVan.Configuration.UrlFilter
				{
					Url = "<.*>"
				}
			};
		}

		protected override string ExpandValue(string value)
		{
			return environment?.Expand(value) ?? value;
		}

		
		public override UrlBlockFilter GetFilterForUrl(Uri uri)
		{
			// This check runs before the list lookup, so a file URI naming an existing directory
			// is blocked whatever the configured filters say.
			if (uri.IsFile && Directory.Exists(uri.LocalPath))
			{
				return new UrlBlockFilter
				{
					Filter = new GarmeVan.Configuration.UrlFilter
					{
						Url = uri.ToString()
					},
					Block = true
				};
			}
			return base.GetFilterForUrl(uri);
		}

		
		protected override void OnSortFilters(List<UrlBlockFilter> filters)
		{
			// Higher priority comes first; at equal priority false sorts before true, so if a
			// grant and a deny of priority 5 both match, the first-match lookup returns the grant.
			filters.Sort(delegate (UrlBlockFilter a, UrlBlockFilter b)
			{
				int result = b.Priority.CompareTo(a.Priority);
				return result != 0 ? result : a.Block.CompareTo(b.Block);
			});
		}

		
		public void Initialize()
		{
			lock (syncRoot)
			{
				// Clearing first makes repeated calls rebuild the list; ClearFilters and
				// AddFilters enter syncRoot again, which Monitor allows on the same thread.
				ClearFilters();
				// When disabled no filters are added and unknown URLs are allowed, so only the
				// directory check in GetFilterForUrl can block.
				if (!config.Enabled)
				{
					BlockUnknownUrls = false;
					IsInitialized = true;
					return;
				}
				BlockUnknownUrls = config.DefaultBehavior == FilterBehavior.RestrictedBrowsing;
				// Users may bypass filtering only when the default is unrestricted and
				// authentication is on; every user's flag is reset on each call.
				bool allowUnfiltered = config.DefaultBehavior == FilterBehavior.Unrestricted && config.Authentication;
				foreach (GarmeVan.Modules.Contracts.Users.IUser user in users.All)
				{
					user.Rights.AllowUnfilteredUrls = allowUnfiltered;
				}
				IEnumerable<UrlBlockFilter> granted = from f in config.GrantedUrls
					select new UrlBlockFilter
					{
						Block = false,
						NeedsAuthorizedUser = false,
						Filter = f
					};
				IEnumerable<UrlBlockFilter> denied = from f in config.DeniedUrls
					select new UrlBlockFilter
					{
						Block = true,
						NeedsAuthorizedUser = false,
						Filter = f
					};
				// These filters block the URL for everyone and add it to the allowed list of each
				// named user, skipping unknown names. Select is lazy, so rights change only when
				// AddRange below enumerates it.
				IEnumerable<UrlBlockFilter> grantedForUsers = config.GrantedForUsersUrls.Select(delegate(UrlFilterUserUrlConfig f)
					{
						UrlBlockFilter urlBlockFilter = new UrlBlockFilter
						{
							Block = true,
							NeedsAuthorizedUser = true,
							Filter = new GarmeVan.Configuration.UrlFilter
							{
								Url = f.Url
							}
						};
						string[] userNames = f.Users;
						foreach (string userName in userNames)
						{
							users.FindUserByName(userName)?.Rights.AddAllowedUrlFilter(urlBlockFilter.Filter);
						}
						return urlBlockFilter;
					});
				List<UrlBlockFilter> list = new List<UrlBlockFilter>();
				list.AddRange(granted);
				list.AddRange(denied);
				list.AddRange(grantedForUsers);
				// One invalid entry throws ArgumentException, which leaves the list empty and
				// IsInitialized not set by this call.
				AddFilters(list.ToArray());
				IsInitialized = true;
			}
		}

	
		public Task InitializeAsync()
		{
			return Task.Run(delegate
			{
				Initialize();
			});
		}

		public bool IsInitialized { get; private set; }
	}
}

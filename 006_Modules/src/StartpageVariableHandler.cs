/*
 * Supplies values for the PRODUCTKEY, REQUESTSIGNIN and INSTANCE variables from the content
 * service's start page URL. The server URL and instance name are parsed on first need and parsed
 * again whenever the content service raises StateChanged. The service is resolved from the
 * container lazily and subscribed to only once. An unparsable start page caches an empty server
 * URL, which makes every variable return null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DryIoc;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Environment;

internal sealed class StartpageVariableHandler : DictionaryVariableHandler
	{
		public StartpageVariableHandler(Container container)
		{
			this.container = container;
			Initialize(new Dictionary<string, Func<string, JToken>>
			{
				{
					"PRODUCTKEY",
					delegate(string Key)
					{
						if (string.IsNullOrEmpty(Key))
						{
							return null;
						}
						if (string.IsNullOrEmpty(GetServerUrl()))
						{
							return null;
						}
						return string.Concat(new string[]
						{
							GetServerUrl(),
							"/registerproductkey2.aspx?key=",
							Key,
							"&instance=",
							instanceName
						});
					}
				},
				{
					"REQUESTSIGNIN",
					new Func<string, JToken>(GetRequestSignIn)
				},
				{
					"INSTANCE",
					new Func<string, JToken>(GetInstance)
				}
			}, false);
		}

		private IContentService GetContentService()
		{
			IContentService result;
			lock (syncRoot)
			{
				IContentService contentService = cachedContentService;
				if (contentService == null)
				{
					IContentService resolvedContentService = container.Resolve<IContentService>(IfUnresolved.Throw);
					resolvedContentService.StateChanged += new EventHandler<EventArgs>(OnContentServiceStateChanged);
					cachedContentService = resolvedContentService;
				}
				result = cachedContentService;
			}
			return result;
		}

		private void OnContentServiceStateChanged(object sender, EventArgs e)
		{
			lock (syncRoot)
			{
				// Runs under the same lock as the readers, so serverUrl and instanceName are
				// updated together.
				UpdateServerInfo();
			}
		}

		private string GetServerUrl()
		{
			string result;
			lock (syncRoot)
			{
				if (serverUrl == null)
				{
					UpdateServerInfo();
				}
				result = serverUrl;
			}
			return result;
		}

		private void UpdateServerInfo()
		{
			Uri uri;
			if (Uri.TryCreate(GetContentService().State?.Startpage, UriKind.Absolute, out uri))
			{
				// Skips the nine-character "/GarmeVan" marker plus one more character, so the path
				// /GarmeVan/abc gives abc; if the marker is absent, IndexOf returns -1 and the
				// substring starts at index 9.
				instanceName = uri.LocalPath.Substring(uri.LocalPath.IndexOf("/GarmeVan", StringComparison.InvariantCultureIgnoreCase) + 10);
				serverUrl = uri.GetLeftPart(UriPartial.Authority);
				return;
			}
			// Empty rather than null marks the URL as resolved, so GetServerUrl stops parsing
			// again until the next state change; instanceName keeps its old value.
			serverUrl = string.Empty;
		}

		private JToken GetRequestSignIn(string key)
		{
			JToken result;
			if (!string.IsNullOrEmpty(GetServerUrl()))
			{
				result = GetServerUrl();
			}
			else
			{
				result = null;
			}
			return result;
		}

		private JToken GetInstance(string key)
		{
			JToken result;
			if (!string.IsNullOrEmpty(GetServerUrl()))
			{
				result = instanceName;
			}
			else
			{
				result = null;
			}
			return result;
		}

		private readonly Container container;

		private IContentService cachedContentService;

		private readonly object syncRoot = new object();

		private string serverUrl;

		private string instanceName;
	}

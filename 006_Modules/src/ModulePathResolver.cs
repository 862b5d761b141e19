/*
 * Resolves a module path once and caches it under one lock: the provider delegate runs on the
 * first GetModulePath call, and an empty result is stored as null. ResolveAsync caches a single
 * task, which runs the fallback delegate on the thread pool only when the provider gave null with
 * status 5.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

internal sealed class ModulePathResolver
	{
		public ModulePathResolver(ModulePathProvider pathProvider, Func<string> fallbackResolver)
		{
			this.pathProvider = pathProvider;
			this.fallbackResolver = fallbackResolver;
		}

		public string GetModulePath()
		{
			string result;
			lock (syncRoot)
			{
				if (!isResolved)
				{
					isResolved = true;
					modulePath = pathProvider(out status);
					if (string.IsNullOrEmpty(modulePath))
					{
						modulePath = null;
					}
				}
				result = modulePath;
			}
			return result;
		}

		public Task<string> ResolveAsync()
		{
			Task<string> result;
			lock (syncRoot)
			{
				if (resolveTask != null)
				{
					result = resolveTask;
				}
				else
				{
					string modulePath = GetModulePath();
					// Caching the task makes every later call return this same task, so the
					// fallback runs at most once per instance.
					resolveTask = ((modulePath != null || status != 5 || fallbackResolver == null) ? Task.FromResult<string>(modulePath) : ResolveWithFallbackAsync());
					result = resolveTask;
				}
			}
			return result;
		}

		private async Task<string> ResolveWithFallbackAsync()
		{
			string result;
			await fallbackLimiter.WaitAsync().ConfigureAwait(false);
			try
			{
				string resolvedPath = await Task.Run<string>(fallbackResolver).ConfigureAwait(false);
				lock (syncRoot)
				{
					modulePath = (string.IsNullOrEmpty(resolvedPath) ? null : resolvedPath);
					result = modulePath;
				}
			}
			catch
			{
				// A throwing fallback yields null and leaves modulePath unchanged.
				result = null;
			}
			finally
			{
				fallbackLimiter.Release();
			}
			return result;
		}

		private readonly object syncRoot = new object();

		/// <summary>
		/// Static, so at most two fallbacks run at once across all instances.
		/// </summary>
		private static readonly SemaphoreSlim fallbackLimiter = new SemaphoreSlim(2);

		private readonly ModulePathProvider pathProvider;

		private readonly Func<string> fallbackResolver;

		private string modulePath;

		private bool isResolved;

		private int status;

		private Task<string> resolveTask;

		internal delegate string ModulePathProvider(out int status);
	}

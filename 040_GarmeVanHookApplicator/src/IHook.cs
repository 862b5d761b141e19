using System;

namespace GarmeVan.HookApplicator
{
	public interface IHook<THookConfiguration> : IDisposable
	{
		bool IsOperational { get; }

		IDisposable BeginEditConfiguration(out THookConfiguration configuration);
	}
}

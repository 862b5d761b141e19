using System;
using System.IO;

namespace GarmeVan.HookApplicator
{
	public interface IHookConfiguration : IDisposable
	{
		IDisposable Lock();

		void Write(BinaryWriter writer);

		int NativeStructureSize { get; }

		event ConfigurationChangedEventHandler ConfigurationChanged;
	}
}

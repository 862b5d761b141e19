/*
 * Requests speech for a UI Automation element in a given mode and settles the request through
 * Complete: an array of commands on success, null on rejection.
 */
using System;
using System.Threading.Tasks;
using GarmeVan.ScreenReader;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Speech;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.UIAutomation;

internal sealed class SpeakElementRequest : DefaultableEventRequest<SpeakCommand[]>, IAsyncElementSpeakEventRequestArgs, IAsyncEventRequestArgs, JsonRPC.IRPCLifeTimeAwareInstance, JsonRPC.IRPCInstance, IDisposable, JsonRPC.IConnectionDependentResource
{
	private readonly UIAutomationElement element;

	private readonly SpeakMode speakMode;

	internal SpeakElementRequest(UIAutomationElement element, SpeakMode speakMode, JsonRPC.IRPCCancellationTokenSource cancellationTokenSource)
		: base(cancellationTokenSource)
	{
		this.element = element;
		this.speakMode = speakMode;
	}

	public UIAutomationElement Element
	{
		get
		{
			return element;
		}
	}

	public SpeakMode SpeakMode
	{
		get
		{
			return speakMode;
		}
	}

	public void Resolve(SpeakCommand[] commands = null)
	{
		// Null becomes an empty array, so Complete receives null only for a rejection.
		Complete(commands ?? Array.Empty<SpeakCommand>());
	}

	public void Reject()
	{
		Complete(null);
	}

	public async Task Use(Func<IAsyncElementSpeakEventRequestArgs, Task<SpeakCommand[]>> caller)
	{
		try
		{
			SpeakCommand[] result = await caller(this);
			// Rejected is matched by array reference, and a null result resolves as empty.
			if (result == SpeakCommand.Rejected)
			{
				Reject();
			}
			else
			{
				Resolve(result);
			}
		}
		catch
		{
			// Any exception from the caller, cancellation included, rejects the request instead of
			// propagating.
			Reject();
		}
	}
}

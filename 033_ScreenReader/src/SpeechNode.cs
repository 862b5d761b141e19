/*
 * Pairs one speech generator with a delegate that runs it, and keeps the last result so callers
 * can test HasResult or HasTextResult before deciding what else to generate. Generate hands the
 * caller's settings transform s.Clone() instead of s, and the extension class turns a fixed
 * settings object into such a transform.
 */
using System;
using System.Linq;
using GarmeVan.ScreenReader.Speech.SpeakCommands;

internal sealed class SpeechNode
{
	public SpeechNode(SpeechGenerator a_g, Func<Func<SpeechGenerator.Settings, SpeechGenerator.Settings>, SpeechGenerator.Result> a_fnGenerate)
	{
		this.generator = a_g;
		this.generate = a_fnGenerate;
	}

	public void Generate(Func<SpeechGenerator.Settings, SpeechGenerator.Settings> a_fnSettings)
	{
		if (a_fnSettings == null)
		{
			// A null transform becomes identity, so the delegate receives the cloned settings
			// unchanged.
			a_fnSettings = s => s;
		}
		this.result = this.generate(s => a_fnSettings(s.Clone()));
	}


	public void SetResult(params SpeakCommand[] a_commands)
	{
		this.result = new SpeechGenerator.Result(this.generator, a_commands);
	}

	public void SetResult(SpeechGenerator.Result a_r)
	{
		this.result = a_r;
	}

	public void Reset()
	{
		this.result = null;
	}

	public bool EqualTextCommands(SpeechNode a_other)
	{
		return this.result.EqualTextCommands(a_other.result);
	}

	public SpeechGenerator.Result Result
	{
		get
		{
			return this.result;
		}
	}

	public bool HasResult
	{
		get
		{
			// True only when a result exists and it has commands; an empty result counts as none.
			return this.result != null && this.result.HasCommands;
		}
	}

	public bool HasTextResult
	{
		get
		{
			if (this.HasResult)
			{
				// Counts as text only for a SayText command with a text extraction or non-blank
				// text; for example, a SayText with text "  " and no extraction does not count.
				return this.Commands.Any(c => c.Type == SpeakCommandType.SayText && (c.GetTextExtraction() != null || !string.IsNullOrWhiteSpace(c.Text)));
			}
			return false;
		}
	}

	public SpeakCommand[] Commands
	{
		get
		{
			// Never returns null: no result, or a result without commands, yields an empty array.
			return this.result?.Commands ?? Array.Empty<SpeakCommand>();
		}
	}

	public SpeechGenerator Generator
	{
		get
		{
			return this.generator;
		}
	}

	private readonly Func<Func<SpeechGenerator.Settings, SpeechGenerator.Settings>, SpeechGenerator.Result> generate;

	private readonly SpeechGenerator generator;

	private SpeechGenerator.Result result;
}

internal static class SpeechNodeGenerate
{
	// An extension, so that Generate(null) binds to the instance overload, which handles null.
	public static void Generate(this SpeechNode node, SpeechGenerator.Settings a_s = null)
	{
		// The transform ignores the settings it receives and returns a_s, so a null a_s makes it
		// return null.
		node.Generate(s => a_s);
	}
}

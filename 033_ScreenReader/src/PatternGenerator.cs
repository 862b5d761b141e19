/*
 * Property speech generator tied to one automation control pattern. It adds the pattern id and the
 * pattern's availability property to what the base generator requests. Generate reads that
 * availability flag from the element and returns an empty result when it is false; otherwise it
 * defers to the base property generation. GeneratorSettings carries the pattern id and the
 * availability property id alongside the base property settings.
 */
using System.Linq;
using GarmeVan.ScreenReader.Speech.Generators;
using GarmeVan.UIAutomation.Enums;

internal class PatternGenerator<T> : PropertySpeechGenerator<T>, IPatternSpeechGenerator
{
	public PatternGenerator(PatternGenerator<T>.GeneratorSettings a_gs) : base(a_gs)
	{
		this.settings = a_gs;
	}

	public PatternIds PatternId
	{
		get
		{
			return this.settings.PatternId;
		}
	}

	public override PropertyIds[] NeededProperties
	{
		get
		{
			// Appends to the base list rather than replacing it, so base requirements stay
			// requested; the availability property must be fetched here because Generate reads it.
			return base.NeededProperties.Concat(new PropertyIds[] { PropertyId, this.settings.IsPatternAvailablePropertyId }).ToArray<PropertyIds>();
		}
	}

	public override PatternIds[] NeededPatterns
	{
		get
		{
			return base.NeededPatterns.Concat(new PatternIds[] { PatternId }).ToArray<PatternIds>();
		}
	}

	public override Result Generate(Settings a_s)
	{
		if (!a_s.Element.Properties.From<bool>(this.settings.IsPatternAvailablePropertyId).Value)
		{
			return Result.Empty;
		}
		return base.Generate(a_s);
	}

	private readonly PatternGenerator<T>.GeneratorSettings settings;

	public sealed class GeneratorSettings : PropertySpeechGenerator<T>.PropertyGeneratorSettings
	{
		public GeneratorSettings(PatternIds a_pi, PropertyIds a_piIsPatternAvailablePropertyId, PropertyIds a_piTextGenericPropertyId, ElementHandler<T> a_sctNew = null) : base(a_piTextGenericPropertyId, a_sctNew)
		{
			this.PatternId = a_pi;
			this.IsPatternAvailablePropertyId = a_piIsPatternAvailablePropertyId;
		}

		public readonly PatternIds PatternId;

		public readonly PropertyIds IsPatternAvailablePropertyId;
	}
}

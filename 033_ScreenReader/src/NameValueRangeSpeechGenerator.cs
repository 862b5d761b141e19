/*
 * Speech generator for spinner controls that generates name, value, range value and control type,
 * with no conditions, and returns them in that order as a completed task. It also reports the
 * properties whose changes it watches: name, value and range value.
 */
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Speech.SpeechControlTypes;
using GarmeVan.UIAutomation.Enums;

internal sealed class NameValueRangeSpeechGenerator : ControlTypeWatcher
{
	/// <summary>
	/// Returned by WatchableProperties; two ids come from the shared generators, and the range
	/// value id is given directly.
	/// </summary>
	private readonly PropertyIds[] watchableProperties = new PropertyIds[]
	{
		SpeechGenerators.NameProperty.PropertyId,
		SpeechGenerators.ValuePattern.PropertyId,
		PropertyIds.RangeValueValue
	};

	/// <summary>
	/// Passes Spinner as the control type to the base watcher.
	/// </summary>
	public NameValueRangeSpeechGenerator() : base(ControlTypes.Spinner)
	{
	}

	public override PropertyIds[] WatchableProperties
	{
		get
		{
			return this.watchableProperties;
		}
	}

	protected override Task<SpeechNode[]> CollectResultsAsync(SpeechControlTypeGenerateSettings a_sgs, SpeechGenerator.Settings a_s)
	{
		SpeechNode name = SpeechGenerators.NameProperty.Lazy(a_s);
		SpeechNode controlType = SpeechGenerators.ControlTypesProperty.Lazy(a_s);
		SpeechNode value = SpeechGenerators.ValuePattern.Lazy(a_s);
		SpeechNode rangeValue = SpeechGenerators.RangeValuePattern.Lazy(a_s);
		name.Generate();
		value.Generate();
		rangeValue.Generate();
		controlType.Generate();
		return Task.FromResult<SpeechNode[]>(new SpeechNode[] { name, value, rangeValue, controlType });
	}
}

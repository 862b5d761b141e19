/*
 * Names one locale and lists its translation entries as an array.
 */
namespace GarmeVan.Configuration;

public class LocaleConfiguration
{
	public string Name { get; set; }

	public TranslationConfiguration[] Translations { get; set; }
}

/*
 * Holds one suggestion entry: its value, its kind and an integer relevance used to rank it.
 */
namespace GarmeVan.Modules.Contracts.Browsers
{
	public class Suggestion
	{
		public int Relevance
		{
			get;
			set;
		}

		public SuggestionType Type
		{
			get;
			set;
		}

		public string Value
		{
			get;
			set;
		}
	}
}

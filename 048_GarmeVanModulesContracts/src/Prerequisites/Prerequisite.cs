namespace GarmeVan.Modules.Contracts.Prerequisites
{
    // Describes a single prerequisite.
    public class Prerequisite
    {
        public bool		IsFullfilled;           // Set to true, if this prerequisite is fullfilled.
        public string	Id;                     // Id of this prerequisite.
        public string	TitleStringId;          // String Id for the title.
        public string	FailureDescriptionStringId;         // String Id for the failure description.
    }
}

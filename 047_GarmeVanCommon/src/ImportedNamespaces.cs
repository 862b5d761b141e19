// Namespaces the files import that hold nothing of their own in this part.
namespace GarmeVan.Common.LM
{
}

namespace GarmeVan.Common.Code.GarmeVan.Core
{
}

// Namespaces of the DORRATEC framework that files name in a using directive only.
namespace DORRATECCore
{
}

namespace DORRATECUtilities
{
}

namespace DORRATECNodeSystem
{
}

namespace DORRATECInternal
{
}

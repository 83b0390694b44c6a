// Files name these namespaces in using directives; they hold no types of their own.
namespace DorroZa.Common.Collections.Immutable
{
}

namespace DorroZa.Common.Diagnostics
{
}

namespace DorroZa.Common.Enums
{
}

namespace DorroZa.Common.Extensions
{
}

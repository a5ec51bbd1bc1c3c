// Stand-in for the CRM host's SDK: namespaces that the add-on imports but takes no type from.
// A using of a namespace holding no type fails to compile, so each holds one empty class.
namespace Act.UI.Controls { internal class Placeholder { } }
namespace Act.UI.Dialogs { internal class Placeholder { } }
namespace Act.Shared.Collections { internal class Placeholder { } }
namespace Act.Framework.Filters { internal class Placeholder { } }
namespace Act.Framework.ActQL { internal class Placeholder { } }
namespace Act.Framework.Utilities { internal class Placeholder { } }

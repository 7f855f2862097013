// Build scaffolding, not a feature: Common/OrdCommon*.cs and Common/CommonucationCenter.cs are not in
// the build yet (see README). Initializer names both types, so they stand here, empty, until those files
// come in; then this file goes.
namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
    }

    public class CommonucationCenter
    {
    }
}

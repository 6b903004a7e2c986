/*
 * Names of the trace sources for schema management, the template model and the user model.
 */
namespace Lorvivo.XmlDataEntry.Tracing.Lib
{
    public static class TraceSources
    {
        public const string SchemaManagerSource = "SchemaManager";
        public const string TemplateModelSource = "TemplateModel";
        public const string UserModelSource = "UserModel";
    }
}

/*
 * Holds a schema and table name and renders them either bracket-escaped for T-SQL text or plain
 * for display.
 */
namespace Valnenix.Data
{
    /// <summary>A schema-qualified table name.</summary>
    public class TableName
    {
        public TableName(string schema, string name)
        {
            Schema = schema;
            Name = name;
        }

        public string Schema { get; private set; }
        public string Name { get; private set; }

        /// <summary>"[schema].[name]", with closing brackets inside the parts doubled.</summary>
        public string EscapedFullNameWithBrackets
        {
            // Schema and Name must be non-null here; for example "dbo" and "a]b" give
            // "[dbo].[a]]b]".
            get { return "[" + Schema.Replace("]", "]]") + "].[" + Name.Replace("]", "]]") + "]"; }
        }

        public override string ToString()
        {
            // Unescaped, so "a]b" stays as is; TableDependencyComparer compares tables by this
            // text.
            return Schema + "." + Name;
        }
    }
}

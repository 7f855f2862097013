using System;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Models.CSharp
{
    /// <summary>Names the database column a model property is stored in.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DBColumnAttribute : Attribute
    {
        public string Name { get; }

        public DBColumnAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>Builds the SET list of an UPDATE from a model's DBColumn properties.</summary>
    public static class SqlBuilderExtensions
    {
        /// <summary>
        /// Appends ", COLUMN = value" for the property of <paramref name="model"/> named
        /// <paramref name="property"/>; a property without a DBColumn adds nothing.
        /// </summary>
        public static StringBuilder UpdateDB(this StringBuilder sql, object model, string property, object value)
        {
            var column = model?.GetType().GetProperty(property)?.GetCustomAttribute<DBColumnAttribute>()?.Name;
            if (column != null)
                sql.AppendLine($", {column} = {ToSqlLiteral(value)}");
            return sql;
        }

        static string ToSqlLiteral(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case bool b:
                    return b ? "'1'" : "'0'";
                case System.Enum e:
                    return Convert.ToInt32(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case string s:
                    return "N'" + s.Replace("'", "''") + "'";
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return "N'" + value.ToString().Replace("'", "''") + "'";
            }
        }
    }
}

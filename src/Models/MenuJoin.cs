using Models.Enum;

namespace Models
{
    /// <summary>A table joined into the settings menu query: columns to select, join and criteria (A{n} is its alias).</summary>
    public class MenuJoin
    {
        public string[] SelectColumns { get; set; }
        public string tableJoin { get; set; }
        public JoinType joinType { get; set; }
        /// <summary>[0]: column of the joined table, [1]: column it equals.</summary>
        public string[] JoinColumns { get; set; }
        public string Criteria { get; set; }
    }
}

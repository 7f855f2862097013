/*
 * Shared repository helpers: an initialization check that throws before database work, and quote
 * doubling for SQL string literals.
 */
using POPsAPI.Exceptions;

namespace POPsAPI.Repositories
{
    public class BaseRepository
    {
        internal static void OnMethodCalled()
        {
            if (!Initializer.Initialized || !Initializer.CanAccessDatabase)
            {
                throw new NotInitallizedException("API does not iniallized.");
            }
        }

        protected static string EscapeSql(object value)
        {
            // Null stays null, and it's becomes it''s.
            return value?.ToString()?.Replace("'", "''");
        }
    }
}

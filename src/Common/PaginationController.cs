/*
 * Declares PaginationController, a public class with no members.
 */
namespace POPsAPI.Common
{
    public class PaginationController
    {
    }
}

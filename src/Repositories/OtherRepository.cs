/*
 * Subclasses BaseRepository without adding members, exposing only an empty public constructor.
 */
using POPsAPI.Repositories;
namespace POPsAPI.Repositories
{
    public class OtherRepository : BaseRepository
    {
        public  OtherRepository() {}
    }
}

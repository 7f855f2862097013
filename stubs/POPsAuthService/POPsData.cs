// Stands in for the maker's POPsAuthService models: the data a licence-server request carries.
namespace POPsAuthService.Models
{
    public class POPsData
    {
        public string productKey { get; set; }
    }
}

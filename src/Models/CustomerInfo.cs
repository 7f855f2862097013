/*
 * Carries a customer's last name, first name and phone, unvalidated.
 */
namespace Models
{
    public class CustomerInfo
    {
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Phone { get; set; }
    }
}

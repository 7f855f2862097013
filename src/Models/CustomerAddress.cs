/*
 * A customer's address record holding its codes, the address parts and a Hide value, filled either
 * property by property after the empty constructor or all at once through the full one.
 */
namespace Models
{
    public class CustomerAddress
    {
        public string Address_Code { get; set; }
        public string Customer_Code { get; set; }
        public string Address { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        /// <summary>
        /// Hide is an int, not a bool, and no range is enforced.
        /// </summary>
        public int Hide { get; set; }

        public CustomerAddress()
        {
        }

        /// <summary>
        /// Arguments map in order onto the properties, and none is checked for null.
        /// </summary>
        public CustomerAddress(string addressCode, string customerCode, string address, string street, string city, string state, string zip, int hide)
        {
            Address_Code = addressCode;
            Customer_Code = customerCode;
            Address = address;
            Street = street;
            City = city;
            State = state;
            Zip = zip;
            Hide = hide;
        }
    }
}

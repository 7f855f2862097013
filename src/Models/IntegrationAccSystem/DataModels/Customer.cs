namespace Models.IntegrationAccSystem.DataModels
{
    /// <summary>A POS customer (CUSTOMER row) as sent to the accounting system; the code is its name there.</summary>
    public class Customer
    {
        public string CustomerCode { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
    }
}

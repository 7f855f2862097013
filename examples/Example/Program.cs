using System;
using Models;
using POPsAPI;
using POPsAPI.Repositories;

// Init against the local database, add a customer, look it up by phone.
class Program
{
    static void Main(string[] args)
    {
        // PGUSER and PGPASSWORD fall back to "postgres" independently, so one can be set without
        // the other.
        string user = Environment.GetEnvironmentVariable("PGUSER") ?? "postgres";
        string password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres";
        // Init is called before any repository call.
        Initializer.Init(new Initializer.ApiConfig("127.0.0.1", user, password));

        // The phone 5550199 is reused below for both lookups.
        string code = CustomerRepository.InsertCustomer(new CustomerInfo { LastName = "Example", FirstName = "Eve", Phone = "5550199" });
        Console.WriteLine($"New customer: {code}");
        Console.WriteLine($"By phone 5550199: {CustomerRepository.GetCustomerCodeByPhone("5550199")} {CustomerRepository.GetCustomerName("5550199")}");
    }
}

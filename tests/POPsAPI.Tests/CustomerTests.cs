/*
 * Covers CustomerRepository. New customers get consecutive codes and are found by phone or by
 * code, addresses are inserted or updated by their codes, and house-account payments are listed by
 * date range. The tests share the "db" collection and work on the CUSTOMER, CITY and CUSTOMER_AC
 * tables of the test database.
 */
using System;
using System.Collections.Generic;
using Models;
using POPsAPI.Repositories;
using Xunit;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class CustomerTests
    {
        [Fact]
        public void CustomerIsInsertedAndFoundByPhoneAndCode()
        {
            // All customers except 10000000 are removed, so the next codes are expected to be one
            // past it and then the one after: 10000001 and then 10000002.
            Database.Exec("DELETE FROM CUSTOMER WHERE CUSTOMER_CODE <> '10000000'");
            // The apostrophe in O'Neil checks that a name containing a quote is stored and read
            // back as given.
            string code = CustomerRepository.InsertCustomer(new CustomerInfo { LastName = "O'Neil", FirstName = "Ann", Phone = "5550101" });

            Assert.Equal("10000001", code);
            Assert.Equal(code, CustomerRepository.GetCustomerCodeByPhone("5550101"));
            Assert.Equal("5550101", CustomerRepository.GetPhoneByCustomerCode(code));
            // GetCustomerName gives the last name followed by the phone in brackets, and "Unknown"
            // in place of the name when the phone has no customer.
            Assert.Equal("O'Neil (5550101)", CustomerRepository.GetCustomerName("5550101"));
            Assert.Equal("O'Neil", CustomerRepository.GetCustomerLastName(code));
            Assert.Equal("Ann", CustomerRepository.GetCustomer(code)["FIRSTNAME"]);
            Assert.Equal("10000002", CustomerRepository.InsertCustomer(new CustomerInfo { LastName = "Lee", Phone = "5550102" }));
        }

        [Fact]
        public void UnknownPhoneFindsNoCustomer()
        {
            Assert.Null(CustomerRepository.GetCustomerCodeByPhone("000"));
            Assert.Equal("Unknown (000)", CustomerRepository.GetCustomerName("000"));
            Assert.Null(CustomerRepository.GetPhoneByCustomerCode("99999999"));
            Assert.Null(CustomerRepository.GetCustomer("99999999"));
        }

        [Fact]
        public void AddressesInsertUpdateAndReadBack()
        {
            var first = new CustomerAddress { Address = "1 Main", Street = "Main St", City = "Springfield", State = "IL", Zip = "62701" };
            var second = new CustomerAddress { Address = "2 Elm", City = "Springfield" };
            CustomerRepository.InsertCustomerAddresss(new List<CustomerAddress> { first, second }, "20000001");

            // InsertCustomerAddresss writes the new codes back onto the objects, which lets the
            // same objects be passed again to update them.
            Assert.Equal("100000001", first.Address_Code);
            Assert.Equal("100000002", second.Address_Code);
            first.Address = "1 Main, Apt 2";
            // Inserting an address that already has a code updates that row: the count stays at 2
            // and the untouched Zip is kept.
            CustomerRepository.InsertCustomerAddresss(new List<CustomerAddress> { first }, "20000001");

            List<CustomerAddress> read = CustomerRepository.GetAddressesByCustomerCode("20000001");
            Assert.Equal(2, read.Count);
            CustomerAddress updated = CustomerRepository.GetAddressInfoByAddressCode(first.Address_Code);
            Assert.Equal("1 Main, Apt 2", updated.Address);
            Assert.Equal("62701", updated.Zip);
            // Two addresses in Springfield leave a single CITY row, so a city is not added twice.
            Assert.Equal("1", ZENMETOR.Util.clsDBProcess.DBSelect("SELECT COUNT(*) FROM CITY WHERE City = 'Springfield'"));
        }

        [Fact]
        public void HouseAccountPaymentsListByDateRange()
        {
            Database.Exec("INSERT INTO CUSTOMER_AC (HDATE, HNO, SNO, CUSTOMER_CODE, PAY_TYPE, APPAMT) VALUES " +
                          "('20260301', '0001', 1, '10000009', 'PY100', 12.5), ('20260315', '0001', 1, '10000009', 'PY100', 7), ('20260401', '0001', 1, '10000009', 'PY101', 3)");

            // The range from 1 to 31 March takes the payments of the 1st and the 15th, 12.5 + 7 =
            // 19.5, and leaves out the one of 1 April.
            var rows = CustomerRepository.GetCustomerHouseAccountPayments(new DateTime(2026, 3, 1), new DateTime(2026, 3, 31));

            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(19.5m, Convert.ToDecimal(rows.Compute("SUM(APPAMT)", "")));
        }
    }
}

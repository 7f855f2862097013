/*
 * Checks that a passcode lookup returns the matching employee's code and last name, and null when
 * nothing matches, including for a passcode made of SQL quote syntax.
 */
using POPsAPI.Repositories;
using Xunit;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class EmployeeTests
    {
        [Fact]
        public void PasscodeGivesTheEmployeeOrNone()
        {
            Database.Exec("INSERT INTO EMPLOYEE (EMPLOYEE_CODE, LASTNAME) VALUES ('1001', 'Park'), ('1002', 'Choi');" +
                          "INSERT INTO EMPLOYEE_SECURITY (EMPLOYEE_CODE, LOGINPW) VALUES ('1001', '1234'), ('1002', '9876')");

            var employee = EmployeeRepository.GetEmployeeCodeByPassword("9876");

            Assert.Equal("1002", employee.Item1);
            Assert.Equal("Choi", employee.Item2);
            Assert.Null(EmployeeRepository.GetEmployeeCodeByPassword("0000"));
            Assert.Null(EmployeeRepository.GetEmployeeCodeByPassword("' OR '1'='1"));
        }
    }
}

/*
 * Checks how the static Initializer behaves across its lifecycle: a working start, a failed start,
 * use before any start, and a start configured only from a terminal settings file. Every test
 * shares the "db" collection, so xUnit runs them one after another against the same database. The
 * static initializer state would otherwise leak between tests. To avoid that, tests that need a
 * never-started state run their code in a fresh AppDomain and pass results back as strings through
 * SetData/GetData. The failure test re-runs Database.Init, so later tests start from a working
 * connection.
 */
using System;
using POPsAPI.Exceptions;
using POPsAPI.Repositories;
using Xunit;

namespace POPsAPI.Tests
{
    /// <summary>
    /// The shared "db" collection keeps these tests from running at the same time as other classes
    /// that write to the same database.
    /// </summary>
    [Collection("db")]
    public class StartTests
    {
        [Fact]
        public void InitOpensTheDatabase()
        {
            Database.Init();
            Assert.True(Initializer.Initialized);
            Assert.True(Initializer.CanAccessDatabase);
            // The three-argument ApiConfig has no database name, and the test expects it to fall
            // back to "POPSR".
            Assert.Equal("POPSR", new Initializer.ApiConfig("127.0.0.1", "u", "p").DbName);
        }

        [Fact]
        public void InitAgainstADatabaseThatDoesNotAnswerThrows()
        {
            try
            {
                var ex = Assert.Throws<InitializerException>(() => Initializer.Init(new Initializer.ApiConfig("127.0.0.1,1", Database.User, Database.Password, Database.Name)));
                Assert.Equal(InitializerException.Type.DbInitializer, ex.ErrorType);
            }
            finally
            {
                // The failed Init leaves the static Initializer pointing at an address the test
                // expects no database to answer at, so it is reset even when the assertions fail.
                Database.Init();
            }
        }

        [Fact]
        public void RepositoryBeforeInitThrowsNotInitallized()
        {
            // A new domain gets its own copy of the static Initializer, so it has not been
            // initialized even though this process already has been.
            AppDomain domain = AppDomain.CreateDomain("before-init", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(CallBeforeInit);
                // Only the type name crosses the domain boundary, so the check compares full names
                // rather than catching the exception here.
                Assert.Equal(typeof(NotInitallizedException).FullName, domain.GetData("thrown"));
            }
            finally
            {
                // Unloading drops the domain's separate initializer and connection state.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void InitWithoutAnAddressTakesTheDatabaseFromTheSettingsFile()
        {
            string settings = System.IO.Path.GetTempFileName();
            // The file gives the POS id and database host, name, user and password as KEY=VALUE
            // lines, taking the credentials from the test database.
            System.IO.File.WriteAllText(settings, $"POS_ID=01\nDB_HOST=127.0.0.1\nDB_NAME={Database.Name}\nDB_USER={Database.User}\nDB_PASSWORD={Database.Password}\n");
            AppDomain domain = AppDomain.CreateDomain("settings-file", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("settings", settings);
                domain.DoCallBack(InitFromSettings);
                // The test expects an unknown customer code to come back as "Unknown (000)", which
                // can only happen after the settings-file connection has worked.
                Assert.Equal("Unknown (000)", domain.GetData("answer"));
            }
            finally
            {
                AppDomain.Unload(domain);
                System.IO.File.Delete(settings);
            }
        }

        /// <summary>
        /// Runs inside the separate domain. It needs the file path first, because the parameterless
        /// ApiConfig is expected to read its connection from that file.
        /// </summary>
        static void InitFromSettings()
        {
            ZENMETOR.Util.TerminalSettings.FilePath = (string)AppDomain.CurrentDomain.GetData("settings");
            Initializer.Init(new Initializer.ApiConfig());
            AppDomain.CurrentDomain.SetData("answer", CustomerRepository.GetCustomerName("000"));
        }

        /// <summary>
        /// Runs inside the separate domain before any Init. Only the exception's type name is
        /// stored, and nothing is stored if the insert succeeds, so the caller's assertion then
        /// fails on null.
        /// </summary>
        static void CallBeforeInit()
        {
            try
            {
                CustomerRepository.InsertCustomer(new Models.CustomerInfo { LastName = "Kim" });
            }
            catch (Exception ex)
            {
                AppDomain.CurrentDomain.SetData("thrown", ex.GetType().FullName);
            }
        }
    }
}

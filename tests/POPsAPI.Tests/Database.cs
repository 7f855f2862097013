/*
 * Sets up the single database that every test class in the "db" collection shares. The constructor
 * walks up from the test binary folder to the first folder holding db/, runs db/create.sh through
 * bash with the database name, and fails the fixture on a non-zero exit. It then writes this
 * terminal's settings file to the temp folder and connects through Init. Because xUnit builds one
 * instance for the whole collection, each test sees rows that earlier tests left behind. Exec is
 * the shared way tests write rows, and it asserts that DBExec returns 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using POPsAPI;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    /// <summary>
    /// A fresh shop database from db/ on the local PostgreSQL (user and password from PGUSER / PGPASSWORD),
    /// this terminal's settings file (POS 01, employee 1001), then Initializer.Init.
    /// </summary>
    public class Database
    {
        /// <summary>
        /// Name is read once per run, while User and Password read the environment on each access,
        /// with the same fallbacks create.sh is expected to use.
        /// </summary>
        public static readonly string Name = Environment.GetEnvironmentVariable("POPS_TEST_DB") ?? "POPSR_TEST";
        public static string User => Environment.GetEnvironmentVariable("PGUSER") ?? "postgres";
        public static string Password => Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres";

        public Database()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // If no ancestor holds a db folder, root becomes null and Path.Combine throws, so the
            // fixture fails before any test runs.
            while (!Directory.Exists(Path.Combine(root, "db")))
                root = Path.GetDirectoryName(root);
            // UseShellExecute false runs bash directly as a child process, which inherits PGUSER
            // and PGPASSWORD from this process.
            Process create = Process.Start(new ProcessStartInfo("bash", $"{Path.Combine(root, "db", "create.sh")} {Name}") { UseShellExecute = false });
            create.WaitForExit();
            Assert.Equal(0, create.ExitCode);
            // The settings file is in place before Init runs; its POS_ID 01 matches the POSUNIT
            // and POS rows the tests insert for terminal '01'.
            TerminalSettings.FilePath = Path.Combine(Path.GetTempPath(), "popsapi-tests.settings");
            File.WriteAllText(TerminalSettings.FilePath, "POS_ID=01\nEMPLOYEE=1001\n");
            Init();
        }

        public static void Init()
        {
            Initializer.Init(new Initializer.ApiConfig("127.0.0.1", User, Password, Name));
        }

        /// <summary>Test data written straight into the database.</summary>
        public static void Exec(string sql)
        {
            Assert.Equal(0, clsDBProcess.DBExec(sql));
        }
    }

    /// <summary>
    /// xUnit runs the classes in one collection one after another, so tests that rewrite shared
    /// rows such as BAS_D or POSUNIT do not overlap.
    /// </summary>
    [CollectionDefinition("db")]
    public class DatabaseCollection : ICollectionFixture<Database>
    {
    }
}

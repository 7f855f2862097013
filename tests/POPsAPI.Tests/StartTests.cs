using System;
using POPsAPI.Exceptions;
using POPsAPI.Repositories;
using Xunit;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class StartTests
    {
        [Fact]
        public void InitOpensTheDatabase()
        {
            Database.Init();
            Assert.True(Initializer.Initialized);
            Assert.True(Initializer.CanAccessDatabase);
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
                Database.Init();
            }
        }

        [Fact]
        public void RepositoryBeforeInitThrowsNotInitallized()
        {
            AppDomain domain = AppDomain.CreateDomain("before-init", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(CallBeforeInit);
                Assert.Equal(typeof(NotInitallizedException).FullName, domain.GetData("thrown"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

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

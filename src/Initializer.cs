/*
 * Sets up database access for the API and then holds the shared state that other code reads. Init
 * picks a connection path from the supplied ApiConfig. With no DpIP, it relies on the existing
 * database setup and initialises it only if it is not already done. Otherwise it sets an explicit
 * connection string from the config fields. In both cases it loads configuration unless the caller
 * says that was already done. The config and the optional shared objects are stored, and
 * Initialized is set, only after OpenDB succeeds.
 */
using System;

namespace POPsAPI
{
    public static class Initializer
    {
        public static ApiConfig Config { get; private set; }
        public static bool Initialized { get; private set; }
        public static bool CanAccessDatabase { get; private set; }

        /// <summary>
        /// Defaults to an executable in the application's base directory; the internal setter lets
        /// code inside the assembly point it elsewhere.
        /// </summary>
        internal static string ExePath { get; set; } = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "POPsRestaurant.exe");

        public static Common.CommonucationCenter CommonucationCenter { get; set; }
        public static Common.OrdCommon clsOrdCommon { get; private set; }
        public static Common.clsSETTLECommon clsSattleCommon { get; private set; } // v6146 Houseaccount

        /// <summary>
        /// Init POPsAPI
        /// </summary>
        /// <param name="configInilallized">if yuu sure you allready configured POPS: why we need to read config data '\o/'?<br></br>leave it if you are not sure!</param>
        /// <param name="commonucationCenter">trust yourself if you are use it to connect AddOns with POPS!</param>
        public static void Init(ApiConfig apiConfig, bool configInilallized = false, Common.OrdCommon ordCommon = null, Common.CommonucationCenter commonucationCenter = null, Common.clsSETTLECommon sattleCommon = null)
        {
            // Any failure in the setup or open steps, including a non-zero OpenDB result, is
            // rethrown as a DbInitializer InitializerException with the original as its inner
            // exception, and the state assigned below is then left untouched.
            try
            {
                if (string.IsNullOrEmpty(apiConfig.DpIP))
                {
                    if (!ZENMETOR.Util.clsDBProcess.IsInitallized)
                        ZENMETOR.Util.clsDBProcess.init(apiConfig.DpTimeout);

                    if (!configInilallized)
                        ZENMETOR.Util.clsConfig.init();
                }
                else
                {
                    ZENMETOR.Util.clsDBProcess.SetConnectionString(apiConfig.DpIP, apiConfig.DbName,
                        apiConfig.DpUsername, apiConfig.DpPassword, apiConfig.DpTimeout);

                    if (!configInilallized)
                        ZENMETOR.Util.clsConfig.init();
                }

                // A non-zero OpenDB result counts as failure; the bare Exception only routes
                // control into the catch block.
                if (ZENMETOR.Util.clsDBProcess.OpenDB() != 0)
                    throw new Exception();
                else
                    CanAccessDatabase = true;
            }
            catch (Exception ex)
            {
                throw new Exceptions.InitializerException(Exceptions.InitializerException.Type.DbInitializer, "Cannot access database", ex);
            }

            clsOrdCommon = ordCommon;
            clsSattleCommon = sattleCommon;
            CommonucationCenter = commonucationCenter;
            Config = apiConfig;
            Initialized = true;
        }

        public class ApiConfig
        {
            const string DEFUALT_DB_NAME = "POPSR";
            public string DpIP { get; private set; }
            public string DbName { get; private set; }

            public string DpUsername { get; private set; }

            public string DpPassword { get; private set; }
            /// <summary>
            /// DpTimeout is the only publicly settable member, so a config built with the
            /// parameterless constructor has an empty DpIP and sends Init down the existing-setup
            /// path.
            /// </summary>
            public int DpTimeout { get; set; }


            public ApiConfig()
            {

            }

            public ApiConfig(string dpIP, string dpUsername, string dpPassword) : this(dpIP, dpUsername, dpPassword, DEFUALT_DB_NAME)
            {

            }

            public ApiConfig(string dpIP, string dpUsername, string dpPassword, string databaseName)
            {

                this.DpIP = dpIP;
                this.DpUsername = dpUsername;
                this.DpPassword = dpPassword;
                this.DbName = databaseName;
            }
        }

    }
}

/*
 * Reads and writes per-system settings rows in ACT_SYS_INTEGRATION, keyed by SYSTEM_CODE, which is
 * the integer value of an AccountingSystemEnum. Connection and config settings are stored as XML
 * in their own columns and pass through Util's XML column helpers. When the stored value is
 * missing, the getters return a fresh default object rather than null. Other members handle the
 * POS assignment and the last sync time. The reset members set columns back to NULL, which
 * IsConfigured and the getters then treat as unconfigured.
 */
using ZENMETOR.Util;
using Models;
using Models.Enum;
using Models.Interface;
using Models.IntegrationAccSystem.SettingsModels;
using POPsAPI.Helper;
using System;
using System.Data;
using System.Text;

namespace POPsAPI.Repositories
{
    public class AccountingSystemRepository : BaseRepository
    {

        /// <summary>
        /// Only rows with HIDE = 0 are returned; AccountingIntegrationSender builds one controller
        /// for each of these rows.
        /// </summary>
        public static DataTable LoadAccountingSysIntegration()
        {
            DataTable DT_ACT_SYS_INTEGRATION = new DataTable();

            StringBuilder SB = new StringBuilder();
            SB.AppendLine("SELECT * FROM ACT_SYS_INTEGRATION WHERE HIDE = 0");

            clsDBProcess.DBSelect(SB.ToString(), DT_ACT_SYS_INTEGRATION, true, true);

            return DT_ACT_SYS_INTEGRATION;
        }

        /// <summary>
        /// T needs a public parameterless constructor, because Activator.CreateInstance&lt;T&gt;
        /// builds the default when the column yields null. Any failure, whether in reading or in
        /// creating the default, surfaces as an exception with the message "GetConnectionSettings
        /// Failed".
        /// </summary>
        public static T GetConnectionSettings<T>(AccountingSystemEnum accountingSystem) where T : BaseConnectionSettings, IXmlDataModel // v6147
        {
            try
            {
                T settings = Util.GetXMLColumn<T>("ACT_SYS_INTEGRATION", (int)accountingSystem, "SYSTEM_CODE", "ConnectionSettings");

                if (settings == null)
                    settings = Activator.CreateInstance<T>();

                return settings;
            }
            catch
            {

                throw new Exception("GetConnectionSettings Failed");
            }
        }

        public static BaseConfigSettings GetConfigSettings(AccountingSystemEnum accountingSystem)
        {
            try
            {
                // v6147
                var configSettings = Util.GetXMLColumn<BaseConfigSettings>("ACT_SYS_INTEGRATION", (int)accountingSystem, "SYSTEM_CODE", "ConfigSettings");

                // v6147
                if (configSettings == null)
                    configSettings = new BaseConfigSettings();

                return configSettings;
            }
            catch
            {

                throw new Exception("GetConfigSettings Failed");
            }
        }



        /// <summary>
        /// Set the connection settings
        /// </summary>
        /// <param name="accountingSystem"></param>
        /// <param name="connectionSettings"></param>
        public static void SetConnectionSettings<T>(AccountingSystemEnum accountingSystem, T connectionSettings) where T : BaseConnectionSettings // v6147
        {
            Util.SetXMLColumn<T>("ACT_SYS_INTEGRATION", (int)accountingSystem, "SYSTEM_CODE", "ConnectionSettings", connectionSettings);
        }


        /// <summary>
        /// Writes through the same XML column helper as SetConnectionSettings, but into the
        /// ConfigSettings column, which IsConfigured checks.
        /// </summary>
        public static void SetConfigSettings(AccountingSystemEnum accountingSystem, BaseConfigSettings configSettings)
        {
            Util.SetXMLColumn<BaseConfigSettings>("ACT_SYS_INTEGRATION", (int)accountingSystem, "SYSTEM_CODE", "ConfigSettings", configSettings);
        }


        /// <summary>
        /// Single quotes in posID are doubled; a null posID interpolates as nothing and is stored
        /// as an empty string, not as NULL.
        /// </summary>
        public static void AssignToPosID(AccountingSystemEnum accountingSystem, string posID)
        {
            clsDBProcess.DBExec($"UPDATE ACT_SYS_INTEGRATION SET SendOnPOSID = '{posID?.Replace("'", "''")}' WHERE SYSTEM_CODE = '{(int)accountingSystem}'");
        }

        public static string GetPosID(AccountingSystemEnum accountingSystem)
        {
            return clsDBProcess.DBSelect($"Select SendOnPOSID from ACT_SYS_INTEGRATION WHERE SYSTEM_CODE = '{((int)accountingSystem)}'");
        }

        /// <summary>
        /// An empty or whitespace result yields null; any other text is parsed with DateTime.Parse
        /// under the current culture.
        /// </summary>
        public static DateTime? GetLastSync(AccountingSystemEnum accountingSystem)
        {
            var dt = clsDBProcess.DBSelect($"Select LastSync from ACT_SYS_INTEGRATION WHERE SYSTEM_CODE = '{((int)accountingSystem)}'");
            if (!string.IsNullOrWhiteSpace(dt))
                return DateTime.Parse(dt);
            else
                return null;
        }

        public static void SetLastSync(AccountingSystemEnum accountingSystem)
        {
            // The database server's clock sets LastSync, not the caller's clock.
            clsDBProcess.DBExec($"UPDATE ACT_SYS_INTEGRATION SET LastSync = GetDate() WHERE SYSTEM_CODE = '{((int)accountingSystem)}'");
        }


        public static void ResetDefault(AccountingSystemEnum system)
        {
            ResetDefault((int?)system);
        }



        public static void ResetDefault()
        {
            ResetDefault(null);
        }

        // Reset / Reset Connection / Reset Configuration
        static void ResetDefault(int? system)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("UPDATE ACT_SYS_INTEGRATION SET ConnectionSettings = NULL, ConfigSettings = NULL, SendOnPOSID = NULL, LastSync = NULL ");
            if (system != null)
                sb.AppendLine($"WHERE SYSTEM_CODE = '{system}'");

            clsDBProcess.DBExec(sb.ToString());
        }

        /// <summary>
        /// Clears only the connection XML, leaving the config, POS assignment and LastSync in
        /// place.
        /// </summary>
        public static void ResetConnection(AccountingSystemEnum system)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("UPDATE ACT_SYS_INTEGRATION SET ConnectionSettings = NULL");
            sb.AppendLine($"WHERE SYSTEM_CODE = '{(int)system}'");

            clsDBProcess.DBExec(sb.ToString());
        }

        /// <summary>
        /// Clears the config and the POS assignment but keeps the connection and LastSync; after
        /// this, IsConfigured returns false for the system.
        /// </summary>
        public static void ResetConfiguration(AccountingSystemEnum system)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("UPDATE ACT_SYS_INTEGRATION SET ConfigSettings = NULL, SendOnPOSID = NULL");
            sb.AppendLine($"WHERE SYSTEM_CODE = '{(int)system}'");

            clsDBProcess.DBExec(sb.ToString());
        }

        /// <summary>
        /// Returns a DataTable with columns {SYSTEM_CODE, NAME}
        /// </summary>
        /// <returns></returns>
        public static DataTable GetSystemsName()   // v6147
        {
            var dt = new DataTable();

            clsDBProcess.DBSelect($"SELECT SYSTEM_CODE, NAME FROM ACT_SYS_INTEGRATION", dt, true, true);

            return dt;
        }

        public static bool IsConfigured(AccountingSystemEnum systemType)
        {
            // The single CASE value is compared as text with "1"; a NULL ConfigSettings, as left
            // by ResetDefault or ResetConfiguration, gives false.
            return clsDBProcess.DBSelect($"SELECT CASE WHEN ConfigSettings IS NULL THEN 0 ELSE 1 END FROM [ACT_SYS_INTEGRATION] WHERE SYSTEM_CODE = '{(int)systemType}' ") == "1";
        }
    }
}

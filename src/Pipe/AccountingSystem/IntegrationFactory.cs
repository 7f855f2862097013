/*
 * Gives callers one accounting-system controller per system value, building it on first request
 * and reusing it afterwards. Only the Quickbook value yields a controller, built from that
 * system's connection, config and POS ID settings read through AccountingSystemRepository.
 */
using Models.Enum;
using POPsAPI.Pipe.AccountingSystem.Controllers;
using POPsAPI.Repositories;
using System.Collections.Generic;
using Models.IntegrationAccSystem.SettingsModels;

namespace POPsAPI.Pipe.AccountingSystem
{
    public class IntegrationFactory
    {
        /// <summary>
        /// Shared by every caller for the life of the process; entries are added here and never
        /// removed.
        /// </summary>
        private static Dictionary<AccountingSystemEnum, BaseController> _cacheControllers = new Dictionary<AccountingSystemEnum, BaseController>();

        public static BaseController GetIntegrationController(AccountingSystemEnum system)
        {
            if (!_cacheControllers.ContainsKey(system))
            {
                BaseConnectionSettings settings = null;
                if (system == AccountingSystemEnum.Quickbook)
                {
                    settings = AccountingSystemRepository.GetConnectionSettings<LocalConnectionSettings>(system);
                }
                else
                {
                    // Nothing is cached for other systems, so each such call repeats the check and
                    // returns null.
                    return null;
                }
                _cacheControllers.Add(system,
                    new LocalQuickbookController(system,
                        AccountingSystemRepository.GetConfigSettings(system),
                        (LocalConnectionSettings)settings, AccountingSystemRepository.GetPosID(system)));
            }
            return _cacheControllers[system];
        }

    }
}

/*
 * Keeps one lazily created instance that, on first use, builds an integration controller for each
 * visible row of ACT_SYS_INTEGRATION. It then runs caller-supplied work against those controllers.
 * TryPerformInAllAccountingSystems skips controllers assigned to another POS. It either runs the
 * work directly or hands it to Schedule, which runs it only when the controller's sync type is
 * Immediately.
 */
using ZENMETOR.Util;
using Models;
using static Models.IntegrationAccSystem.SettingsModels.BaseConfigSettings;
using POPsAPI.Helper;
using POPsAPI.Pipe.AccountingSystem;
using POPsAPI.Pipe.AccountingSystem.Controllers;
using POPsAPI.Repositories;
using System;
using System.Collections.Generic;

namespace POPsAPI.Senders
{
    // v6145
    public class AccountingIntegrationSender
    {

        static AccountingIntegrationSender _instance;
        /// <summary>
        /// The controller list is built once, in the constructor, so rows changed afterwards are
        /// not reflected in this instance.
        /// </summary>
        public static AccountingIntegrationSender Instance { get { return _instance = _instance ?? new AccountingIntegrationSender(); } }

        public BaseController[] LoadedControllers { get; private set; }

        private AccountingIntegrationSender() { LoadControllers(); }

        void LoadControllers()
        {
            var systems = AccountingSystemRepository.LoadAccountingSysIntegration();
            var controllers = new List<BaseController>();
            foreach (System.Data.DataRow system in systems.Rows)
            {
                // SYSTEM_CODE is parsed from its text form and cast to AccountingSystemEnum to
                // pick the controller from IntegrationFactory.
                controllers.Add(IntegrationFactory.GetIntegrationController((Models.Enum.AccountingSystemEnum)(int.Parse(system["SYSTEM_CODE"].ToString()))));
            }

            LoadedControllers = controllers.ToArray();
        }

        public void TryPerformInAllAccountingSystems(Action<BaseController> code, bool useSyncType = true)
        {
            var controllers = AccountingIntegrationSender.Instance.LoadedControllers;

            // if you want to use your function in more than account system: use my Instance.LoadedControllers! :')
            foreach (var controller in controllers)
            {
                // Only controllers whose RunOnPOSID equals this POS's id take part; the others are
                // skipped without notice.
                if (controller.RunOnPOSID != clsUtil.getposid())
                    continue;

                // With useSyncType false, the controller's sync setting is ignored and the code
                // runs at once.
                if (useSyncType)
                {
                    Schedule(controller, () => code(controller));
                    continue;
                }

                code(controller);
            }
        }

        /// <summary>
        /// takes control handling(IM\PSH\PH, Ex: Immediately) and proceed accordingly to the control
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="code">Immediately(Execute it Immediately) \ FullSync\ PartialSync(Queue it)</param>
        public void Schedule(BaseController controller, Action code)
        {
            // v6147
            SyncConfiguration.SyncTypeEnum syncType = controller.ConfigurationSettings.SyncConfig.SyncType;
            if (syncType == SyncConfiguration.SyncTypeEnum.Immediately)
                code();       // Execute it Immediately
        }


    }
}

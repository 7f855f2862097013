/*
 * Publishes management notifications over SignalR, but only after the branch for this
 * installation's product key has been confirmed to exist.
 */
using POPsMiddleEast_Certify.Helper;
using System;

namespace POPsAPI.Common
{
    public class POPsManagementNotifyServer
    {
        /// <summary>
        /// Becomes true after the first successful branch check and stays true. While it is false,
        /// the check is repeated on each SendNotify.
        /// </summary>
        public bool CanSendNotification { get; private set; }
        /// <summary>
        /// Fire-and-forget: it runs only when SignalR is connected or the internet is reachable.
        /// Every exception is swallowed, including the one GetSignalRManager throws when
        /// InitSignalRFlag is false.
        /// </summary>
        public async void SendNotify(POPsManagemntNotificationType notifyType, object parameters)
        {
            try
            {
                if (Initializer.CommonucationCenter.IsSignalRConnected || ActiviationHelper.IsInternetConnected())
                {
                    var signalRManager = await Initializer.CommonucationCenter.GetSignalRManager();

                    if(!this.CanSendNotification)
                    {
                        try
                        {
                            if(POPsMiddleEast_Certify.Helper.REST_Helper.IsbBranchExists(new POPsAuthService.Models.POPsData()
                            { productKey = POPsMiddleEast_Certify.Helper.ActiviationHelper.GetInfo().Product_Key}).Pass)
                            {
                                this.CanSendNotification = true;
                            }
                        }
                        catch { }
                    }
                 

                    if (signalRManager != null && CanSendNotification)
                    {
                        try
                        {
                            // The request is named notify_ plus the enum name, carries the
                            // parameters as its single argument, and is addressed to the product
                            // key with "_popsclient" appended.
                            await signalRManager.PublishNotification(new POPsServiceClient.Models.Request("notify_" + notifyType.ToString(), new object[] { parameters }, POPsMiddleEast_Certify.Helper.ActiviationHelper.GetInfo().Product_Key), POPsMiddleEast_Certify.Helper.ActiviationHelper.GetInfo().Product_Key + "_popsclient");
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch { }
        }
    }
}

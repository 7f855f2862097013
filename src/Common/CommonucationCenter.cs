/*
 * Owns the program's two command channels, a SignalR connection and a socket listener, and feeds
 * both into one CommandsReceiver. Init sets them up only when the activation info has a product
 * key of type TEMP or INTRO. In that case the socket is built at once, SignalR is retried in the
 * background until a manager exists, and an address-change notifier rebuilds the socket when the
 * network changes. GetSignalRManager and GetSocketManager hand out the current manager, rebuilding
 * it first if it is missing, not connected or not listening. SignalR setup is serialized by a
 * semaphore, and socket setup by a lock on the instance.
 */
using ZENMETOR.Util;
using Iphlpapi;
using POPsAPI.Helper;
using POPsMiddleEast_Certify.Helper;
using POPsServiceClient;
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace POPsAPI.Common
{
    public class CommonucationCenter
    {
        public POPsManagementNotifyServer NotifyServer { get; } = new POPsManagementNotifyServer();

        private readonly CommandsReceiver commandsReceiver = new CommandsReceiver();

        private SignalRManager signalManager;
        private SocketManager socketManager;

        public bool InitSignalRFlag { get; set; } = true;

        /// <summary>
        /// Volatile because the listen loop sets it on a pool thread while the address-change
        /// handler reads it. It is true while a listen loop is still trying to start.
        /// </summary>
        private volatile bool socketTaskRun = false;

        public bool IsSignalRConnected { get; private set; } = false;
        public bool CanListen { get; set; }
        public string SignalRUsername { get; set; } = null;

        public CommonucationCenter()
        {

        }

        public CommonucationCenter(string signalRUsername)
        {
            this.SignalRUsername = signalRUsername;
        }

        /// <summary>
        /// Runs Init on the thread pool; because it is async void, callers cannot await it or catch
        /// its exceptions.
        /// </summary>
        public async void InitAsync(bool canListen)
        {
            await Task.Run( ()=> Init(canListen));
        }
        public void Init(bool canListen)
        {
            var regInfo = ActiviationHelper.GetInfo();

            // Both managers are dropped before setup, so calling Init again builds new ones rather
            // than reusing the old ones.
            this.socketManager = null;
            this.signalManager = null;
            this.CanListen = canListen;

            if (regInfo != null && !string.IsNullOrWhiteSpace(regInfo.Product_Key))
            {
                if (regInfo.Type == KeyStatus.TEMP || regInfo.Type == KeyStatus.INTRO)
                {
                    if (this.socketManager == null)
                    {
                        this.InitSocket();
                    }

                    if (this.signalManager == null && InitSignalRFlag)
                    {
                        // InitSignalR leaves the manager null on failure, so this loop keeps
                        // calling it until one is created.
                        _ = Task.Run(async () =>
                         {
                             while (this.signalManager == null)
                             {
                                 await InitSignalR();
                             }
                         });
                    }
                    this.StartNetworkChangeListener();
                }
            }
        }

        public void Disconnect()
        {
            try
            {
                // Failures while closing are swallowed and the connected flag is cleared either
                // way. The manager fields are kept, so a later GetSignalRManager sees a
                // disconnected manager and reconnects.
                this.socketManager?.SutdownListener();

                this.signalManager?.Dispose();
            }
            catch { }
            finally
            {
                IsSignalRConnected = false;
            }
        }
        private async Task InitSignalR()
        {
            try
            {
                // Waiting inside the try means the finally block releases the semaphore on every
                // path, including the early return below.
                await _signalRLock.WaitAsync();

                if (this.signalManager != null && this.signalManager.Connected)
                {
                    return;
                }

                // A manager that exists but is not connected is closed before a new one replaces
                // it.
                if (this.signalManager != null)
                {
                    this.signalManager.Close();
                }
                IPEndPoint signalREndPoint = null;
                // Polls the REST helper every 30 seconds until it yields an endpoint.
                while ((signalREndPoint = REST_Helper.GetSignalREndPoint()) == null)
                {
                    await Task.Delay(TimeSpan.FromSeconds(30));
                }
                this.signalManager = new SignalRManager(signalREndPoint, this.SignalRUsername, 30, commandsReceiver);

                this.signalManager.ReconnectAlways = true;
                await this.signalManager.Connect();
                this.IsSignalRConnected = true;
            }
            catch(Exception ex)
            {
                this.signalManager = null;
                clsUtil.writeerrlog("[POPs API]\t" + ex.ToString());
                this.IsSignalRConnected = false;
            }
            finally
            {
                _signalRLock.Release();
            }
        }

        /// <summary>
        /// Allows only one InitSignalR at a time, across the background retry loop and all
        /// GetSignalRManager callers.
        /// </summary>
        SemaphoreSlim _signalRLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Synchronized locks on this instance, so Init, GetSocketManager and the address-change
        /// handler cannot build two sockets at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void InitSocket()
        {
            
            try
            {
                if (this.socketManager != null)
                {
                    this.socketManager.SutdownListener();
                }
                // The receiver is passed only when listening is allowed.
                this.socketManager = new SocketManager(TimeSpan.FromSeconds(30), CanListen ? commandsReceiver : null);
                if (CanListen)
                {
                    // Retries StartReceiving every 10 seconds until the manager reports it is
                    // listening. The task is not awaited.
                    Task.Run(async () =>
                    {
                        try
                        {
                            socketTaskRun = true;
                            while (!this.socketManager.IsListening)
                            {
                                this.socketManager.StartReceiving();
                                await Task.Delay(10000);
                            }
                            socketTaskRun = false;
                        }
                        catch (Exception ex)
                        {
                            socketTaskRun = false;
                            clsUtil.writeerrlog("[POPs API]\t" + ex.ToString());
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                clsUtil.writeerrlog("[POPs API]\t" + ex.ToString());
            }
        }
        public async Task<SignalRManager> GetSignalRManager()
        {
            if(!InitSignalRFlag)
            {
                throw new Exception("InitSignalRFlag must be true.");
            }

            // If InitSignalR fails it sets the field to null, and null is returned.
            if (this.signalManager == null || !this.signalManager.Connected)
            {
               await InitSignalR();
            }
            return this.signalManager;
        }

        public SocketManager GetSocketManager()
        {
            // The listen loop in InitSocket runs in the background, so the manager returned here
            // may not be listening yet.
            if (this.socketManager == null || !this.socketManager.IsListening)
            {
                this.InitSocket();
            }
            return this.socketManager;
        }

        #region .. Network Changed ..
        /// <summary>
        /// 네트워크 변화 감지 
        /// </summary>
        CNotifyAddrChange m_oNotifyAddrChange;
        /// <summary>
        /// The handler is subscribed only when the notifier is first created, so repeated Init
        /// calls do not add it again; later calls only call Start.
        /// </summary>
        void StartNetworkChangeListener()
        {
            if(m_oNotifyAddrChange == null)
            {
                m_oNotifyAddrChange = new CNotifyAddrChange();
                m_oNotifyAddrChange.AddrChangedEvent += OnAddrChangedEvent;
            }
            else
            {
                m_oNotifyAddrChange.Start();
            }
        }
        private void OnAddrChangedEvent(object sender, EventArgs e)
        {
            try
            {
                // Skips rebuilding while a listen loop is still starting, so an address change
                // does not shut down a listener mid-start. Errors are swallowed so the notifier's
                // event does not fail.
                if (!this.socketTaskRun)
                {
                    this.InitSocket();
                }
            }
            catch { }
        }



        #endregion
    }
}

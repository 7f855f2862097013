/*
 * Checks CommonucationCenter (its socket manager, cloud connection state and notify server) while
 * no licence is granted. The LAN socket opens and answers commands, the cloud stays disconnected,
 * notices go unsent, and ORD_SENDER reports branches as unreachable. Each test gets a center
 * passed into Initializer.Init against the test database; Dispose disconnects it and restores the
 * database setup, the settings file and the branch row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Models;
using Models.Enum;
using POPsAPI.Common;
using POPsServiceClient;
using Xunit;

namespace POPsAPI.Tests
{
    /// <summary>The licence server here always refuses, so the cloud link stays shut; the LAN socket listens on loopback.
    /// GetSignalRManager with InitSignalRFlag set polls for a cloud endpoint that never comes (every 30 s, for ever), so
    /// nothing here calls it that way.</summary>
    [Collection("db")]
    public class CommandChannelTests : IDisposable
    {
        /// <summary>
        /// The first test writes the socket port into pos.settings beside the test binary, and
        /// Dispose deletes the file so other tests start without it.
        /// </summary>
        static readonly string PosSettings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pos.settings");
        readonly CommonucationCenter center = new CommonucationCenter("Front");

        public CommandChannelTests()
        {
            Initializer.Init(new Initializer.ApiConfig("127.0.0.1", Database.User, Database.Password, Database.Name), false, null, center);
        }

        public void Dispose()
        {
            center.Disconnect();
            Database.Init();
            File.Delete(PosSettings);
            Database.Exec("DELETE FROM BRANCHES WHERE BRANCH_CODE = 'B09'");
        }

        static int FreePort()
        {
            // Binding to port 0 lets the OS pick an unused loopback port. The listener is stopped
            // at once so the socket manager can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void UnlicensedInitStaysOffTheCloudAndTheLanSocketAnswersOnRequest()
        {
            File.WriteAllText(PosSettings, $"SOCKET_PORT={FreePort()}\n");

            center.Init(true);

            Assert.False(center.IsSignalRConnected);
            SocketManager socket = center.GetSocketManager();
            // The listener may start after Init returns, so the test waits up to 40 x 50 ms, two
            // seconds in all, for it.
            for (int i = 0; i < 40 && !socket.IsListening; i++)
                Thread.Sleep(50);
            Assert.True(socket.IsListening);
            Assert.Same(socket, center.GetSocketManager());
            using (var client = new TcpClient("127.0.0.1", socket.Port))
            {
                var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                // Commands are one JSON object per line and the reply comes back as one line too;
                // get_version is answered as an unknown command.
                writer.WriteLine("{\"CommandName\":\"get_version\",\"CommandData\":[],\"SourceAddress\":\"Call Center\"}");
                Assert.Equal("{\"CommandProcessError\":true,\"CommandResult\":\"Unknown command: get_version\"}", new StreamReader(client.GetStream()).ReadLine());
            }

            center.Disconnect();
            Assert.False(socket.IsListening);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", socket.Port));
        }

        [Fact]
        public async Task WithoutListeningOrTheCloudFlagNothingIsOpened()
        {
            center.CanListen = true;
            center.InitAsync(false);
            // InitAsync is not awaited, so the test polls for up to two seconds until CanListen
            // has been cleared.
            for (int i = 0; i < 40 && center.CanListen; i++)
                Thread.Sleep(50);
            Assert.False(center.CanListen);
            Assert.False(center.GetSocketManager().IsListening);
            Assert.False(center.IsSignalRConnected);

            center.InitSignalRFlag = false;
            // With the flag false, GetSignalRManager throws at once instead of polling for a cloud
            // endpoint.
            Assert.Equal("InitSignalRFlag must be true.", (await Assert.ThrowsAsync<Exception>(() => center.GetSignalRManager())).Message);
        }

        [Fact]
        public void NoticesToManagementAreNotSentWithoutLicenceOrInternet()
        {
            center.Init(false);

            center.NotifyServer.SendNotify(POPsManagemntNotificationType.Tender, new object[] { "2027021000012", "17.30" });

            Assert.False(center.NotifyServer.CanSendNotification);
            Assert.False(center.IsSignalRConnected);
        }

        [Fact]
        public void CommandDataIsReadByPositionAndTypeWithDefaultsForMissingOrBadValues()
        {
            var receiver = new CommandsReceiver();
            object[] data = { "12", "Delivery", "3", null, "{\"SaleDate\":\"20270210\",\"CheckNo\":\"00012\"}", "x" };

            // Values are read by index and converted to the asked type. "12" reads as 12 for both
            // int and int?, and the enum reads from the name "Delivery" or the number "3". A null
            // gives null, true as the third argument parses the JSON into an OrderID, and "x" or
            // an index past the end gives the type's default.
            Assert.Equal(12, receiver.GetOptionalCommandData<int>(data, 0));
            Assert.Equal(12, receiver.GetOptionalCommandData<int?>(data, 0));
            Assert.Equal(Order.OrderTypeEnum.Delivery, receiver.GetOptionalCommandData<Order.OrderTypeEnum>(data, 1));
            Assert.Equal(Order.OrderTypeEnum.Delivery, receiver.GetOptionalCommandData<Order.OrderTypeEnum>(data, 2));
            Assert.Null(receiver.GetOptionalCommandData<int?>(data, 3));
            Assert.Equal("00012", receiver.GetOptionalCommandData<OrderID>(data, 4, true).CheckNo);
            Assert.Equal(0, receiver.GetOptionalCommandData<int>(data, 5));
            Assert.Null(receiver.GetOptionalCommandData<string>(data, 6));
        }

        [Fact]
        public async Task WithTheCloudLinkOffBranchesAreReportedUnreachable()
        {
            Database.Exec("INSERT INTO BRANCHES (BRANCH_CODE, NAME, PRODUCT_KEY) VALUES ('B09', 'Harbour', 'KEY-B09')");
            center.InitSignalRFlag = false;

            // With the cloud link off, sending reports Unknown with no reply, both branch checks
            // give NonConnected, and the status query gives null.
            var sent = await ORD_SENDER.SendToBranch("B09", new Order(), new OrderID("20270210", "00012"), null);

            Assert.Equal(ORD_SENDER.SendOrderEnum.Unknown, sent.Item1);
            Assert.Null(sent.Item2);
            Assert.Equal(ORD_SENDER.ConnectionEnum.NonConnected, await ORD_SENDER.CheckBranchByBranchCode("B09"));
            Assert.Equal(ORD_SENDER.ConnectionEnum.NonConnected, await ORD_SENDER.CheckBranchByProductKey("KEY-B09"));
            var orders = new[] { new StatusOrder { BranchCode = "B09", RemoteSaleDate = "20270210", RemoteCheckNo = "00031" } };
            Assert.Null(await ORD_SENDER.GetOrdersStatusByBranch(orders.GroupBy(o => o.BranchCode).Single()));
        }
    }
}

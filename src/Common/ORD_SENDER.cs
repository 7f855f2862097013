/*
 * Talks to branch installations over the shared SignalR connection on behalf of a call center. It
 * places an order at a branch, checks whether a branch is reachable and recent enough, and asks a
 * branch for the status of orders. Each call resolves the branch's product key from the BRANCHES
 * table, sends a named command addressed to that key and waits for the response. Failures are
 * folded into enum results or null instead of being thrown to the caller.
 */
using ZENMETOR.Util;
using Models;
using Models.Enum;
using POPsMiddleEast_Certify.Helper;
using POPsServiceClient;
using POPsServiceClient.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace POPsAPI.Common
{
    public class ORD_SENDER
    {
        /// <summary>
        /// The ordinal values 0 to 3 match the result codes listed on SendToBranch.
        /// </summary>
        public enum SendOrderEnum
        {
            NoItemError, //아이템이 없음
            Success, //전송 성공
            Unknown, //알수 없는 오류
            NonConnected //연결되지 않음
        }

        public enum ConnectionEnum
        {
            Connected,
            NonConnected,
            VersionOld
        }

        public enum MappingEnum
        {
            NoAction,
            ToBeSend,
            Sent,
            DontSend,
            Error,
        }
        public enum StatusEnum
        {
            Pending, //현재 대기중
            InProcess, //접수
            Rejected,  //주문거절
            Departured, //주문출발
            Complated, //정상 배달 완료
            NotFound, //주문정보 찾을 수 없음
            Arival, // 배달 도착
        }

        /// <summary>
        /// Lowest get_version result that is accepted as Connected.
        /// </summary>
        public const int MIN_VERSION = 411069;
        /// <summary>
        /// 본사에 전송합니다.
        /// - 결과:
        ///  * 0: 아이템없음
        ///  * 1: Success
        ///  * 2: 알수 없는 오류
        ///  * 3: 연결되지 않음
        /// </summary>
        public static async Task<Tuple<SendOrderEnum, string>> SendToBranch(string branchCode, Order order, OrderID localID, OrderID remoteID, int? timeout = null)
        {
            try
            {
                var client = await Initializer.CommonucationCenter.GetSignalRManager();
                var productKey = GetProductKeyByBranch(branchCode);

                // Command data order: the order, the source type, a null, the remote sale date and
                // check number (both null when remoteID is null), and localID's SaleDate combined
                // with its CheckNo by +.
                Response response = await client.SendAndWaitForResponse(productKey, new Request()
                {
                    CommandName = "place_order",
                    CommandData = new object[] { order, SourceTypeEnum.WarehouseCallCenter, null, remoteID?.SaleDate, remoteID?.CheckNo, localID.SaleDate + localID.CheckNo },
                    SourceAddress = "Call Center",
                }, timeout);

                // A null CommandResult outside the error case throws in the Success branch and is
                // reported as Unknown with null text. A null manager from GetSignalRManager ends
                // the same way, and so does a null localID.
                if (response.CommandProcessError)
                {
                    return new Tuple<SendOrderEnum, string>(SendOrderEnum.Unknown, "");
                }
                else if (response.CommandResult?.ToString() == "-1")
                {
                    return new Tuple<SendOrderEnum, string>(SendOrderEnum.NoItemError, "-1");
                }
                else
                {
                    return new Tuple<SendOrderEnum, string>(SendOrderEnum.Success, response.CommandResult.ToString());
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation and timeouts are both reported as NonConnected.
                return new Tuple<SendOrderEnum, string>(SendOrderEnum.NonConnected, "");
            }
            catch (TimeoutException)
            {
                return new Tuple<SendOrderEnum, string>(SendOrderEnum.NonConnected, "");
            }
            catch (Exception)
            {
               return new Tuple<SendOrderEnum, string>(SendOrderEnum.Unknown, null);
            }
        }

        public static Task<ConnectionEnum> CheckBranchByBranchCode(string branchCode, int timeout = 10)
        {
            return CheckBranchByProductKey(GetProductKeyByBranch(branchCode), timeout);
        }
        /// <summary>
        /// Sends get_version and compares its integer result with MIN_VERSION: "411068" gives
        /// VersionOld and "411069" gives Connected. A processing error, a non-numeric result or any
        /// other exception gives NonConnected.
        /// </summary>
        public static async Task<ConnectionEnum> CheckBranchByProductKey(string productKey, int timeout = 10)
        {
            try
            {
                var client = await Initializer.CommonucationCenter.GetSignalRManager();
                Response response = await client.SendAndWaitForResponse(productKey, new Request()
                {
                    CommandName = "get_version",
                    SourceAddress = "Call Center",
                },timeout);
                if (response.CommandProcessError)
                {
                    throw new Exception();
                }
                else if(int.Parse(response.CommandResult.ToString()) < MIN_VERSION)
                {
                    return ConnectionEnum.VersionOld;
                }
                else
                {
                    return ConnectionEnum.Connected;
                }
            }
            catch
            {
                return ConnectionEnum.NonConnected;
            }
        }

        /// <summary>
        /// 본사에 문의합니다.
        /// </summary>
        /// <returns>
        ///  * Null: 아이템없음
        ///  * enum: 상태
        /// </returns>
        public static async Task<List<KeyValuePair<StatusEnum?, string>>> GetOrdersStatusByBranch(System.Linq.IGrouping<string, StatusOrder> branch)
        {
            try
            {
                var client = await Initializer.CommonucationCenter.GetSignalRManager();
                // Nothing is sent unless the SignalR client is connected and the branch's product
                // key is a connected user. If either check fails, the method falls through to
                // null.
                if (client.Connected)
                {
                    var results = new List<KeyValuePair<StatusEnum?, string>>();
                    string productKey = GetProductKeyByBranch(branch.Key);
                    if (await client.IsUserConnected(productKey))
                    {
                        // Each order is identified to the branch by its remote sale date and check
                        // number.
                        var orderDatas = new List<KeyValuePair<string, string>>();
                        foreach (var t in branch)
                        {
                            orderDatas.Add(new KeyValuePair<string, string>(t.RemoteSaleDate, t.RemoteCheckNo));
                        }

                        var response = await client.SendAndWaitForResponse(productKey, new Request()
                        {
                            CommandName = "get_order_status",
                            CommandData = new object[] { orderDatas },
                            SourceAddress = "Call Center",
                        });
                        if (!response.CommandProcessError && response.CommandResult != null)
                        {
                            // The reply is JSON for a list of status and text pairs, kept in the
                            // order the branch sent them.
                            results.AddRange(Newtonsoft.Json.JsonConvert.DeserializeObject<List<KeyValuePair<StatusEnum?, string>>>(response.CommandResult.ToString()));
                        }


                        // An empty reply is reported as null, the same as no connection or an
                        // error.
                        if (results.Count > 0)
                        {
                            return results;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            return null;
        }

        private static string GetProductKeyByBranch(string branchCode)
        {
            // A null code becomes empty, and each single quote is doubled before it is placed in
            // the literal, so a'b is sent as 'a''b'.
            return clsDBProcess.DBSelect(@"SELECT PRODUCT_KEY FROM BRANCHES WHERE BRANCH_CODE = '" + (branchCode ?? string.Empty).Replace("'", "''") + "'", true);
        }
    }
}

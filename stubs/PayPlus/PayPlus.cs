// Stands in for the PayPlus payment-terminal SDK (Elavon, Precidia, PAX POSLink, Datacap and
// MerchantWarehouse terminals). No terminal is attached here: every transaction and batch answers
// declined / not settled, in each terminal's own form, unless a test sets Terminal.Approve = true;
// then it answers settled with empty totals (this stand-in keeps no card sales).
using System.Security;

namespace PayPlus
{
    public static class Terminal
    {
        /// <summary>False (default): the terminal declines. True: it approves / settles.</summary>
        public static bool Approve { get; set; }
        internal const string DeclinedText = "DECLINED";
    }

    public enum Tender_Type { Credit_Debit }
    public enum BatchTranType { Batch }

    public class CardInfo
    {
        public string m_tenderType, m_tranType, IP, Port, MacAddress, CaptureSignature, OperationMode,
            MerchantNumber, MerchantName, MerchantSiteID, UserID, PIN, HostName, SecureDeviceID, ComPort,
            TerminalName, TerminalID, ECRRefNum, TranDate, BatchNo, BatchItemCount, NetBatchTotal,
            CreditPurchaseCount, CreditPurchaseAmount, CreditReturnCount, CreditReturnAmount,
            DebitPurchaseCount, DebitPurchaseAmount, DebitReturnCount, DebitReturnAmount;
        public BatchTranType m_batchTranType;
    }

    public class ResponseResult
    {
        public string ResultCode, ResultTxt, ErrorCode, ErrorName, ErrorMessage, ProcessTransCode, ProcessTransMsg,
            TransactionID, AuthCode, ApprovedAmount, ExtraData, ExtData, RefNum, BatchNum, Timestamp, TerminalID, MerchantID,
            HostTraceNum, HostCode, HostResponse, HostMessage, BatchMainCount, BatchMainAmount, TotalItemCount, TotalAmount,
            CCSaleCount, CCSaleAmount, CCRefundCount, CCRefundAmount, DCSaleCount, DCSaleAmount, DCRefundCount, DCRefundAmount,
            CreditCount, CreditAmount, DebitCount, DebitAmount, EBTCount, EBTAmount, GiftCount, GiftAmount,
            LoyaltyCount, LoyaltyAmount, CashCount, CashAmount, CHECKCount, CHECKAmount;

        internal static ResponseResult Empty(string code, string text) => new ResponseResult
        {
            ResultCode = code, ResultTxt = text, ErrorMessage = "", BatchNum = "0", BatchMainCount = "0", BatchMainAmount = "0.00",
            TotalItemCount = "0", TotalAmount = "0.00", CCSaleCount = "0", CCSaleAmount = "0.00", CCRefundCount = "0",
            CCRefundAmount = "0.00", DCSaleCount = "0", DCSaleAmount = "0.00", DCRefundCount = "0", DCRefundAmount = "0.00",
            CreditCount = "0", CreditAmount = "0.00", DebitCount = "0", DebitAmount = "0.00", EBTCount = "0", EBTAmount = "0.00",
            GiftCount = "0", GiftAmount = "0.00", LoyaltyCount = "0", LoyaltyAmount = "0.00", CashCount = "0", CashAmount = "0.00",
            CHECKCount = "0", CHECKAmount = "0.00", ApprovedAmount = "0.00", Timestamp = System.DateTime.Now.ToString("yyyyMMddHHmmss")
        };
    }

    /// <summary>Elavon: a settlement is done when ResultTxt is "SCHEDULED FOR SETTLEMENT".</summary>
    public class ProcessElavon
    {
        public ResponseResult ProcessTransaction(CardInfo card) => Terminal.Approve
            ? ResponseResult.Empty("0", "SCHEDULED FOR SETTLEMENT") : ResponseResult.Empty("1", Terminal.DeclinedText);
    }

    /// <summary>Precidia: done when ResultCode is "APPROVED".</summary>
    public class ProcessPrecidia
    {
        public ResponseResult ProcessTransaction(CardInfo card) => Terminal.Approve
            ? ResponseResult.Empty("APPROVED", "BATCH CLOSED") : ResponseResult.Empty(Terminal.DeclinedText, "Batch not closed");
    }

    /// <summary>MerchantWarehouse: done when ResultCode is "SUCCESS".</summary>
    public class ProcessMerchantWarehouse
    {
        public ResponseResult ProcessTransaction(CardInfo card)
        {
            ResponseResult r = Terminal.Approve ? ResponseResult.Empty("SUCCESS", "") : ResponseResult.Empty(Terminal.DeclinedText, "");
            if (!Terminal.Approve) r.ErrorMessage = "Batch not settled";
            return r;
        }
    }

    /// <summary>PAX POSLink: the link answers "OK"; the batch answers ResultTxt "OK" only when settled.</summary>
    public class ProcessPOSLink
    {
        public static string IP, Timeout, Port, MacAddress, CaptureSignature;
        private CardInfo card;

        public static void SetCommunication(string ip, string timeout, string port, string macAddress, string captureSignature)
        {
            IP = ip; Timeout = timeout; Port = port; MacAddress = macAddress; CaptureSignature = captureSignature;
        }

        public void ProcessBatch(CardInfo card) => this.card = card;

        public ResponseResult SettleCredit()
        {
            ResponseResult r = ResponseResult.Empty(null, null);
            r.ProcessTransCode = "OK";
            r.ProcessTransMsg = "OK";
            return r;
        }

        public ResponseResult GetBatchResponse() => Terminal.Approve
            ? ResponseResult.Empty("000000", "OK") : ResponseResult.Empty("100001", Terminal.DeclinedText);
    }

    /// <summary>Datacap: XML replies; CmdStatus "Success" only when approved.</summary>
    public class ProcessDatacap
    {
        public string GetBatchSummary(CardInfo card)
        {
            if (!Terminal.Approve) return Reply("Declined", "Batch summary declined", "");
            string summary = "<BatchSummary><OperatorID>" + SecurityElement.Escape(card.ECRRefNum ?? "") + "</OperatorID><BatchNo>1</BatchNo><BatchItemCount>0</BatchItemCount><NetBatchTotal>0.00</NetBatchTotal>";
            foreach (string name in new[] { "CreditPurchase", "CreditReturn", "DebitPurchase", "DebitReturn" })
                summary += "<" + name + "Count>0</" + name + "Count><" + name + "Amount>0.00</" + name + "Amount>";
            return Reply("Success", "BATCH SUMMARY", summary + "</BatchSummary>");
        }

        public string CloseBatch(CardInfo card) => Terminal.Approve ? Reply("Success", "BATCH CLOSED", "") : Reply("Declined", "Batch not closed", "");

        private static string Reply(string status, string text, string more) =>
            "<RStream><CmdResponse><CmdStatus>" + status + "</CmdStatus><TextResponse>" + text + "</TextResponse></CmdResponse>" + more + "</RStream>";
    }
}

/*
 * Builds the accounting-system form of a SaleID and keeps the source SaleID and its last-update
 * stamp.
 */
using Models.CSharp;
using Models.IntegrationAccSystem.DataModels;
using Models;
using POPsAPI.Pipe.AccountingSystem.Controllers;

namespace POPsAPI.CSharp
{
    public static class OtherExtensions
    {
        public static SaleIDAccounting ToAccountingSaleID(this SaleID saleID,
                                                          BaseController accountingSystem)
        {
            // The date comes from Hdate, and the controller turns CheckLink into the invoice
            // reference.
            SaleIDAccounting accOt = new SaleIDAccounting(saleID.Hdate.FromHdateOrCheckLinkToDate(), accountingSystem.FromCheckLinkToInvoiceRef(saleID.CheckLink));

            accOt.LastUpdate = saleID.SaleAcLastUpdate;
            accOt.SaleID = saleID;
            return accOt;
        }
    }
}

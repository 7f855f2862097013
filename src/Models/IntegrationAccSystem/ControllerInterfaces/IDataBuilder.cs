/*
 * A contract for turning POS records into accounting data models; each Make method takes a sale or
 * payment identifier, a customer code or an item name and returns the matching model.
 */
using System;
using Models.IntegrationAccSystem.DataModels;

namespace Models.IntegrationAccSystem.ControllerInterfaces
{
    /// <summary>Builds the accounting data models of a sale, payment, customer or item from the POS database.</summary>
    public interface IDataBuilder
    {
        PaymentMethod[] MakePaymentsMethod(SaleIDAccounting sale);
        PaymentMethod[] MakePaymentsMethodHouseAccount(HAPaymentID paymentID);
        Customer MakeCustomer(string customerCode);
        Invoice MakeInvoice(SaleIDAccounting saleAccounting);
        MenuItem MakeMenuItem(string name1);
        double ToControllerFraction(double value);
        RefundInvoice MakeRefundInvoiceLines(SaleIDAccounting saleId);
        VoidInvoice MakeVoidInvoiceLines(SaleIDAccounting saleId);
        DateTime GetLastUpdate(SaleIDAccounting saleAccounting);
        /// <summary>
        /// Takes payments, an amount, the remaining balance and a refund flag; the interface does
        /// not fix how they combine.
        /// </summary>
        double MakePaymentAmountDue(PaymentMethod[] payments, double paymentAmt, double remaningBalance, bool refund);
    }
}

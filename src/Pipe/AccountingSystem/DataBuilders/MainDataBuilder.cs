/*
 * Builds accounting-system records (invoices, refund and void invoices, customers, menu items and
 * payment lists) from point-of-sale rows read through static repositories. MakeInvoice does most
 * of the work. It turns each sale detail row into an item line followed by that item's tax lines,
 * then adds one line per sale-level charge column. The refund and void builders start from its
 * output and zero or reduce amounts on those lines in place. Each charge kind that MakeInvoice
 * checks must have a non-blank entry in the controller's ChargesMap, or building throws, and money
 * values are rounded to the controller's DecimalFraction through ToControllerFraction.
 */
using Models;
using Models.IntegrationAccSystem.DataModels;
using Models.IntegrationAccSystem.DataModels.Base;
using Models.IntegrationAccSystem.DataModels.Enum;
using POPsAPI.CSharp;
using POPsAPI.Helper;
using POPsAPI.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace POPsAPI.Pipe.AccountingSystem.DataBuilders
{
    /// <summary>
    /// The only instance state is the controller. All row data comes from static repository calls,
    /// so every call reads fresh from the repositories.
    /// </summary>
    internal class MainDataBuilder : Models.IntegrationAccSystem.ControllerInterfaces.IDataBuilder
    {
        /// <summary>
        /// Supplies ChargesMap, which gates and names charge lines, and DecimalFraction, which sets
        /// the rounding for every amount built here.
        /// </summary>
        public Controllers.BaseController Controller { get; }

        public MainDataBuilder(Controllers.BaseController controller) : base()
        {
            this.Controller = controller;
        }

        /// <summary>
        /// Sale payments come from the sale's accounting rows and go through the same row
        /// conversion as house-account payments.
        /// </summary>
        public virtual PaymentMethod[] MakePaymentsMethod(SaleIDAccounting sale)
        {
            var paymentTable = SalesRepository.GetSaleAc(sale.SaleID);

            return CreatePaymentFromAC(paymentTable);
        }

        public PaymentMethod[] MakePaymentsMethodHouseAccount(HAPaymentID paymentID)
        {
            var paymentTable = HouseAccountRepository.GetCustomerAc(paymentID);

            return CreatePaymentFromAC(paymentTable);
        }

        /// <summary>
        /// Each column goes through ?.ToString(), so a DBNull column becomes an empty string rather
        /// than null.
        /// </summary>
        public virtual Customer MakeCustomer(string customerCode)
        {
            var row = CustomerRepository.GetCustomer(customerCode);

            return new Customer()
            {
                CustomerCode = row["CUSTOMER_CODE"]?.ToString(),
                LastName = row["LASTNAME"]?.ToString(),
                FirstName = row["FIRSTNAME"]?.ToString(),
                Phone = row["PHONE"]?.ToString(),
                Mobile = row["MOBILE"]?.ToString(),
            };
        }

        /// <summary>
        /// Lines come out in a fixed order: per detail row, the item and then its TAX1 to TAX3
        /// lines, then discounts, then the surcharge, gratuity, delivery, table, surcharge-tax and
        /// delivery-tax lines. Charge lines whose single amount is zero or unparsable are left out.
        /// </summary>
        public virtual Invoice MakeInvoice(SaleIDAccounting saleAccounting)
        {
            var invoice = new Invoice();
            var invoiceLines = new List<InvoiceLine>();

            var row = SalesRepository.GetSale(saleAccounting.SaleID); //Sales Row

            // Date and invoice number come from the accounting id, not from the sale row.
            invoice.Date = saleAccounting.Date;
            invoice.InvoiceNumber = saleAccounting.InvoiceRef;
            // A DBNull customer code falls back to a fixed default code.
            invoice.CustomerCode = row["CUSTOMER_CODE"] is DBNull ? "10000000" : row["CUSTOMER_CODE"].ToString();
            // When SERVER_EMPCODE is blank, the memo is "Created By " with no name after it.
            invoice.Memo = $"Created By {(!string.IsNullOrWhiteSpace(row["SERVER_EMPCODE"]?.ToString()) ? ZENMETOR.Util.clsUtil.getempname(row["SERVER_EMPCODE"]?.ToString()) : "")}";
            // This is the same date GetLastUpdate returns.
            invoice.LastUpdate = SalesRepository.GetSaleAcMaxDate(saleAccounting.SaleID);

            // Reused by every charge block below, and each block assigns it before testing it for
            // null.
            InvoiceLine line = null;

            var saleDetails = SalesRepository.GetSaleDetails(saleAccounting.SaleID);

            foreach (DataRow detailRow in saleDetails.Rows)
            {
                // The item's identity goes in front of its tax lines' identity, so that a refund
                // pairs each tax line with the same item's.
                InvoiceLine itemLine = CreateMenuItemLine(detailRow);
                invoiceLines.Add(itemLine);

                // Any value other than "0" enters this block, including a DBNull column, because
                // DBNull gives "" here. In that case the mapping is still required, but
                // CreateChargeLine returns null on the empty TAX1 text.
                if (detailRow["TAXTYPE1"]?.ToString() != "0")
                {
                    if (CanInsertCharge("TAX 1"))
                    {
                        line = CreateChargeLine(InvoiceLineType.Tax, detailRow, "TAX1", "TAX 1", false);

                        // For example, item identity "M013" and column "TAX1" give "M013TAX1".
                        if (line != null) { line.Idenetity = itemLine.Idenetity + line.Idenetity; invoiceLines.Add(line); }
                    }
                    else
                    {
                        throw new Exception("[TAX1] is not configure");
                    }
                }

                if (detailRow["TAXTYPE2"]?.ToString() != "0")
                {
                    if (CanInsertCharge("TAX 2"))
                    {
                        line = CreateChargeLine(InvoiceLineType.Tax, detailRow, "TAX2", "TAX 2", false);

                        if (line != null) { line.Idenetity = itemLine.Idenetity + line.Idenetity; invoiceLines.Add(line); }
                    }
                    else
                    {
                        throw new Exception("[TAX2] is not configure");
                    }
                }

                if (detailRow["TAXTYPE3"]?.ToString() != "0")
                {
                    if (CanInsertCharge("TAX 3"))
                    {
                        line = CreateChargeLine(InvoiceLineType.Tax, detailRow, "TAX3", "TAX 3", false);

                        if (line != null) { line.Idenetity = itemLine.Idenetity + line.Idenetity; invoiceLines.Add(line); }
                    }
                    else
                    {
                        throw new Exception("[TAX3] is not configure");
                    }
                }
            }

            // The Discount mapping is required even when the sale has no discount rows.
            if (CanInsertCharge("Discount"))
            {
                var discounts = SalesRepository.GetSaleDiscounts(saleAccounting.SaleID, true);

                foreach (DataRow discount in discounts)
                {
                    // Each discount row's DC_AMT becomes its own line. CreateChargeLine negates
                    // the amount because of the discount type.
                    line = CreateChargeLine(IsItemOrAmountDiscount(discount), discount, "DC_AMT", "Discount", true);

                    if (line != null) { invoiceLines.Add(line); }
                }
            }
            else
            {
                throw new Exception("[Discount] is not configure");
            }

            // From here on, amounts come from the sale header row, so each of these charges yields
            // at most one line per invoice.
            if (CanInsertCharge("Surcharge"))
            {
                line = CreateChargeLine(InvoiceLineType.Charge, row, "SURCHARGE", "Surcharge", false);

                if (line != null) { invoiceLines.Add(line); }
            }
            else
            {
                throw new Exception("[Surcharge] is not configure");
            }

            if (CanInsertCharge("Gratuity"))
            {
                line = CreateChargeLine(InvoiceLineType.Gratuity, row, "TIP_AMT", "Gratuity", false);

                if (line != null) { invoiceLines.Add(line); }
            }
            else
            {
                throw new Exception("[Gratuity] is not configure");
            }

            if (CanInsertCharge("Delivery Charge"))
            {
                line = CreateChargeLine(InvoiceLineType.DeliveryCharge, row, "DEL_CHARGE", "Delivery Charge", false);

                if (line != null) { invoiceLines.Add(line); }
            }
            else
            {
                throw new Exception("[Delivery Charge] is not configure");
            }

            if (CanInsertCharge("Table Charge"))
            {
                line = CreateChargeLine(InvoiceLineType.TableCharge, row, "TABLE_CHARGE", "Table Charge", false);

                if (line != null) { invoiceLines.Add(line); }
            }
            else
            {
                throw new Exception("[Table Charge] is not configure");
            }

            if (CanInsertCharge("Surcharge Tax"))
            {
                line = CreateChargeLine(InvoiceLineType.Tax, row, "SURCHARGE_TAX", "Surcharge Tax", false);

                if (line != null) { invoiceLines.Add(line); }
            }
            else
            {
                throw new Exception("[Surcharge Charge TAX] is not configure");
            }

            if (CanInsertCharge("Delivery Charge Tax"))
            {
                line = CreateChargeLine(InvoiceLineType.Tax, row, "DEL_CHARGE_TAX", "Delivery Charge Tax", false);

                if (line != null) { invoiceLines.Add(line); }
            }
            else
            {
                throw new Exception("[Delivery Charge TAX] is not configure");
            }

            invoice.Lines = invoiceLines.ToArray();

            return invoice;
        }

        /// <summary>
        /// True only when ChargesMap has this exact key with a non-blank value. CreateChargeLine
        /// later copies that value into ItemRef.
        /// </summary>
        private bool CanInsertCharge(string field)
        {
            return Controller.ConfigurationSettings.MappingConfig.ChargesMap.Any(o => o.Key == field && !string.IsNullOrWhiteSpace(o.Value));
        }

        /// <summary>
        /// Returns AmountDiscount when BAS_DC is exactly "DC000" or SALE_DID is "0". Every other
        /// discount row is an ItemDiscount.
        /// </summary>
        private InvoiceLineType IsItemOrAmountDiscount(DataRow discount)
        {
            if (discount["BAS_DC"].ToString() == "DC000")
            {
                return InvoiceLineType.AmountDiscount;
            }

            if (discount["SALE_DID"].ToString() == "0")
            {
                return InvoiceLineType.AmountDiscount;
            }

            return InvoiceLineType.ItemDiscount;
        }

        /// <summary>
        /// The identity is ITEM_SUBMENU followed by SNO. On a refund row (non-blank REFUND_LINK) it
        /// uses REFUND_SNO instead, so it matches the original item's identity.
        /// </summary>
        private InvoiceLine CreateMenuItemLine(DataRow detail)
        {
            string id = "";

            if (string.IsNullOrWhiteSpace(detail["REFUND_LINK"]?.ToString()))
            {
                id = detail["ITEM_SUBMENU"].ToString() + detail["SNO"].ToString();
            }
            else
            {
                id = detail["ITEM_SUBMENU"].ToString() + detail["REFUND_SNO"].ToString();
            }

            var invoiceLine = new InvoiceLine(id, InvoiceLineType.MenuItem)
            {
                ItemRef = ItemRepository.GetNameByItemCode(detail["ITEM_SUBMENU"].ToString()),
                Discription = "Item",
                Qty = ToControllerFraction(ZENMETOR.Util.clsUtil.str2float(detail["QTY"].ToString())),
            };

            // Rate is taken from the rounded gross amount before any tax is removed. For example,
            // SPRICE 2.50 and QTY 4 give Amount 10.00 and Rate 2.50.
            invoiceLine.Amount = ToControllerFraction(ZENMETOR.Util.clsUtil.str2float(detail["SPRICE"].ToString()) * ZENMETOR.Util.clsUtil.str2float(detail["QTY"].ToString()));

            invoiceLine.Rate = ToControllerFraction((double)(invoiceLine.Amount / invoiceLine.Qty));

            // For each slot typed "2", that slot's tax is taken out of the item amount, while
            // MakeInvoice still adds the slot's own tax line. With TAX1 0.91, the 10.00 item
            // becomes 9.09 and its tax line is 0.91, and the Rate stays 2.50.
            if (detail["TAXTYPE1"]?.ToString() == "2") { invoiceLine.Amount = ToControllerFraction((double)invoiceLine.Amount - ZENMETOR.Util.clsUtil.str2float(detail["TAX1"]?.ToString())); }
            if (detail["TAXTYPE2"]?.ToString() == "2") { invoiceLine.Amount = ToControllerFraction((double)invoiceLine.Amount - ZENMETOR.Util.clsUtil.str2float(detail["TAX2"]?.ToString())); }
            if (detail["TAXTYPE3"]?.ToString() == "2") { invoiceLine.Amount = ToControllerFraction((double)invoiceLine.Amount - ZENMETOR.Util.clsUtil.str2float(detail["TAX3"]?.ToString())); }

            return invoiceLine;
        }

        /// <summary>
        /// The line identity is the column string itself. That is how charge lines pair with a
        /// refund invoice's lines of the same column.
        /// </summary>
        private InvoiceLine CreateChargeLine(InvoiceLineType type, DataRow row, string valueColumn, string itemNameOrCode, bool taxable)
        {
            var invoiceLine = new InvoiceLine(valueColumn, type);

            double amountValue = 0;

            // valueColumn may name several columns joined by '+'. Their values are summed.
            string[] valueColumns = valueColumn.Split('+');

            if (valueColumns == null) { return null; }

            if (valueColumns.Length == 1)
            {
                // With a single column, text that doesn't parse (such as "" from DBNull) or a zero
                // value gives no line at all.
                if (!double.TryParse(row[valueColumn].ToString(), out amountValue)) { return null; }
                if (amountValue == 0) { return null; }

                if (type == InvoiceLineType.AmountDiscount || type == InvoiceLineType.ItemDiscount)
                {
                    // Discounts become negative: a DC_AMT of 3.00 gives -3.00. The multi-column
                    // path below neither negates nor drops zero totals.
                    amountValue *= -1;
                }
            }
            else
            {
                foreach (string column in valueColumns)
                {
                    // Columns that don't parse are skipped. For example, "A+B" with 1.5 and ""
                    // sums to 1.5.
                    if (double.TryParse(row[column].ToString(), out double v))
                    {
                        amountValue += v;
                    }
                }
            }

            // Only the names "TAX 1" to "TAX 3" get a description here, built from the configured
            // tax names. Non-tax lines get "POPs " plus the charge name.
            if (type == InvoiceLineType.Tax)
            {
                var taxes = Util.GetTaxesInfo();

                switch (itemNameOrCode)
                {
                    case "TAX 1":
                        invoiceLine.Discription = $"Item {taxes.Tax1Name}";
                        break;

                    case "TAX 2":
                        invoiceLine.Discription = $"Item {taxes.Tax2Name}";
                        break;

                    case "TAX 3":
                        invoiceLine.Discription = $"Item {taxes.Tax3Name}";
                        break;
                }
            }
            else
            {
                invoiceLine.Discription = $"POPs {itemNameOrCode}";
            }

            invoiceLine.ItemRef = Controller.ConfigurationSettings.MappingConfig.ChargesMap.FirstOrDefault(o => o.Key == itemNameOrCode).Value;
            // With a quantity of 1, Rate always equals Amount.
            invoiceLine.Qty = 1;
            invoiceLine.Amount = ToControllerFraction(amountValue);
            invoiceLine.Rate = ToControllerFraction((double)(invoiceLine.Amount / invoiceLine.Qty));

            return invoiceLine;
        }

        /// <summary>
        /// Returns null when no item has this name. Price is always set to 0.
        /// </summary>
        public MenuItem MakeMenuItem(string name1)
        {
            var row = ItemRepository.GetItemByName(name1);

            if (row == null)
            {
                return null;
            }

            var tmp = new MenuItem();
            ((AddableItemBase)tmp).Name = row["NAME1"]?.ToString();
            tmp.BarCode = row["BARCODE"]?.ToString();
            tmp.Price = 0;
            // Taxable is true only when the three flags OR to exactly 1. For example, 1,0,0 gives
            // true and 0,0,0 gives false.
            tmp.Taxable = (ZENMETOR.Util.clsUtil.str2int32(row["TAX1CHK"].ToString()) | ZENMETOR.Util.clsUtil.str2int32(row["TAX2CHK"].ToString()) | ZENMETOR.Util.clsUtil.str2int32(row["TAX3CHK"].ToString())) == 1;
            return tmp;
        }

        /// <summary>
        /// Midpoints round away from zero. With DecimalFraction 2, 0.125 becomes 0.13 and -0.125
        /// becomes -0.13.
        /// </summary>
        public double ToControllerFraction(double value)
        {
            return Math.Round(value, (int)Controller.DecimalFraction, MidpointRounding.AwayFromZero);
        }

        public RefundInvoice MakeRefundInvoiceLines(SaleIDAccounting saleId)
        {
            var refundSale = SalesRepository.GetSaleIDByRefundLink(saleId.SaleID).ToAccountingSaleID(Controller);

            // A sale with no refund made against it gives no refund invoice.
            if (refundSale == null) { return null; }

            // Both invoices are built fresh, and only the original's lines are changed and
            // returned.
            var originalInvoice = MakeInvoice(saleId);
            var refundInvoice = MakeInvoice(refundSale);

            // Equal menu-item counts are handled as a full void (every original line zeroed), not
            // paired line by line. For example, 3 original items with 3 refunded zeroes
            // everything, while 3 with 1 refunded pairs lines.
            bool itemCountSame = originalInvoice.Lines.Count(o => o.Type == InvoiceLineType.MenuItem) == refundInvoice.Lines.Count(o => o.Type == InvoiceLineType.MenuItem);

            var pairedRefundLines = new HashSet<InvoiceLine>();
            foreach (var line in originalInvoice.Lines)
            {
                if (itemCountSame) //VOID
                {
                    VoidLineFinential(line);
                    if (line.Type == InvoiceLineType.MenuItem) { line.RefundedMenuItem = true; }
                }
                else
                {
                    // Menu-item identities pair up because refund detail rows build their id from
                    // REFUND_SNO, which points back at the original SNO, and an item's tax lines
                    // carry the item's id. Other charge lines use their column name as identity;
                    // several of them (discounts) pair in order, each refund line once.
                    var refundLine = refundInvoice.Lines.FirstOrDefault(o => o.Idenetity == line.Idenetity && !pairedRefundLines.Contains(o));

                    // Original lines with no matching refund line keep their amounts unchanged.
                    if (refundLine != null)
                    {
                        pairedRefundLines.Add(refundLine);
                        switch (refundLine.Type)
                        {
                            // A matched item keeps a non-negative quantity, loses its amount and
                            // rate, and is flagged as refunded. Matched tax, discount and charge
                            // lines are reduced by the refund's amount instead.
                            case InvoiceLineType.MenuItem:
                                line.Qty = Math.Abs(line.Qty.HasValue ? line.Qty.GetValueOrDefault() : 0);
                                line.Amount = 0;
                                line.Rate = 0;
                                line.RefundedMenuItem = true;
                                break;

                            default:
                                SubstractLineFinential(line, refundLine);
                                break;
                        }
                    }
                }
            }

            // LastUpdate comes from the original sale, and the memo names the employee recorded
            // for the original sale id.
            return new RefundInvoice()
            {
                Lines = originalInvoice.Lines,
                LastUpdate = originalInvoice.LastUpdate,
                Memo = $"Refund by: { SalesRepository.GetEmpNameOfSale(saleId.SaleID)}",
            };
        }

        /// <summary>
        /// Every line of the sale's invoice is zeroed, and the quantities are kept as non-negative
        /// values.
        /// </summary>
        public VoidInvoice MakeVoidInvoiceLines(SaleIDAccounting saleId)
        {
            var invoice = MakeInvoice(saleId);

            foreach (var item in invoice.Lines)
            {
                VoidLineFinential(item);
            }

            return new VoidInvoice()
            {
                Lines = invoice.Lines,
                LastUpdate = invoice.LastUpdate,
                Memo = $"Void by: {SalesRepository.GetEmpNameOfSale(saleId.SaleID)}",
            };
        }

        /// <summary>
        /// Nothing changes when either line has no amount.
        /// </summary>
        private void SubstractLineFinential(InvoiceLine line, InvoiceLine substractor)
        {
            if (line.Amount != null)
            {
                if (substractor.Amount != null)
                {
                    // Sizes are compared, not signed values. An original of 12.00 with a refund of
                    // -4.00 leaves 8.00; the result keeps the original's sign and flips it if the
                    // refund is larger.
                    double amount = (line.Amount.Value < 0 ? -1 : 1) * (Math.Abs(line.Amount.Value) - Math.Abs(substractor.Amount.Value)); //Final amount after substract;

                    line.Qty = Math.Abs(line.Qty.HasValue ? line.Qty.GetValueOrDefault() : 0);
                    line.Amount = ToControllerFraction(amount);
                    // Rate is the remaining amount over the now non-negative quantity. For
                    // example, 8.00 over a quantity of 2 gives 4.00.
                    line.Rate = ToControllerFraction((double)(amount / line.Qty));
                }
            }
        }

        /// <summary>
        /// Lines without an amount are left as they are. All other lines keep the size of their
        /// quantity and get zero amount and rate.
        /// </summary>
        private void VoidLineFinential(InvoiceLine line)
        {
            if (line.Amount != null)
            {
                line.Qty = Math.Abs(line.Qty.HasValue ? line.Qty.GetValueOrDefault() : 0);
                line.Amount = 0;
                line.Rate = 0;
            }
        }

        public DateTime GetLastUpdate(SaleIDAccounting saleAccounting)
        {
            return SalesRepository.GetSaleAcMaxDate(saleAccounting.SaleID);
        }

        /// <summary>
        /// For a refund, the result is the balance plus the size of all payments received, minus
        /// the size of this payment. With balance 0, receipts summing to -20 and a payment of 5,
        /// that gives 15. Otherwise the result is the smaller of the payment and the balance: a
        /// payment of 30 against a balance of 25 gives 25.
        /// </summary>
        public double MakePaymentAmountDue(PaymentMethod[] payments, double paymentAmt, double remaningBalance, bool refund)
        {
            double amountDue = 0;

            if (refund)
            {
                amountDue = ToControllerFraction(remaningBalance + Math.Abs(payments.Sum(o => o.Received)) - Math.Abs(paymentAmt));
            }
            else
            {
                if (paymentAmt > remaningBalance)
                {
                    amountDue = remaningBalance;
                }
                else
                {
                    amountDue = paymentAmt;
                }
            }

            return amountDue;
        }

        /// <summary>
        /// Builds one payment per row, in row order, with its type taken from PAY_TYPE. REG_DATE
        /// goes through DateTime.Parse, which throws on text it can't parse.
        /// </summary>
        private PaymentMethod[] CreatePaymentFromAC(DataTable dt)
        {
            var payments = new List<PaymentMethod>();

            foreach (DataRow dr in dt.Rows)
            {
                var payment = new PaymentMethod(dr["PAY_TYPE"].ToString());
                payment.Hdate = dr["HDATE"].ToString();
                payment.Hno = dr["HNO"].ToString();
                payment.Sno = dr["SNO"].ToString();
                payment.PaymentDateTime = DateTime.Parse(dr["REG_DATE"].ToString());
                payment.Received = ZENMETOR.Util.clsUtil.str2float(dr["APPAMT"].ToString());

                payments.Add(payment);
            }

            return payments.ToArray();
        }
    }
}

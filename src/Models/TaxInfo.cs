/*
 * Holds the shop's tax setup, built in one constructor call that copies its 23 arguments into the
 * same-named properties. GetSumTaxRate is the only value worked out from them. The setters stay
 * public, so a caller can change a rate afterwards. The sum follows at once, because it is
 * computed on each call rather than stored.
 */
namespace Models
{
    /// <summary>
    /// The shop's three taxes (BAS_D CF101–103, ids from CF109): names, rates, whether each is
    /// hidden (rate 0) and whether it also applies to the surcharge, the delivery charge and tips.
    /// </summary>
    public class TaxInfo
    {
        public string Tax1Name { get; set; }
        public string Tax2Name { get; set; }
        public string Tax3Name { get; set; }
        /// <summary>
        /// These two names are kept apart from Tax1Name to Tax3Name, so the label for the
        /// delivery-charge or surcharge tax can differ from the item tax names.
        /// </summary>
        public string DelChargeTaxName { get; set; }
        public string SurchargeTaxName { get; set; }
        public string Tax1ID { get; set; }
        public string Tax2ID { get; set; }
        public string Tax3ID { get; set; }
        public bool Tax1Hide { get; set; }
        public bool Tax2Hide { get; set; }
        public bool Tax3Hide { get; set; }
        public double Tax1Rate { get; set; }
        public double Tax2Rate { get; set; }
        public double Tax3Rate { get; set; }
        public bool Tax1IncludeSurcharge { get; set; }
        public bool Tax2IncludeSurcharge { get; set; }
        public bool Tax3IncludeSurcharge { get; set; }
        public bool Tax1IncludeDelCharge { get; set; }
        public bool Tax2IncludeDelCharge { get; set; }
        public bool Tax3IncludeDelCharge { get; set; }
        public bool Tax1IncludeTip { get; set; }
        public bool Tax2IncludeTip { get; set; }
        public bool Tax3IncludeTip { get; set; }

        /// <summary>
        /// There are twenty-three positional parameters, most in runs of three bools or three
        /// doubles of one type, so swapping two neighbours still compiles. Pass them by name to
        /// keep each tax's flags on the right tax.
        /// </summary>
        public TaxInfo(string tax1Name, string tax2Name, string tax3Name, string delChargeTaxName, string surchargeTaxName,
            string tax1ID, string tax2ID, string tax3ID, bool tax1Hide, bool tax2Hide, bool tax3Hide,
            double tax1Rate, double tax2Rate, double tax3Rate,
            bool tax1IncludeSurcharge, bool tax2IncludeSurcharge, bool tax3IncludeSurcharge,
            bool tax1IncludeDelCharge, bool tax2IncludeDelCharge, bool tax3IncludeDelCharge,
            bool tax1IncludeTip, bool tax2IncludeTip, bool tax3IncludeTip)
        {
            Tax1Name = tax1Name;
            Tax2Name = tax2Name;
            Tax3Name = tax3Name;
            DelChargeTaxName = delChargeTaxName;
            SurchargeTaxName = surchargeTaxName;
            Tax1ID = tax1ID;
            Tax2ID = tax2ID;
            Tax3ID = tax3ID;
            Tax1Hide = tax1Hide;
            Tax2Hide = tax2Hide;
            Tax3Hide = tax3Hide;
            Tax1Rate = tax1Rate;
            Tax2Rate = tax2Rate;
            Tax3Rate = tax3Rate;
            Tax1IncludeSurcharge = tax1IncludeSurcharge;
            Tax2IncludeSurcharge = tax2IncludeSurcharge;
            Tax3IncludeSurcharge = tax3IncludeSurcharge;
            Tax1IncludeDelCharge = tax1IncludeDelCharge;
            Tax2IncludeDelCharge = tax2IncludeDelCharge;
            Tax3IncludeDelCharge = tax3IncludeDelCharge;
            Tax1IncludeTip = tax1IncludeTip;
            Tax2IncludeTip = tax2IncludeTip;
            Tax3IncludeTip = tax3IncludeTip;
        }

        /// <summary>Sum of the three rates; a charge's tax is split among the taxes in proportion to their rates.</summary>
        public double GetSumTaxRate()
        {
            // With rates 5, 3 and 2 this returns 10. The Hide flags are not read. When all three
            // rates are 0 the result is 0, so a caller that divides by it must handle that case.
            return Tax1Rate + Tax2Rate + Tax3Rate;
        }
    }
}

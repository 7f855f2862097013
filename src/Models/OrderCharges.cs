namespace Models
{
    /// <summary>Charges of a sale printed (and taken off the net total) on a sale bill.</summary>
    public class OrderCharges
    {
        public double Tax { get; set; }
        public double Surcharge { get; set; }
        public double Tip { get; set; }
        public double DelCharge { get; set; }
        public double TableCharge { get; set; }
    }
}

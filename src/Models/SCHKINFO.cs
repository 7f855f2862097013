namespace Models
{
    /// <summary>One check to settle: SALEDATE + CHECK_NO and the table, customer and staff on it.</summary>
    public class SCHKINFO
    {
        public string saledate { get; set; }
        public string check_num { get; set; }
        public string tab_code { get; set; }
        public string customercode { get; set; }
        public string regempcode { get; set; }
        public string DelEmpCode { get; set; }
        public string pagerNo { get; set; }
    }
}

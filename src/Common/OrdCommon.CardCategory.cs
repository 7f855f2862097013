namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>The PAY_MST.Field20 category code of a card brand: the codes are the brand names (AMEX, VISA, …).</summary>
        static string AmexCardCategoryCode(string brand)
        {
            return brand;
        }
    }
}

namespace Models.IntegrationAccSystem.ParametersEnum
{
    /// <summary>How much of an invoice to fetch: the header only, or with its lines.</summary>
    public enum InvoiceFetchParameters
    {
        Light,
        Heavy,
    }
}

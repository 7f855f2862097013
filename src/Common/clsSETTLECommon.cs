namespace POPsAPI.Common
{
    /// <summary>The house-account settlement context a caller may hand to Initializer.Init; it carries no state of its own.</summary>
    public class clsSETTLECommon
    {
    }
}

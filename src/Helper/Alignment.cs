namespace POPsAPI.Helper
{
    /// <summary>Horizontal alignment of a receipt line.</summary>
    public enum Alignment
    {
        Left,
        Middle,
        Right
    }
}

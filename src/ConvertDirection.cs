namespace RTL_2
{
    /// <summary>
    /// Forward reorders the words of an RTL run into visual order; Backward keeps their logical
    /// order.
    /// </summary>
    public enum ConvertDirection
    {
        Forward,
        Backward
    }
}

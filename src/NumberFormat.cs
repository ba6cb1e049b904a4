namespace RTL_2
{
    /// <summary>
    /// The digits that a conversion writes. Context keeps each digit as it is written, English
    /// turns Eastern digits into Western ones, Arabic and Farsi turn Western digits into their own.
    /// </summary>
    public enum NumberFormat
    {
        Context,
        English,
        Arabic,
        Farsi
    }
}

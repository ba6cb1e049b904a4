namespace RTL_2
{
    /// <summary>
    /// What a piece of text holds, as found by Common.GenerateTextState.
    /// </summary>
    public class PhraseState
    {
        public bool HasRTLCharacter { get; set; }

        public bool IsPunctuation { get; set; }

        public bool IsWhiteSpace { get; set; }

        public bool IsLTRTextOnly { get; set; }

        public bool IsEngMath { get; set; }

        public bool IsLTRNumber { get; set; }
    }
}

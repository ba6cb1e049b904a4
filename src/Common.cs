using System.Linq;

namespace RTL_2
{
    /// <summary>
    /// Character classes and small rules that RTLService's reordering and shaping rest on.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The letters that the letter after them cannot join: the alef forms, hamza, waw, teh
        /// marbuta and the dal and reh families.
        /// </summary>
        private const string RightJoiningLetters = "ءآأإاٲٳﺁﺃﺇﺍؤةدډذرړزژوۆۉ";

        public static bool IsPunctuationMarks(char c)
        {
            return char.IsPunctuation(c) || char.IsSymbol(c);
        }

        /// <summary>
        /// A Western, Arabic-Indic or Extended Arabic-Indic digit.
        /// </summary>
        public static bool IsAnyDigit(char c)
        {
            return IsWesternDigit(c)
                   || (c >= '\u0660' && c <= '\u0669')
                   || (c >= '\u06F0' && c <= '\u06F9');
        }

        private static bool IsWesternDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        public static bool IsHebrew(char c)
        {
            return (c >= '\u0590' && c <= '\u05FF') || (c >= '\uFB1D' && c <= '\uFB4F');
        }

        /// <summary>
        /// A Hebrew or Arabic-script character, its presentation forms included; digits are not
        /// RTL.
        /// </summary>
        public static bool IsAnyRTL(char c)
        {
            if (IsAnyDigit(c))
                return false;

            return (c >= '\u0590' && c <= '\u08FF')
                   || (c >= '\uFB1D' && c <= '\uFDFF')
                   || (c >= '\uFE70' && c <= '\uFEFF');
        }

        public static bool IsAnyLTR(char c)
        {
            return char.IsLetterOrDigit(c) && !IsAnyRTL(c);
        }

        public static bool IsRTLVowel(char c)
        {
            return (c >= '\u064B' && c <= '\u065F') || c == '\u0670';
        }

        /// <summary>
        /// True when the letter after c cannot join it: a right-joining letter, a vowel mark, or
        /// any character that is not RTL.
        /// </summary>
        public static bool IsRTLSeparatedChar(char c)
        {
            return RightJoiningLetters.IndexOf(c) >= 0 || IsRTLVowel(c) || !IsAnyRTL(c);
        }

        /// <summary>
        /// In a word reversed to visual order, current is an alef form and next the lam before it.
        /// Gives the lam-alef ligature as a "0x" string, final when the letter before the lam
        /// joins it, else isolated.
        /// </summary>
        public static bool IsLamAlef(
            char current,
            char next,
            char next2,
            char next3,
            bool next2IsRTLNotSeparated,
            out string replacingChar)
        {
            replacingChar = "";
            if (next != '\u0644')
                return false;

            switch (current)
            {
                case '\u0622':
                case '\uFE81':
                    replacingChar = next2IsRTLNotSeparated ? "0xFEF6" : "0xFEF5";
                    break;

                case '\u0623':
                case '\u0672':
                case '\uFE83':
                    replacingChar = next2IsRTLNotSeparated ? "0xFEF8" : "0xFEF7";
                    break;

                case '\u0625':
                case '\u0673':
                case '\uFE87':
                    replacingChar = next2IsRTLNotSeparated ? "0xFEFA" : "0xFEF9";
                    break;

                case '\u0627':
                case '\uFE8D':
                    replacingChar = next2IsRTLNotSeparated ? "0xFEFC" : "0xFEFB";
                    break;

                default:
                    return false;
            }

            return true;
        }

        public static PhraseState GenerateTextState(string text)
        {
            bool notEmpty = text.Length > 0;
            bool hasRTLCharacter = text.Any(IsAnyRTL);
            return new PhraseState()
            {
                HasRTLCharacter = hasRTLCharacter,
                IsWhiteSpace = notEmpty && text.All(char.IsWhiteSpace),
                IsPunctuation = notEmpty && text.All(IsPunctuationMarks),
                IsLTRNumber = notEmpty && text.All(IsWesternDigit),
                IsEngMath = text.Any(IsWesternDigit) && text.All(c => IsWesternDigit(c) || IsPunctuationMarks(c)),
                IsLTRTextOnly = !hasRTLCharacter && text.Any(c => char.IsLetter(c) && IsAnyLTR(c))
            };
        }

        /// <summary>
        /// Mirrors a bracket-like sign for an RTL base. The ornate parentheses are already drawn
        /// for right-to-left Arabic, so they are swapped only for other scripts.
        /// </summary>
        public static char ReverseBlockSign(char c, bool isArabic, bool forceRTL)
        {
            if (forceRTL)
                return c;

            switch (c)
            {
                case '(':
                    return ')';
                case ')':
                    return '(';
                case '[':
                    return ']';
                case ']':
                    return '[';
                case '{':
                    return '}';
                case '}':
                    return '{';
                case '<':
                    return '>';
                case '>':
                    return '<';
                case '«':
                    return '»';
                case '»':
                    return '«';
                case '\uFD3E':
                    return isArabic ? c : '\uFD3F';
                case '\uFD3F':
                    return isArabic ? c : '\uFD3E';
                default:
                    return c;
            }
        }
    }
}

/*
 * Checks RTLService end to end through its public Convert and ConvertWordWrap calls, comparing
 * each output with expected presentation-form strings in visual order. The shaped words Salam and
 * Donya serve as building blocks for several expected values.
 */
using RTL_2;
using Xunit;

namespace RTL_2.Tests
{
    /// <summary>
    /// RTLService keeps its settings in static fields, so all of its tests stay in this one class,
    /// which xunit runs one test at a time.
    /// </summary>
    public class RTLServiceTests
    {
        /// <summary>
        /// Shaped "سلام" in visual order; its middle character is the final lam-alef, chosen in
        /// IsLamAlef because the seen before the lam joins it.
        /// </summary>
        private const string Salam = "\uFEE1\uFEFC\uFEB3";
        private const string Donya = "\uFE8E\uFEF4\uFEE7\uFEA9";

        [Fact]
        public void Convert_ShapesAndOrdersAFarsiLine()
        {
            // Forward puts the second logical word first, so Donya leads the line.
            Assert.Equal(Donya + " " + Salam, RTLService.Convert("سلام دنیا"));
        }

        [Fact]
        public void ConvertWordWrap_BreaksALongLineWithTheFirstWordsFirst()
        {
            string output = RTLService.ConvertWordWrap(
                "سلام دنیا زیبا است", 60f, new UnityFontInfo { FontSize = 14 });

            string[] lines = output.Split('\n');
            Assert.True(lines.Length > 1, output);
            // In visual order the first logical word sits at the right end of the first line.
            Assert.EndsWith(Salam, lines[0]);
        }

        /// <summary>
        /// A lam-alef alone takes the isolated ligature, since no letter joins the lam; after a beh
        /// it takes the final one.
        /// </summary>
        [Theory]
        [InlineData("بدب", "\uFE8F\uFEAA\uFE91")]
        [InlineData("لا", "\uFEFB")]
        [InlineData("بلا", "\uFEFC\uFE91")]
        [InlineData("الله", "\uFDF2")]
        public void Convert_JoinsLettersAndLigatures(string input, string expected)
        {
            Assert.Equal(expected, RTLService.Convert(input));
        }

        /// <summary>
        /// ReverseBlockSign keeps the ornate parentheses as written around Arabic but swaps them
        /// around Hebrew.
        /// </summary>
        [Theory]
        [InlineData("(سلام)", "(" + Salam + ")")]
        [InlineData("﴿بسم﴾", "\uFD3E\uFEE2\uFEB4\uFE91\uFD3F")]
        [InlineData("﴿שלום﴾", "\uFD3Fםולש\uFD3E")]
        public void Convert_MirrorsBracketsAndOrnateParenthesesOnlyOutsideArabic(string input, string expected)
        {
            Assert.Equal(expected, RTLService.Convert(input));
        }

        [Fact]
        public void Convert_KeepsASignBetweenLTRCharactersFromIndexZero()
        {
            // The number stays whole, with the period between its two digits kept in place.
            Assert.Equal("\uFEE5\uFE8E\uFEE3\uFEEE\uFE97 1.5", RTLService.Convert("1.5 تومان"));
        }

        [Theory]
        [InlineData("hello سلام world", "hello " + Salam + " world")]
        [InlineData("hello سلام دنیا world", "hello " + Donya + " " + Salam + " world")]
        [InlineData("سلام hello دنیا", Donya + " hello " + Salam)]
        public void Convert_PlacesRTLRunsBetweenLTRWords(string input, string expected)
        {
            Assert.Equal(expected, RTLService.Convert(input));
        }

        [Theory]
        [InlineData("456", NumberFormat.Farsi, "۴۵۶")]
        [InlineData("456", NumberFormat.Arabic, "٤٥٦")]
        [InlineData("۴۵۶", NumberFormat.English, "456")]
        [InlineData("۴۵۶", NumberFormat.Context, "۴۵۶")]
        public void Convert_WritesDigitsInTheNumberFormat(string input, NumberFormat numberFormat, string expected)
        {
            Assert.Equal(expected, RTLService.Convert(input, numberFormat));
        }

        [Fact]
        public void Convert_LeavesLTRTextAndKeepsLogicalOrderBackward()
        {
            Assert.Equal("hello, world", RTLService.Convert("hello, world"));
            Assert.Equal(Salam + " " + Donya,
                RTLService.Convert("سلام دنیا", NumberFormat.Context, ConvertDirection.Backward));
            // A null input gives an empty string rather than throwing.
            Assert.Equal("", RTLService.Convert(null));
        }
    }
}

using System.Linq;

namespace RTL_2
{
    /// <summary>
    /// A piece of the input: a sentence, a word, a run of white space, or a delimiter sign, which
    /// has a null State.
    /// </summary>
    public class Segment
    {
        public enum SegmentType
        {
            Sentence,
            Word,
            Space,
            Delimiter
        }

        public string Content { get; set; }

        public SegmentType Type { get; set; }

        public PhraseState State { get; set; }

        /// <summary>
        /// True when the segment needs converting: it holds an RTL character, or it holds a digit
        /// and the format is not Context.
        /// </summary>
        public bool HasAnyRTLCharOrNumber(NumberFormat numberFormat)
        {
            return State.HasRTLCharacter
                   || (numberFormat != NumberFormat.Context && Content.Any(Common.IsAnyDigit));
        }
    }
}

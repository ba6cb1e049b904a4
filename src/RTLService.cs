using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace RTL_2
{
    public static class RTLService
    {
        /// <summary>
        /// Joining form recorded for the last letter CheckChar shaped: "begin", "middle", "end", or
        /// "" after a reset. FixSentence clears it per sentence and FixChar clears it at a space.
        /// </summary>
        private static string PreviousForm = "";
        /// <summary>
        /// Takes the old value of PreviousForm each time CheckChar records a new form, so it lags
        /// PreviousForm by one recorded letter.
        /// </summary>
        private static string FormBeforePrevious = "";

        /// <summary>
        /// Number format of the call in progress, copied from the parameter by Convert and
        /// ConvertWordWrap and read by FixNumber, FixSentence and FixChar to pick digit glyphs and
        /// to decide which words skip shaping.
        /// </summary>
        private static NumberFormat NumberFormat = NumberFormat.Context;
        /// <summary>
        /// Set by every Convert call to IsLTRBase of its input, so it is true when the first
        /// significant character is not RTL, empty input included. A value assigned before Convert
        /// is overwritten; ConvertWordWrap reads it after each Convert to learn that line's base
        /// direction.
        /// </summary>
        public static bool ForceRTL = true;
        /// <summary>
        /// Result of IsArab for the current input, passed to Common.ReverseBlockSign whenever a
        /// single punctuation mark is swapped.
        /// </summary>
        private static bool IsArabic = false;
        /// <summary>
        /// Direction of the current call; FixOrderSentenceWords appends segments for Backward and
        /// prepends them for Forward, which decides whether a run of RTL words comes out reversed.
        /// </summary>
        private static ConvertDirection MConvertDirection = ConvertDirection.Forward;

        #region Public Functions

        /// <summary>
        /// Returns the display string for one input. The parameters are copied into static fields
        /// first because the helpers read those fields rather than taking arguments; then the
        /// segment list is built, reversed for an RTL base, and each qualifying sentence rewritten
        /// in place before all contents are concatenated.
        /// </summary>
        public static string Convert(
            string input,
            NumberFormat numberFormat = NumberFormat.Context,
            ConvertDirection convertDirection = ConvertDirection.Forward)
        {
            try
            {
                NumberFormat = numberFormat;
                MConvertDirection = convertDirection;
                // The first character that is not punctuation, whitespace or a digit decides the
                // base, so for "12 abc" the letter a decides and the leading number has no say.
                ForceRTL = IsLTRBase(input);
                IsArabic = IsArab(input);

                List<Segment> segments = CreateSegments(input);

                // With an RTL base the sentence and delimiter segments swap order so the first
                // sentence ends up on the right; the order inside each sentence is handled later
                // by FixSentence.
                if (ForceRTL == false)
                    segments = FixRTLContentSegments(segments);

                string output = "";
                for (int i = 0; i < segments.Count; i++)
                {
                    Segment segment = segments[i];

                    // Delimiter segments carry a null State and are copied as they are; a sentence
                    // with no RTL letter and no number for the current format also passes through
                    // unchanged.
                    if (segment.State != null && segment.HasAnyRTLCharOrNumber(numberFormat))
                        segment.Content = FixSentence(segment);

                    output += segment.Content;
                }

                return output;
            }
            catch
            {
                // Any exception, including the one a null input raises in IsLTRBase or a bad hex
                // string in ConvertFromHex, gives an empty string, never partial output.
                return "";
            }
        }

        /// <summary>
        /// Converts each line of input and breaks it to fit a pixel width as measured with the
        /// given font settings, joining the resulting lines with Environment.NewLine.
        /// </summary>
        public static string ConvertWordWrap(
            string input,
            float elementWidth,
            UnityFontInfo fontInfo = null,
            NumberFormat numberFormat = NumberFormat.Context,
            ConvertDirection convertDirection = ConvertDirection.Forward)
        {
            try
            {
                MConvertDirection = convertDirection;

                // Widths below 4 are raised to 4 before 4 is subtracted, so any width up to 4
                // measures against 0 and a width of 100 measures against 96.
                if (elementWidth < 4)
                    elementWidth = 4;

                elementWidth -= 4;
                // Height 300 is only the area handed to GetCursorPixelPosition; WrapText uses
                // nothing but the changes in y between cursor positions.
                Rect rect = new Rect(0.0f, 0.0f, elementWidth, 300f);
                GUIStyle style = new GUIStyle();

                // Without fontInfo the default GUIStyle font and size are used for measuring; a
                // FontInfo with a null Font keeps the default font but still applies size and
                // style.
                if (fontInfo != null)
                {
                    style.fontSize = fontInfo.FontSize;
                    style.fontStyle = fontInfo.FontStyle;
                    if (fontInfo.Font != null)
                        style.font = fontInfo.Font;
                }

                NumberFormat = numberFormat;
                // Each line is converted and wrapped on its own, so existing line breaks survive;
                // both "\r\n" and "\n" count as breaks.
                string[] inputLines = SplitByLines(input);
                StringBuilder wordWrappedOutput = new StringBuilder();

                for (int i = 0; i < inputLines.Length; i++)
                {
                    // Convert sets ForceRTL for this line, and both checks below depend on that
                    // value.
                    string currInput = Convert(inputLines[i], numberFormat, convertDirection);

                    // For an RTL-based line Convert returns words in display order; reversing the
                    // words puts the first-read word first so WrapText fills the first line with
                    // the start of the text.
                    if (!ForceRTL)
                        currInput = ReverseString(currInput);

                    string[] wordWrappedInput = WrapText(style, currInput, rect);

                    List<string> fixedWordWrappedInput = new List<string>();
                    foreach (string item in wordWrappedInput)
                    {
                        string fixedItem = item;
                        // An LTR-based line is reversed here and again below, so its wrapped lines
                        // keep Convert's word order; an RTL-based line is reversed only below,
                        // which restores display order inside each line. Example, ignoring spaces
                        // at line ends: RTL display "C B A" becomes "A B C", wraps into "A B" and
                        // "C", and is appended as "B A" then "C".
                        if (ForceRTL)
                            fixedItem = ReverseString(item);

                        fixedWordWrappedInput.Add(fixedItem);
                    }

                    foreach (string line in fixedWordWrappedInput)
                    {
                        string reversedNewLine = ReverseString(line);
                        wordWrappedOutput.AppendLine(reversedNewLine);
                    }
                }

                string output = wordWrappedOutput.ToString();
                // AppendLine adds a newline after every line, so the final one is dropped unless
                // the input itself ended with "\n"; for input "x" the result has no trailing
                // newline.
                if (!input.EndsWith("\n") && output.EndsWith(Environment.NewLine))
                    output = output.Substring(0, output.Length - Environment.NewLine.Length);

                return output;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Runs every character through FixNumber and keeps all non-digit characters as they are,
        /// building the result by concatenation.
        /// </summary>
        private static string FixNumbers(string input)
        {
            string numbersOutput = "";
            for (int i = 0; i < input.Length; i++)
                numbersOutput += FixNumber(input[i]);

            return numbersOutput;
        }

        /// <summary>
        /// Chooses a digit glyph for the current NumberFormat. ASCII digits become Eastern Arabic
        /// digits under Arabic and Farsi, with Farsi using its own characters only for 4, 5 and 6,
        /// and stay ASCII under any other format, Context included. Eastern digits of either set
        /// are kept under Arabic, Farsi and Context and become ASCII otherwise; they are never
        /// swapped between the two sets, so '٤' stays '٤' under Farsi.
        /// </summary>
        private static char FixNumber(char input)
        {
            switch (input.ToString())
            {
                case "0":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? '٠'
                        : '0';

                case "1":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? '١'
                        : '1';

                case "2":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? '٢'
                        : '2';

                case "3":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? '٣'
                        : '3';

                case "4":
                    if (NumberFormat == NumberFormat.Arabic)
                        return '٤';
                    return NumberFormat == NumberFormat.Farsi ? '۴' : '4';

                case "5":
                    if (NumberFormat == NumberFormat.Arabic)
                        return '٥';
                    return NumberFormat == NumberFormat.Farsi ? '۵' : '5';

                case "6":
                    if (NumberFormat == NumberFormat.Arabic)
                        return '٦';
                    return NumberFormat == NumberFormat.Farsi ? '۶' : '6';

                case "7":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? '٧'
                        : '7';

                case "8":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? '٨'
                        : '8';

                case "9":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? '٩'
                        : '9';

                case "٠":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '٠'
                        : '0';

                case "١":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '١'
                        : '1';

                case "٢":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '٢'
                        : '2';

                case "٣":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '٣'
                        : '3';

                case "٤":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '٤'
                        : '4';

                case "٥":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '٥'
                        : '5';

                case "٦":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '٦'
                        : '6';

                case "٧":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '٧'
                        : '7';

                case "٨":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '٨'
                        : '8';

                case "٩":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '٩'
                        : '9';

                case "۰":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '۰'
                        : '0';

                case "۱":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '۱'
                        : '1';

                case "۲":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '۲'
                        : '2';

                case "۳":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '۳'
                        : '3';

                case "۴":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '۴'
                        : '4';

                case "۵":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '۵'
                        : '5';

                case "۶":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '۶'
                        : '6';

                case "۷":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '۷'
                        : '7';

                case "۸":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '۸'
                        : '8';

                case "۹":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? '۹'
                        : '9';

                default:
                    return input;
            }
        }

        #endregion

        #region WordWrap

        /// <summary>
        /// Finds where Unity's word wrap would break text inside rect by asking for the cursor
        /// position of every character index and recording each index whose y is below the row
        /// before it. Example: if indexes 0 to 3 of "abc def" share a row and index 4 is lower,
        /// lineStarts is [4] and the lines are "abc " and "def".
        /// </summary>
        private static string[] WrapText(GUIStyle style, string text, Rect rect)
        {
            // Wrapping is switched on only for this measurement and switched off again before
            // returning, so the caller's style ends with wordWrap false.
            style.wordWrap = true;
            List<int> lineStarts = new List<int>();
            GUIContent content = new GUIContent(text);
            float lineY = style.GetCursorPixelPosition(rect, content, 0).y;

            // Index 0 fixes the first row's y, so a break can only be recorded from index 1 on;
            // every index costs one layout query.
            for (int index = 1; index < text.Length; ++index)
            {
                float currY = style.GetCursorPixelPosition(rect, content, index).y;
                if (currY > lineY)
                {
                    lineY = currY;
                    lineStarts.Add(index);
                }
            }

            style.wordWrap = false;
            if (lineStarts.Count == 0)
                return new string[1] { text };

            string[] lines = new string[lineStarts.Count + 1];
            // Newlines are stripped from each piece because the caller rejoins the pieces with
            // AppendLine.
            lines[0] = text.Substring(0, lineStarts[0]).Replace("\n", "");
            for (int index = 0; index < lineStarts.Count; ++index)
            {
                // The last start runs to the end of the text; every other piece ends where the
                // next one starts.
                lines[index + 1] = index >= lineStarts.Count - 1
                    ? text.Substring(lineStarts[index]).Replace("\n", "")
                    : text.Substring(lineStarts[index], lineStarts[index + 1] - lineStarts[index]).Replace("\n", "");
            }

            return lines;
        }

        private static string[] SplitByLines(string input)
        {
            // StringSplitOptions.None keeps empty lines, so "a\n\nb" gives three entries and an
            // input ending in "\n" gives an empty last entry; "\r\n" counts as one break.
            return input.Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        #endregion

        #region Reverse

        /// <summary>
        /// Reverses the order of space-separated words while each word keeps its own character
        /// order. Splitting on single spaces turns extra spaces into empty entries, so "a  b"
        /// becomes "b  a" with both spaces kept; tabs and other whitespace count as part of a word.
        /// </summary>
        private static string ReverseString(string input)
        {
            StringBuilder reversedInput = new StringBuilder();
            string[] words = input.Split(' ');
            for (int i = words.Length - 1; i >= 0; i--)
            {
                reversedInput.Append(words[i]);
                if (i > 0)
                    reversedInput.Append(' ');
            }

            return reversedInput.ToString();
        }

        #endregion

        #region Check

        /// <summary>
        /// Returns false only when the first character that is not punctuation, whitespace or a
        /// digit is RTL; empty input, or input made only of skipped characters, counts as LTR.
        /// </summary>
        private static bool IsLTRBase(string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (!Common.IsPunctuationMarks(c) && !char.IsWhiteSpace(c) && !Common.IsAnyDigit(c))
                    return !Common.IsAnyRTL(str[i]);
            }

            return true;
        }

        /// <summary>
        /// Returns true when the first significant character is Arabic-script, RTL and not Hebrew.
        /// It returns true when there is none.
        /// </summary>
        private static bool IsArab(string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                if (!Common.IsPunctuationMarks(c) && !char.IsWhiteSpace(c) && !Common.IsAnyDigit(c))
                    return Common.IsAnyRTL(c) && !Common.IsHebrew(c);
            }

            return true;
        }

        #endregion

        #region Sentence Words

        /// <summary>
        /// Splits a sentence into alternating word and whitespace segments, each with its state
        /// from Common.GenerateTextState; for "ab  c" the result is Word "ab", Space "  ", Word
        /// "c", and joining all Content values gives back the input. Each branch flushes the other
        /// kind of run before growing its own, so at the end at most one of word and whiteSpace is
        /// non-empty and the order of the two final checks has no effect.
        /// </summary>
        private static List<Segment> GetSentenceWords(string content)
        {
            List<Segment> output = new List<Segment>();
            string whiteSpace = "";
            string word = "";
            for (int i = 0; i < content.Length; i++)
            {
                char currChar = content[i];
                if (char.IsWhiteSpace(currChar))
                {
                    if (word != "")
                    {
                        output.Add(new Segment()
                        {
                            Content = word,
                            Type = Segment.SegmentType.Word,
                            State = Common.GenerateTextState(word)
                        });
                        word = "";
                    }

                    whiteSpace += currChar;
                }
                else
                {
                    if (whiteSpace != "")
                    {
                        output.Add(new Segment()
                        {
                            Content = whiteSpace,
                            Type = Segment.SegmentType.Space,
                            State = Common.GenerateTextState(whiteSpace)
                        });
                        whiteSpace = "";
                    }

                    word += currChar;
                }
            }

            if (word != "")
            {
                output.Add(new Segment()
                {
                    Content = word,
                    Type = Segment.SegmentType.Word,
                    State = Common.GenerateTextState(word)
                });
            }

            if (whiteSpace != "")
            {
                output.Add(new Segment()
                {
                    Content = whiteSpace,
                    Type = Segment.SegmentType.Space,
                    State = Common.GenerateTextState(whiteSpace)
                });
            }

            return output;
        }

        #endregion

        #region Fix Sentence

        /// <summary>
        /// Reverses the list in place, so the caller's list is changed as well as returned, and
        /// passes each one-character punctuation delimiter through Common.ReverseBlockSign.
        /// Sentence contents are left as they are here. Example: Sentence, "(", Sentence, ")"
        /// becomes ")", Sentence, "(", Sentence before the two marks go through ReverseBlockSign.
        /// </summary>
        private static List<Segment> FixRTLContentSegments(List<Segment> segments)
        {
            if (ForceRTL == true)
                return segments;

            segments.Reverse();
            for (int i = 0; i < segments.Count; i++)
            {
                Segment segment = segments[i];
                if (segment.Type != Segment.SegmentType.Delimiter
                    || segment.Content.Length != 1
                    || Common.IsPunctuationMarks(segment.Content[0]) == false)
                    continue;

                segment.Content = Common.ReverseBlockSign(segment.Content[0], IsArabic, ForceRTL).ToString();
            }

            return segments;
        }

        #region Fix Sentence (Fix Order Sentence Words)

        /// <summary>
        /// Orders the word and space segments of one sentence. A run of same-direction segments
        /// collects in tmpSegment and moves to output when the direction changes. With Forward each
        /// RTL segment is inserted at the front of its run, reversing the run, and with an RTL base
        /// each finished run is also inserted at the front of output, reversing the run order of
        /// the whole sentence. Backward appends in both places and so keeps logical order.
        /// </summary>
        private static List<Segment> FixOrderSentenceWords(List<Segment> segments)
        {
            List<Segment> output = new List<Segment>();
            List<Segment> tmpSegment = new List<Segment>();
            // Starting as "LTR" means a leading RTL word first flushes an empty tmpSegment, which
            // changes nothing.
            string lastSegmentState = "LTR";
            for (int i = 0; i < segments.Count; i++)
            {
                Segment currSegment = segments[i];
                // A segment counts as RTL if it has an RTL letter, or if it is only punctuation
                // and comes right after an RTL segment, so such marks stay inside the RTL run.
                bool currSegmentIsRTL = currSegment.State.HasRTLCharacter
                                        || (lastSegmentState == "RTL" && currSegment.State.IsPunctuation);

                bool nextSegmentIsRTL = false;
                if (i + 1 < segments.Count)
                {
                    // nextSegmentIsRTL is read only in the whitespace branch, where it decides
                    // which run a space joins.
                    nextSegmentIsRTL =
                        segments[i + 1].State.HasRTLCharacter ||
                        (lastSegmentState == "RTL" && segments[i + 1].State.IsPunctuation) ||
                        segments[i + 1].State.IsWhiteSpace;
                }

                #region Reverse block sign

                if (currSegment.Type == Segment.SegmentType.Delimiter && currSegment.Content.Length == 1 &&
                    Common.IsPunctuationMarks(currSegment.Content[0]))
                {
                    currSegment.Content = Common.ReverseBlockSign(currSegment.Content[0], IsArabic, ForceRTL).ToString();
                    continue;
                }

                #endregion

                if (currSegment.State.IsWhiteSpace)
                {
                    // A space between two runs joins the RTL side, so it lands on the correct edge
                    // after the run is reversed. With an LTR base, a space that an LTR word
                    // follows stays after the RTL run.
                    if ((lastSegmentState == "RTL" && (nextSegmentIsRTL || !ForceRTL)) ||
                        (lastSegmentState == "LTR" && nextSegmentIsRTL && !ForceRTL))
                    {
                        // Backward keeps logical order for spaces as well; Forward puts the space
                        // in front of the run, the same way RTL words are added.
                        if (MConvertDirection == ConvertDirection.Backward)
                            tmpSegment.Add(currSegment);
                        else
                            tmpSegment.Insert(0, currSegment);
                    }
                    else
                    {
                        // Otherwise the space is appended and stays at the end of the current run.
                        tmpSegment.Add(currSegment);
                    }

                    if (lastSegmentState == "")
                        lastSegmentState = nextSegmentIsRTL ? "RTL" : "LTR";

                    continue;
                }

                if (currSegmentIsRTL)
                {
                    // Entering an RTL run flushes the LTR run before it: appended with an LTR base
                    // or Backward, put in front of output with an RTL base and Forward.
                    if (lastSegmentState == "LTR")
                    {
                        if (ForceRTL)
                            output.AddRange(tmpSegment);
                        else if (MConvertDirection == ConvertDirection.Backward)
                            output.AddRange(tmpSegment);
                        else
                            output.InsertRange(0, tmpSegment);
                        tmpSegment.Clear();
                    }

                    // Example with an LTR base and Forward: hi, space, R1, space, R2 ends as hi,
                    // space, R2, space, R1. The space before R1 is appended after hi, R1 flushes
                    // [hi, space] to output, and the later space and R2 are each inserted in front
                    // of R1.
                    if (MConvertDirection == ConvertDirection.Backward)
                        tmpSegment.Add(currSegment);
                    else
                        tmpSegment.Insert(0, currSegment);
                    lastSegmentState = "RTL";
                }
                else
                {
                    // Example with an RTL base and Forward: R1, space, R2, space, hi. The run
                    // builds as [space, R2, space, R1], hi moves that run to the front of output,
                    // and the final flush puts [hi] in front of it, giving hi, space, R2, space,
                    // R1.
                    if (lastSegmentState == "RTL")
                    {
                        if (ForceRTL || MConvertDirection == ConvertDirection.Backward)
                            output.AddRange(tmpSegment);
                        else
                            output.InsertRange(0, tmpSegment);
                        tmpSegment.Clear();
                    }

                    // LTR segments are always appended, so LTR words keep their reading order
                    // inside their run.
                    tmpSegment.Add(currSegment);
                    lastSegmentState = "LTR";
                }
            }

            // The last run is flushed by the same rule as a run that ends on a direction change.
            if (tmpSegment.Count > 0)
            {
                if (ForceRTL)
                    output.AddRange(tmpSegment);
                else if (MConvertDirection == ConvertDirection.Backward)
                    output.AddRange(tmpSegment);
                else
                    output.InsertRange(0, tmpSegment);
                tmpSegment.Clear();
            }

            return output;
        }

        #endregion

        #region Break Sentences

        /// <summary>
        /// Cuts the input at each character from the listed set of punctuation and symbols, giving
        /// Sentence segments for the text between them and a one-character Delimiter segment for
        /// each mark. Consecutive marks or a mark at the start produce an empty Sentence, so "(x"
        /// gives "", "(", "x".
        /// </summary>
        private static List<Segment> CreateSegments(string input)
        {
            List<Segment> brokenSentences = new List<Segment>();
            StringBuilder currSegment = new StringBuilder();
            for (int i = 0; i < input.Length; i++)
            {
                string currChar = input[i].ToString();
                var isLastChar = i + 1 >= input.Length;
                var nextCharIsLTR = !isLastChar && Common.IsAnyLTR(input[i + 1]);
                var prevCharIsLTR = i - 1 >= 0 && Common.IsAnyLTR(input[i - 1]);

                // The one-character string is searched for in the list, so each listed character
                // counts on its own and the list's order has no effect.
                if ("«»],</>`~!@#$%^&*()_+.÷×=:-\\|[!}{?،﴾﴿\u06DD۞؟.;'\"؛ـ٬٫؍٪؞٭۩؎؏ﷻﷺ".Contains(currChar))
                {
                    // A mark whose previous and next characters both satisfy Common.IsAnyLTR stays
                    // inside the sentence; a mark at either end of the input always splits, since
                    // a missing neighbour counts as not LTR.
                    if (!(prevCharIsLTR && nextCharIsLTR))
                    {
                        AddSentenceToList(brokenSentences, currSegment.ToString());
                        AddSeparatorToList(brokenSentences, currChar);
                        currSegment = new StringBuilder();
                        continue;
                    }
                }

                currSegment.Append(currChar);
            }

            // Trailing text is flushed here; after a trailing mark the builder is empty, so no
            // empty sentence follows it.
            if (currSegment.Length > 0)
                AddSentenceToList(brokenSentences, currSegment.ToString());

            return brokenSentences;
        }

        /// <summary>
        /// Adds the text between marks as a Sentence with its computed state, even when the text is
        /// empty.
        /// </summary>
        private static void AddSentenceToList(List<Segment> brokenSentences, string sentence)
        {
            PhraseState state = Common.GenerateTextState(sentence);
            brokenSentences.Add(new Segment()
            {
                State = state,
                Type = Segment.SegmentType.Sentence,
                Content = sentence
            });
        }

        /// <summary>
        /// Works like AddSentenceToList but tags the segment as Space.
        /// </summary>
        private static void AddWhiteSpaceToList(List<Segment> brokenSentences, string spaces)
        {
            PhraseState state = Common.GenerateTextState(spaces);
            brokenSentences.Add(new Segment()
            {
                State = state,
                Type = Segment.SegmentType.Space,
                Content = spaces
            });
        }

        /// <summary>
        /// Convert tests State for null to keep delimiters out of FixSentence; null or empty text
        /// adds nothing.
        /// </summary>
        private static void AddSeparatorToList(List<Segment> brokenSentences, string currChar)
        {
            if (currChar == null || currChar.Length <= 0)
                return;

            brokenSentences.Add(new Segment()
            {
                Content = currChar,
                Type = Segment.SegmentType.Delimiter,
                State = null
            });
        }

        #endregion

        #region Fix One Sentence

        /// <summary>
        /// Orders and shapes one sentence: words are ordered first, then each word that needs it is
        /// shaped letter by letter, and the pieces are concatenated. Pure LTR text, whitespace and
        /// punctuation are copied unchanged, as are math-like and LTR-number words unless the
        /// format is Arabic or Farsi, in which case they go through FixChar so their digits change
        /// glyphs.
        /// </summary>
        private static string FixSentence(Segment segment)
        {
            // Joining state left from an earlier sentence or call is cleared before any letter is
            // shaped.
            PreviousForm = "";
            FormBeforePrevious = "";

            if (segment == null || segment.Content == null || segment.Content.Length == 0)
                return "";

            List<Segment> sentenceWords = GetSentenceWords(segment.Content);
            List<string> sentence = new List<string>();

            List<Segment> orderedWords = FixOrderSentenceWords(sentenceWords);
            for (int i = 0; i < orderedWords.Count; i++)
            {
                Segment currWord = orderedWords[i];
                if (currWord.State != null
                    && (currWord.State.IsLTRTextOnly
                        || currWord.State.IsWhiteSpace
                        || currWord.State.IsPunctuation
                        || (currWord.State.IsEngMath && NumberFormat != NumberFormat.Arabic &&
                            NumberFormat != NumberFormat.Farsi)
                        || (currWord.State.IsLTRNumber && NumberFormat != NumberFormat.Arabic &&
                            NumberFormat != NumberFormat.Farsi)))
                {
                    sentence.Add(currWord.Content);
                    continue;
                }

                bool hasRTLCharOrNumber = currWord.HasAnyRTLCharOrNumber(NumberFormat);
                // An ArrayList of boxed chars is used because FixChar and CheckChar overwrite and
                // remove elements in place and move the index.
                ArrayList charsArrayList = new ArrayList(currWord.Content.ToCharArray());
                StringBuilder shapedWord = new StringBuilder();
                int charIndex = 0;
                // Words with an RTL letter are reversed, so the array is in display order: element
                // i - 1 is the letter read after element i, and CheckChar's prev and next are
                // these array neighbours. A number-only word keeps its digit order.
                if (hasRTLCharOrNumber && currWord.State.HasRTLCharacter)
                    charsArrayList.Reverse();

                // charIndex advances only on a non-empty result. FixChar returns "" after removing
                // a null element, so the next element shifts into the same index; a path returning
                // "" must shrink the list or move the index, or this loop does not end. A lam-alef
                // pair moves the index by one itself, and the increment here then steps past its
                // second slot.
                while (charIndex < charsArrayList.Count)
                {
                    string fixedChar = FixChar(ref charsArrayList, ref charIndex);
                    if (fixedChar != "")
                    {
                        // FixChar returns either a "0x" hex code or a literal character, and
                        // ConvertFromHex turns either into one character.
                        shapedWord.Append(ConvertFromHex(fixedChar));
                        charIndex++;
                    }
                }

                string currFixedWord = shapedWord.ToString();
                // When the whole shaped word exactly equals one of these fixed spellings it
                // becomes the single character at code point 0xFDF2; a word with any extra letter,
                // mark or digit keeps its shaped letters.
                if (currFixedWord == "ﺔﻠﻟا" ||
                    currFixedWord == "ﺔﻠﻟﺍ" ||
                    currFixedWord == "ﺔﻠﻟأ" ||
                    currFixedWord == "ﺔﻠﻟﺃ" ||
                    currFixedWord == "ﺔﻠﻟٲ" ||
                    currFixedWord == "ﻪﻠﻟا" ||
                    currFixedWord == "ﻪﻠﻟﺍ" ||
                    currFixedWord == "ﻪﻠﻟأ" ||
                    currFixedWord == "ﻪﻠﻟﺃ" ||
                    currFixedWord == "ﻪﻠﻟٲ")
                {
                    currFixedWord = char.ConvertFromUtf32(0xFDF2);
                }

                // The same replacement for the two shorter spellings.
                if (currFixedWord == "ﻪﻠﻟ" || currFixedWord == "ﺔﻠﻟ")
                {
                    currFixedWord = char.ConvertFromUtf32(0xFDF2);
                }

                sentence.Add(currFixedWord);
            }

            // Pieces are joined with nothing added between them, since spaces are segments of
            // their own.
            string finalOutput = "";
            for (int x = 0; x < sentence.Count; x++)
                finalOutput += sentence[x];

            return finalOutput;
        }

        /// <summary>
        /// Maps the character at index i to its output: a digit glyph for the current NumberFormat,
        /// a joining form chosen by CheckChar for listed letters, one fixed code for a few letters,
        /// or the character itself for anything unlisted. Several letters share one row of forms,
        /// and rows that repeat a value for isolated and initial and for medial and final give that
        /// letter only two distinct outputs.
        /// </summary>
        private static string FixChar(ref ArrayList chars, ref int i)
        {
            // A null slot is removed and "" returned, which makes FixSentence read the same index
            // again.
            if (chars[i] == null)
            {
                chars.RemoveAt(i);
                return "";
            }

            char currChar = (char)chars[i];
            // A space ends any join, so both remembered forms are cleared.
            if (currChar == ' ')
            {
                PreviousForm = FormBeforePrevious = "";
                return " ";
            }

            switch (currChar.ToString())
            {
                // Digits use the same mapping as FixNumber, returned as strings, and never reach
                // CheckChar, so they leave the joining state unchanged.
                case "0":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? "٠"
                        : "0";

                case "1":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? "١"
                        : "1";

                case "2":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? "٢"
                        : "2";

                case "3":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? "٣"
                        : "3";

                case "4":
                    if (NumberFormat == NumberFormat.Arabic)
                        return "٤";
                    return NumberFormat == NumberFormat.Farsi ? "۴" : "4";

                case "5":
                    if (NumberFormat == NumberFormat.Arabic)
                        return "٥";
                    return NumberFormat == NumberFormat.Farsi ? "۵" : "5";

                case "6":
                    if (NumberFormat == NumberFormat.Arabic)
                        return "٦";
                    return NumberFormat == NumberFormat.Farsi ? "۶" : "6";

                case "7":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? "٧"
                        : "7";

                case "8":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? "٨"
                        : "8";

                case "9":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi
                        ? "٩"
                        : "9";

                // This letter always gets one fixed code and skips CheckChar, so it neither reads
                // nor updates PreviousForm.
                case "ء":
                    return "0xFE80";

                case "آ":
                case "ﺁ":
                    return CheckChar(chars, ref i, "0xFE81", "0xFE81", "0xFE82", "0xFE82");

                case "أ":
                case "ٲ":
                case "ﺃ":
                    return CheckChar(chars, ref i, "0xFE83", "0xFE83", "0xFE84", "0xFE84");

                case "ؤ":
                    return CheckChar(chars, ref i, "0xFE85", "0xFE85", "0xFE86", "0xFE86");

                case "إ":
                case "ٳ":
                case "ﺇ":
                    return CheckChar(chars, ref i, "0xFE87", "0xFE87", "0xFE88", "0xFE88");

                case "ئ":
                    return CheckChar(chars, ref i, "0xFE89", "0xFE8B", "0xFE8C", "0xFE8A");

                case "ا":
                case "ﺍ":
                    return CheckChar(chars, ref i, "0xFE8D", "0xFE8D", "0xFE8E", "0xFE8E");

                case "ب":
                    return CheckChar(chars, ref i, "0xFE8F", "0xFE91", "0xFE92", "0xFE90");

                case "ة":
                    return CheckChar(chars, ref i, "0xFE93", "0xFEEB", "0xFEEC", "0xFE94");

                case "ت":
                case "ټ":
                    return CheckChar(chars, ref i, "0xFE95", "0xFE97", "0xFE98", "0xFE96");

                case "ث":
                    return CheckChar(chars, ref i, "0xFE99", "0xFE9B", "0xFE9C", "0xFE9A");

                case "ج":
                    return CheckChar(chars, ref i, "0xFE9D", "0xFE9F", "0xFEA0", "0xFE9E");

                case "ح":
                    return CheckChar(chars, ref i, "0xFEA1", "0xFEA3", "0xFEA4", "0xFEA2");

                case "خ":
                    return CheckChar(chars, ref i, "0xFEA5", "0xFEA7", "0xFEA8", "0xFEA6");

                case "د":
                case "ډ":
                    return CheckChar(chars, ref i, "0xFEA9", "0xFEA9", "0xFEAA", "0xFEAA");

                case "ذ":
                    return CheckChar(chars, ref i, "0xFEAB", "0xFEAB", "0xFEAC", "0xFEAC");

                case "ر":
                case "ړ":
                    return CheckChar(chars, ref i, "0xFEAD", "0xFEAD", "0xFEAE", "0xFEAE");

                case "ز":
                    return CheckChar(chars, ref i, "0xFEAF", "0xFEAF", "0xFEB0", "0xFEB0");

                case "س":
                    return CheckChar(chars, ref i, "0xFEB1", "0xFEB3", "0xFEB4", "0xFEB2");

                case "ش":
                    return CheckChar(chars, ref i, "0xFEB5", "0xFEB7", "0xFEB8", "0xFEB6");

                case "ص":
                    return CheckChar(chars, ref i, "0xFEB9", "0xFEBB", "0xFEBC", "0xFEBA");

                case "ض":
                    return CheckChar(chars, ref i, "0xFEBD", "0xFEBF", "0xFEC0", "0xFEBE");

                case "ط":
                    return CheckChar(chars, ref i, "0xFEC1", "0xFEC3", "0xFEC4", "0xFEC2");

                case "ظ":
                    return CheckChar(chars, ref i, "0xFEC5", "0xFEC7", "0xFEC8", "0xFEC6");

                case "ع":
                    return CheckChar(chars, ref i, "0xFEC9", "0xFECB", "0xFECC", "0xFECA");

                case "غ":
                    return CheckChar(chars, ref i, "0xFECD", "0xFECF", "0xFED0", "0xFECE");

                case "ف":
                    return CheckChar(chars, ref i, "0xFED1", "0xFED3", "0xFED4", "0xFED2");

                case "ق":
                    return CheckChar(chars, ref i, "0xFED5", "0xFED7", "0xFED8", "0xFED6");

                case "ك":
                case "ک":
                case "ګ":
                    return CheckChar(chars, ref i, "0xFED9", "0xFEDB", "0xFEDC", "0xFEDA");

                case "ل":
                    return CheckChar(chars, ref i, "0xFEDD", "0xFEDF", "0xFEE0", "0xFEDE");

                case "م":
                    return CheckChar(chars, ref i, "0xFEE1", "0xFEE3", "0xFEE4", "0xFEE2");

                case "ن":
                case "ڼ":
                    return CheckChar(chars, ref i, "0xFEE5", "0xFEE7", "0xFEE8", "0xFEE6");

                case "ه":
                    return CheckChar(chars, ref i, "0xFEE9", "0xFEEB", "0xFEEC", "0xFEEA");

                case "و":
                    return CheckChar(chars, ref i, "0xFEED", "0xFEED", "0xFEEE", "0xFEEE");

                case "ى":
                case "ی":
                case "ی\u200E":
                    return CheckChar(chars, ref i, "0xFEEF", "0xFEF3", "0xFEF4", "0xFEF0");

                case "ي":
                    return CheckChar(chars, ref i, "0xFEF1", "0xFEF3", "0xFEF4", "0xFEF2");

                case "٠":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "٠"
                        : "0";

                case "١":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "١"
                        : "1";

                case "٢":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "٢"
                        : "2";

                case "٣":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "٣"
                        : "3";

                case "٤":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "٤"
                        : "4";

                case "٥":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "٥"
                        : "5";

                case "٦":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "٦"
                        : "6";

                case "٧":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "٧"
                        : "7";

                case "٨":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "٨"
                        : "8";

                case "٩":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "٩"
                        : "9";

                case "ٹ":
                case "ﭦ":
                    return CheckChar(chars, ref i, "0xFB66", "0xFB68", "0xFB69", "0xFB67");

                case "پ":
                    return CheckChar(chars, ref i, "0xFB56", "0xFB58", "0xFB59", "0xFB57");

                case "چ":
                    return CheckChar(chars, ref i, "0xFB7A", "0xFB7C", "0xFB7D", "0xFB7B");

                case "ژ":
                    return CheckChar(chars, ref i, "0xFB8A", "0xFB8A", "0xFB8B", "0xFB8B");

                case "گ":
                    return CheckChar(chars, ref i, "0xFB92", "0xFB94", "0xFB95", "0xFB93");

                case "ں":
                    return CheckChar(chars, ref i, "0xFB9E", "0xFB9E", "0xFB9F", "0xFB9F");

                case "ھ":
                case "\uE6BE":
                case "ﮪ":
                    return CheckChar(chars, ref i, "0xFBAA", "0xFBAC", "0xFBAD", "0xFBAB");

                case "ہ":
                case "ﮦ":
                    return CheckChar(chars, ref i, "0xFBA6", "0xFBA8", "0xFBA9", "0xFBA7");

                case "ۆ":
                case "ﯙ":
                    return CheckChar(chars, ref i, "0xFBD9", "0xFBD9", "0xFBDA", "0xFBDA");

                case "ۉ":
                case "ﯢ":
                    return CheckChar(chars, ref i, "0xFBE2", "0xFBE2", "0xFBE3", "0xFBE3");

                case "ێ":
                    return CheckChar(chars, ref i, "0x06CE", "0xFBFE", "0xFBFF", "0xFBFD");

                case "ے":
                case "ﮮ":
                    return CheckChar(chars, ref i, "0xFBAE", "0xFBAE", "0xFBAF", "0xFBAF");

                case "ۓ":
                case "ﮰ":
                    return CheckChar(chars, ref i, "0xFBB0", "0xFBB0", "0xFBB1", "0xFBB1");

                case "ە":
                    return CheckChar(chars, ref i, "0xFBA6", "0xFBA6", "0xFBAB", "0xFBAB");

                case "۰":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "۰"
                        : "0";

                case "۱":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "۱"
                        : "1";

                case "۲":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "۲"
                        : "2";

                case "۳":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "۳"
                        : "3";

                case "۴":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "۴"
                        : "4";

                case "۵":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "۵"
                        : "5";

                case "۶":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "۶"
                        : "6";

                case "۷":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "۷"
                        : "7";

                case "۸":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "۸"
                        : "8";

                case "۹":
                    return NumberFormat == NumberFormat.Arabic || NumberFormat == NumberFormat.Farsi ||
                           NumberFormat == NumberFormat.Context
                        ? "۹"
                        : "9";

                case "\uEBA4":
                    return CheckChar(chars, ref i, "0xFBA4", "0xFBA4", "0xFBA4", "0xFBA5");

                case "ﭐ":
                    return CheckChar(chars, ref i, "0xFB50", "0xFB50", "0xFB51", "0xFB51");

                case "ﭒ":
                    return CheckChar(chars, ref i, "0xFB52", "0xFB54", "0xFB55", "0xFB53");

                case "ﭚ":
                    return CheckChar(chars, ref i, "0xFB5A", "0xFB5C", "0xFB5D", "0xFB5B");

                case "ﭞ":
                    return CheckChar(chars, ref i, "0xFB5E", "0xFB60", "0xFB61", "0xFB5F");

                case "ﭢ":
                    return CheckChar(chars, ref i, "0xFB62", "0xFB64", "0xFB65", "0xFB63");

                case "ﭪ":
                    return CheckChar(chars, ref i, "0xFB6A", "0xFB6C", "0xFB6D", "0xFB6B");

                case "ﭮ":
                    return CheckChar(chars, ref i, "0xFB6E", "0xFB70", "0xFB71", "0xFB6F");

                case "ﭲ":
                    return CheckChar(chars, ref i, "0xFB72", "0xFB74", "0xFB75", "0xFB73");

                case "ﭶ":
                    return CheckChar(chars, ref i, "0xFB76", "0xFB78", "0xFB79", "0xFB77");

                case "ﭾ":
                    return CheckChar(chars, ref i, "0xFB7E", "0xFB80", "0xFB81", "0xFB7F");

                case "ﮂ":
                    return CheckChar(chars, ref i, "0xFB82", "0xFB82", "0xFB83", "0xFB83");

                case "ﮄ":
                    return CheckChar(chars, ref i, "0xFB84", "0xFB84", "0xFB85", "0xFB85");

                case "ﮆ":
                    return CheckChar(chars, ref i, "0xFB86", "0xFB86", "0xFB87", "0xFB87");

                case "ﮈ":
                    return CheckChar(chars, ref i, "0xFB88", "0xFB88", "0xFB89", "0xFB89");

                case "ﮌ":
                    return CheckChar(chars, ref i, "0xFB8C", "0xFB8C", "0xFB8D", "0xFB8D");

                case "ﮎ":
                    return CheckChar(chars, ref i, "0xFB8E", "0xFB90", "0xFB91", "0xFB8F");

                case "ﮖ":
                    return CheckChar(chars, ref i, "0xFB96", "0xFB98", "0xFB99", "0xFB97");

                case "ﮚ":
                    return CheckChar(chars, ref i, "0xFB9A", "0xFB9C", "0xFB9D", "0xFB9B");

                case "ﮞ":
                    return CheckChar(chars, ref i, "0xFB9E", "0xFB9E", "0xFB9F", "0xFB9F");

                case "ﮠ":
                    return CheckChar(chars, ref i, "0xFBA0", "0xFBA2", "0xFBA3", "0xFBA1");

                case "ﮤ":
                    return CheckChar(chars, ref i, "0xFBA4", "0xFBA4", "0xFBA5", "0xFBA5");

                case "ﯓ":
                    return CheckChar(chars, ref i, "0xFBD3", "0xFBD5", "0xFBD6", "0xFBD4");

                case "ﯗ":
                    return CheckChar(chars, ref i, "0xFBD7", "0xFBD7", "0xFBD8", "0xFBD8");

                case "ﯛ":
                    return CheckChar(chars, ref i, "0xFBDB", "0xFBDB", "0xFBDC", "0xFBDC");

                case "ﯞ":
                    return CheckChar(chars, ref i, "0xFBDE", "0xFBDE", "0xFBDF", "0xFBDF");

                case "ﯠ":
                    return CheckChar(chars, ref i, "0xFBE0", "0xFBE0", "0xFBE1", "0xFBE1");

                case "ﯤ":
                    return CheckChar(chars, ref i, "0xFBE4", "0xFBE6", "0xFBE7", "0xFBE5");

                case "ﯨ":
                    return CheckChar(chars, ref i, "0xFBE8", "0xFBE8", "0xFBE9", "0xFBE9");

                case "ﯪ":
                    return CheckChar(chars, ref i, "0xFBEA", "0xFBEA", "0xFBEB", "0xFBEB");

                case "ﯬ":
                    return CheckChar(chars, ref i, "0xFBEC", "0xFBEC", "0xFBED", "0xFBED");

                case "ﯮ":
                    return CheckChar(chars, ref i, "0xFBEE", "0xFBEE", "0xFBEF", "0xFBEF");

                case "ﯰ":
                    return CheckChar(chars, ref i, "0xFBF0", "0xFBF0", "0xFBF1", "0xFBF1");

                case "ﯲ":
                    return CheckChar(chars, ref i, "0xFBF2", "0xFBF2", "0xFBF3", "0xFBF3");

                case "ﯴ":
                    return CheckChar(chars, ref i, "0xFBF4", "0xFBF4", "0xFBF5", "0xFBF5");

                case "ﯶ":
                    return CheckChar(chars, ref i, "0xFBF6", "0xFBF8", "0xFBF8", "0xFBF7");

                case "ﯹ":
                    return CheckChar(chars, ref i, "0xFBF9", "0xFBFB", "0xFBF8", "0xFBFA");

                case "ﯼ":
                    return CheckChar(chars, ref i, "0xFBFC", "0xFBFE", "0xFBFF", "0xFBFD");

                case "ﱝ":
                    return CheckChar(chars, ref i, "0xFC5D", "0xFC5D", "0xFC90", "0xFC90");

                case "ﴽ":
                    return CheckChar(chars, ref i, "0xFD3D", "0xFD3D", "0xFD3C", "0xFD3C");

                // Anything not listed is returned as its own character, unshaped and without
                // changing the joining state.
                default:
                    return currChar.ToString();
            }
        }

        /// <summary>
        /// Picks one of four glyph forms for the letter at i from its neighbours prev2, prev (before
        /// i) and next, next2, next3 (after i): isolatedForm when it stands alone, initialForm after
        /// a joining letter with nothing joinable following, medialForm when joined on both sides,
        /// finalForm when only the following letter joins. Each form is a "0x" hex string or a
        /// literal character, as ConvertFromHex accepts.
        /// </summary>
        private static string CheckChar(
            ArrayList chars,
            ref int i,
            string isolatedForm,
            string initialForm,
            string medialForm,
            string finalForm)
        {
            // '\0' stands for a missing neighbour; slots that a lam-alef pair set to '\0' and null
            // slots are read the same way.
            char next = '\0';
            char prev = '\0';
            char next2 = '\0';
            char next3 = '\0';
            char prev2 = '\0';

            char current = (char)chars[i];
            if (current == '\0')
                return "";

            if (i - 1 >= 0 && chars[i - 1] != null && (char)chars[i - 1] != '\0')
                prev = (char)chars[i - 1];

            if (i + 1 <= chars.Count - 1 && chars[i + 1] != null && (char)chars[i + 1] != '\0')
                next = (char)chars[i + 1];

            // next2 and next3 are only read when every nearer neighbour exists, so a gap of '\0'
            // cuts off the whole lookahead from that point on.
            if (i + 2 <= chars.Count - 1 && (char)chars[i + 2] != '\0' && next != '\0' && chars[i + 2] != null)
                next2 = (char)chars[i + 2];

            if (i + 3 <= chars.Count - 1 && (char)chars[i + 3] != '\0' &&
                next != '\0' && next2 != '\0' &&
                chars[i + 3] != null)
                next3 = (char)chars[i + 3];

            // prev2 is read only when prev exists, and it matters only for letting a vowel mark at
            // prev carry a join through FormBeforePrevious.
            if (i - 2 >= 0 && (char)chars[i - 2] != '\0' && prev != '\0' && chars[i - 2] != null)
                prev2 = (char)chars[i - 2];

            // A neighbour can join only if it exists, is not a space and is not a punctuation
            // mark; the same test is repeated for all five neighbours.
            bool nextValid;
            switch (next)
            {
                case '\0':
                case ' ':
                    nextValid = false;
                    break;

                default:
                    nextValid = !Common.IsPunctuationMarks(next);
                    break;
            }

            bool next2Valid;
            switch (next2)
            {
                case '\0':
                case ' ':
                    next2Valid = false;
                    break;

                default:
                    next2Valid = !Common.IsPunctuationMarks(next2);
                    break;
            }

            bool next3Valid;
            switch (next3)
            {
                case '\0':
                case ' ':
                    next3Valid = false;
                    break;

                default:
                    next3Valid = !Common.IsPunctuationMarks(next3);
                    break;
            }

            bool prevValid;
            switch (prev)
            {
                case '\0':
                case ' ':
                    prevValid = false;
                    break;

                default:
                    prevValid = !Common.IsPunctuationMarks(prev);
                    break;
            }

            bool prev2Valid;
            switch (prev2)
            {
                case '\0':
                case ' ':
                    prev2Valid = false;
                    break;

                default:
                    prev2Valid = !Common.IsPunctuationMarks(prev2);
                    break;
            }

            // Only letters for which Common.IsRTLSeparatedChar is false can take the medial form.
            bool charIsNotRTLSeparated = !Common.IsRTLSeparatedChar(current);

            // The following element joins if it is a non-separated letter, or a vowel mark with a
            // joining letter right after it, so a mark between two letters does not break the
            // join. next2IsRTLNotSeparated applies the same rule one step further and is used only
            // in the lam-alef test.
            bool nextIsRTLNotSeparated =
                (nextValid && !Common.IsRTLSeparatedChar(next)) ||
                (nextValid && Common.IsRTLVowel(next) && next2Valid && !Common.IsRTLSeparatedChar(next2));

            bool next2IsRTLNotSeparated =
                (next2Valid && !Common.IsRTLSeparatedChar(next2)) ||
                (next2Valid && Common.IsRTLVowel(next2) && next3Valid && !Common.IsRTLSeparatedChar(next3));

            // Joining to the left depends on the form the previous letter got, kept in
            // PreviousForm. FormBeforePrevious holds the form from one step earlier, so a vowel mark
            // between two letters does not break the join.
            bool charBeforeHasCompletedSegment =
                prevValid && (PreviousForm == "end" || PreviousForm == "middle") ||
                prevValid && prev2Valid && Common.IsRTLVowel(prev) && (FormBeforePrevious == "end" ||
                                                                       FormBeforePrevious == "middle");

            string replacingChar;
            // A lam-alef pair is checked before any other form. Both slots get the first character
            // of the combined form, or '\0' if it converts to nothing, and i moves to the second
            // slot so FixSentence's increment skips it. This writes chars[i + 1], so IsLamAlef
            // must only match when a following element exists, and only a non-empty combined form
            // records "end".
            if (Common.IsLamAlef(current, next, next2, next3, next2IsRTLNotSeparated, out replacingChar))
            {
                chars[i + 1] = '\0';
                chars[i] = '\0';

                if (ConvertFromHex(replacingChar).Length > 0)
                {
                    chars[i + 1] = ConvertFromHex(replacingChar)[0];
                    chars[i] = ConvertFromHex(replacingChar)[0];
                    FormBeforePrevious = PreviousForm;
                    PreviousForm = "end";
                }

                i = i + 1;
                return replacingChar;
            }

            // Worked example for three letters that Common.IsRTLSeparatedChar treats as not
            // separated, stored reversed as c, b, a with a read first: c has no prev and a joining
            // next, so it gets finalForm and "end"; b has both neighbours and "end" before it, so
            // it gets medialForm and "middle"; a has no next, so it gets initialForm and "begin".
            if (prevValid)
            {
                // A letter with a joining element before it takes initialForm when nothing
                // joinable follows, or when the following element is not a joining letter and the
                // letter before it finished a join.
                if (!nextValid || (!nextIsRTLNotSeparated && charBeforeHasCompletedSegment))
                {
                    FormBeforePrevious = PreviousForm;
                    PreviousForm = "begin";
                    return initialForm;
                }
            }

            if (charIsNotRTLSeparated && nextIsRTLNotSeparated && charBeforeHasCompletedSegment)
            {
                FormBeforePrevious = PreviousForm;
                PreviousForm = "middle";
                return medialForm;
            }

            // A letter whose element before it did not complete a join, but with a joining letter
            // after it, takes finalForm.
            if (nextIsRTLNotSeparated)
            {
                FormBeforePrevious = PreviousForm;
                PreviousForm = "end";
                return finalForm;
            }

            // The isolated result leaves PreviousForm and FormBeforePrevious as they were, so the
            // next letter still sees the form recorded before this one.
            return isolatedForm;
        }

        #endregion

        /// <summary>
        /// Turns a form string into one character: a "0x" or "0X" prefix is parsed as hexadecimal
        /// and cast to char, any other string gives its first character, and an empty string gives
        /// "". A prefix with no digits after it, or a non-hex digit, throws FormatException, which
        /// ends in Convert's catch. Example: "0xFE8D" gives the character with that code and "a"
        /// gives "a".
        /// </summary>
        private static string ConvertFromHex(string hexString)
        {
            if (hexString.Length == 0)
                return "";

            return hexString.ToLower().StartsWith("0x")
                ? ((char)int.Parse(hexString.Substring(2),
                    NumberStyles.AllowHexSpecifier)).ToString()
                : hexString[0].ToString();
        }

        #endregion
    }
}

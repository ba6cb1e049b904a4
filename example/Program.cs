using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace RTL_2.Example
{
    /// <summary>
    /// Reads UTF-8 text from standard input and prints it converted for a left-to-right renderer:
    /// each line with Convert, or the whole text with ConvertWordWrap when a width is given.
    /// Arguments: [NumberFormat] [ConvertDirection] [width].
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            NumberFormat numberFormat = args.Length > 0
                ? (NumberFormat)Enum.Parse(typeof(NumberFormat), args[0], true)
                : NumberFormat.Context;
            ConvertDirection convertDirection = args.Length > 1
                ? (ConvertDirection)Enum.Parse(typeof(ConvertDirection), args[1], true)
                : ConvertDirection.Forward;

            Console.OutputEncoding = new UTF8Encoding(false);
            string input = new StreamReader(Console.OpenStandardInput(), Encoding.UTF8).ReadToEnd();

            if (args.Length > 2)
            {
                float width = float.Parse(args[2], CultureInfo.InvariantCulture);
                UnityFontInfo fontInfo = new UnityFontInfo { FontSize = 14 };
                Console.WriteLine(RTLService.ConvertWordWrap(
                    input.TrimEnd('\r', '\n'), width, fontInfo, numberFormat, convertDirection));
                return;
            }

            StringReader lines = new StringReader(input);
            string line;
            while ((line = lines.ReadLine()) != null)
                Console.WriteLine(RTLService.Convert(line, numberFormat, convertDirection));
        }
    }
}

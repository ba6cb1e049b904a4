using UnityEngine;

namespace RTL_2
{
    /// <summary>
    /// The font, size and style that ConvertWordWrap measures text with.
    /// </summary>
    public class UnityFontInfo
    {
        public Font Font { get; set; }
        
        public int FontSize { get; set; }
        
        public FontStyle FontStyle { get; set; }
    }
}

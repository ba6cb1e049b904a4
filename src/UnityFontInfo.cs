using UnityEngine;

namespace RTL_2
{
    /// <summary>
    /// Mutable holder; all properties settable, none validated or defaulted beyond type defaults.
    /// </summary>
    public class UnityFontInfo
    {
        public Font Font { get; set; }
        
        public int FontSize { get; set; }
        
        public FontStyle FontStyle { get; set; }
    }
}

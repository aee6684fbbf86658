namespace EvvaTiaCommon
{
    /// <summary>
    /// A named palette entry; each channel runs from 0 to 255.
    /// </summary>
    public class PaletteColor
    {
        public string Name { get; set; }
        public int A { get; set; }
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
    }
}

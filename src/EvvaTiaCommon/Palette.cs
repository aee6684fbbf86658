/*
 * Holds the project's list of named colours read from the JSON.
 */
using System.Collections.Generic;

namespace EvvaTiaCommon
{
    public class Palette
    {
        public List<PaletteColor> PaletteColors { get; set; }
    }
}

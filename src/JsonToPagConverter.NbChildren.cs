/*
 * Fills an object's innerPag text with its direct child count and with values from the project
 * palette before it is written out.
 */
using System.Linq;
using System.Text.RegularExpressions;
using EvvaTiaCommon;

namespace EvvaTia
{
    public partial class JsonToPagConverter
    {
        private string getInnerPagWithNbChildren(ref Objet obj, ref Projet projet)
        {
            var paletteColors = projet.Palette.PaletteColors.ToList();
            // Only direct children count, so the test's two-child object gives N=2 while its leaf
            // gives 0.
            var innerPag = obj.InnerPag.Replace("__NB_CHILDREN__", obj.Children.Count.ToString());
            // Colour tokens such as __WCX__COLOR__BackgroundColor1__R__ take the palette's values.
            return Regex.Replace(innerPag, @"__WCX__COLOR__[A-Za-z0-9]+__[RGBA]__", m => replaceColor(m, paletteColors));
        }
    }
}

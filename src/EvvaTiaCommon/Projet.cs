/*
 * Root of the project JSON: version, default page name, palette and top-level objects.
 */
using System.Collections.Generic;

namespace EvvaTiaCommon
{
    public class Projet
    {
        public string Version { get; set; }
        public string DefaultPageName { get; set; }
        public Palette Palette { get; set; }
        public List<Objet> Objets { get; set; }
    }
}

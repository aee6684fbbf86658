using System.Collections.Generic;

namespace EvvaTiaCommon
{
    public class Objet
    {
        public string Type { get; set; }
        public string InnerPag { get; set; }
        public int? OrderPosition { get; set; }
        public PropertyBag PropertyBag { get; set; }
        // A leaf may leave its children out of the JSON.
        public List<Objet> Children { get; set; } = new List<Objet>();

        /// <summary>
        /// The entries of the "mask" property, separated by ';'.
        /// </summary>
        public string[] GetMask()
        {
            return PropertyBag.FindValue("mask").Split(';');
        }
    }
}

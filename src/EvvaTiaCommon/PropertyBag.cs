using System.Collections.Generic;
using System.Linq;

namespace EvvaTiaCommon
{
    public class Property
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The object's properties, a list of name and value entries in the JSON.
    /// </summary>
    public class PropertyBag : List<Property>
    {
        public Property FindByName(string name)
        {
            return this.FirstOrDefault(p => p.Name == name);
        }

        // An absent property reads as empty, which the callers treat as unset.
        public string FindValue(string name)
        {
            var property = FindByName(name);
            return property != null ? property.Value : "";
        }
    }
}

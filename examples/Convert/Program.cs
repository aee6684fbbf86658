using System;
using System.IO;

namespace EvvaTia.Examples
{
    class Program
    {
        // Converts the project file given as the only argument; exits 1 when the conversion fails.
        static int Main(string[] args)
        {
            var projectFilePath = Path.GetFullPath(args[0]);
            if (new JsonToPagConverter(projectFilePath).convertJsonToPag())
            {
                Console.WriteLine("Converted " + projectFilePath);
                return 0;
            }
            Console.WriteLine("Conversion failed for " + projectFilePath);
            return 1;
        }
    }
}

/*
 * Does a case-insensitive substring match over all arguments joined by spaces, so the name also
 * matches inside longer arguments.
 */
using System.Linq;

namespace DefaultNamespace
{
    public class CommandLineArguments
    {
        public static bool Has(string name)
        {
            return string.Join(' ', System.Environment.GetCommandLineArgs()).ToLower().Contains(name.ToLower());
        }
    }
}

// Stand-in for Crestron's SDK (not served): only the member the MXE5 module calls.
using System;

namespace Crestron.SimplSharp
{
    /// <summary>
    /// The control system's console; here, standard output.
    /// </summary>
    public static class CrestronConsole
    {
        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}

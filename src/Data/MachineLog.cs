using System;

namespace CyvaRex.Data
{
    /// <summary>
    /// The machine's log. Each entry is one line on the console.
    /// </summary>
    public class MachineLog
    {
        public static MachineLog Log = new MachineLog();

        public void AddError(Errors Error, string Message)
        {
            Console.WriteLine(LogEntryType.Error + ": " + Error + ": " + Message);
        }
    }
}

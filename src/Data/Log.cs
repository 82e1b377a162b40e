/*
 * Where log entries come from, and log endpoints valued 1, 2 and 4 so they can be combined
 * bitwise.
 */
using System;

namespace CyvaRex.Data
{
    [Serializable]
    public enum LogSource
    {
        Server,
        Desktop
    }


    [Serializable]
    public enum LogEndpoint
    {
        Console = 1,
        Memory = 2,
        Disk = 4
    }

}

/*
 * Categories of log entry, from notifications and errors to command status.
 */
using System;

namespace CyvaRex.Data
{
    [Serializable]
    public enum LogEntryType
    {
        Notification,
        Error,
        MachineStatus,
        DriveCommand,
        Operation,
        Drivers,
        SensorCondition,
        CommandStatus,
    }
}

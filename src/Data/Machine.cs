/*
 * Machine states, kinds of machine notification, and delegate signatures for error, notification
 * and status events. Error handlers take an optional message and exception. Notification handlers
 * take an optional message and a dictionary of named values.
 */
using System;
using System.Collections.Generic;

namespace CyvaRex.Data
{
    public enum MachineStatus
    {
        Free,
        Busy,
        Disabling,
        Enabling,
        Standby,
        PowerOff,
    }

    public enum Notifications
    {
        LimitSwitchHalt,
        VirtualLimitHalt,
        SensorLimitHalt,
        InvalidCommand,
        DataAcquisitionHalted,
        DataAcquisitionStarted,
        DataCaptureHalted,
        DataCaptureStarted,
        ScriptStarted,
        ScriptPaused,
        ScriptHalted,
        ScriptContinued,
        ScriptFailure,
        Notification,
        SensorDataCaptured,
        NoNotification,

        ConditionalHalt,
    }
    public delegate void MachineErrorHandler(Errors error, string Message = null, Exception e = null);

    public delegate void MachineNotificationHandler(Notifications notification, string Message = null, Dictionary<string, object> Parameters = null);

    public delegate void MachineStatusHandler(MachineStatus status);
}

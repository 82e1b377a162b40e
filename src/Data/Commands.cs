/*
 * Plain data types for machine commands: a command code and display name with its parameters, each
 * parameter's type, unit, scale bounds, default, order and options, the statuses a command can end
 * in, and a buffered record that carries a read/write status and counters.
 */
using System;
using System.Collections.Generic;

namespace CyvaRex.Data
{
    public enum BufferRecordStatus
    {
        Readable,
        Writable,
        None
    }
    public struct BufferRecord<T>
    {
        public BufferRecordStatus Status;
        public int Reads;
        public int Writes;
        public T Record;
    }

    public enum CommandStatus
    {
        Waiting,
        Complete,
        Paused,
        HaltError,
        HaltScriptError,
        HaltFatalError,
        HaltInvalidParameter,
    }

    public struct Command
    {
        public string Code;
        public string DisplayName;
        public List<CommandParamater> Parameters;
    }

    public struct CommandParamater
    {
        public string Code;
        public string DisplayName;
        public ParameterType Type;
        public ParameterUnit Unit;
        public float ScaleLow;
        public float ScaleHigh;
        public float Default;
        public int Order;
        public List<string> Options;
    }
}

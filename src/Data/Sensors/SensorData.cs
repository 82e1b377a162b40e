/*
 * Turns batches of raw sensor samples into scaled and tared readings, keeps them in fixed-size
 * circular buffers, and can record a decimated copy. SensorData.Append scales each analog channel
 * through its Scale, subtracts the current tare, and updates a running-average tare over the last
 * tareSize samples, raising TareComplete when that window fills after construction or Tare.
 * SensorData guards its state by locking the captured list, so a capture thread can call Append
 * while other threads call Tare, Validate or the capture controls. StartDataCapture records only
 * after DataAcquisition(true). The remaining types hold one sample's readings, tolerance limits,
 * and machine state reachable by enum through an indexer.
 */
using System;
using System.Collections.Generic;

namespace CyvaRex.Data.Sensors
{
    [Serializable]
    public class SensorData
    {
        /// <summary>
        /// Set by StartDataCapture and cleared by StopDataCapture; Append copies samples into
        /// captured only while it is true.
        /// </summary>
        protected bool captureData = false;

        /// <summary>
        /// Recorded samples while capturing, and also the object every method locks on, so it is
        /// cleared rather than replaced.
        /// </summary>
        protected List<SensorSet> captured;

        /// <summary>
        /// Ring of the latest bufferSize processed samples, written at currentBufferIndex.
        /// </summary>
        protected SensorSet[] buffer;

        /// <summary>
        /// Ring of the scaled samples in the tare window; its length is BufferSize but only the
        /// first tareSize slots are used, so TareSize must not exceed BufferSize.
        /// </summary>
        protected AnalogSensorSet[] tareBuffer;

        //Preserve a tare set for the real time tare comparison
        protected AnalogSensorSet tare;
        /// <summary>
        /// Number of samples averaged into tare; Append uses it as a divisor and a ring modulus, so
        /// it must be positive.
        /// </summary>
        protected int tareSize;

        protected int blockSize;
        protected int bufferSize;
        /// <summary>
        /// Requested recording rate, in the same units as bufferCaptureRate; StartDataCapture
        /// divides bufferCaptureRate by it to get modulus.
        /// </summary>
        protected int dataCaptureRate;
        protected int bufferCaptureRate;
        protected int modulus;
        /// <summary>
        /// Position within the current group of modulus incoming samples; only position 0 is
        /// recorded.
        /// </summary>
        protected int modCapture;

        /// <summary>
        /// Next write slot in buffer, kept within 0 to bufferSize - 1.
        /// </summary>
        protected int currentBufferIndex = 0;
        protected int currentTareBufferIndex = 0;

        /// <summary>
        /// Samples seen since the last Tare; compared with tareSize to fire TareComplete and to let
        /// Validate pass.
        /// </summary>
        protected int tareRecordCount = 0;
        protected int dataRecordCount = 0;

        /// <summary>
        /// Per-channel conversions; after the sized constructor every AnalogSensors value has an
        /// entry.
        /// </summary>
        protected Dictionary<AnalogSensors, Scale> scales;

        protected bool isAcquiring = false;

        public bool IsAcquiring
        {
            get { return isAcquiring; }
        }
        /// <summary>
        /// Returns the live list that Append fills and every method locks on, not a copy.
        /// </summary>
        public List<SensorSet> Captured
        {
            get { return captured; }
        }

        /// <summary>
        /// Indiciates that tare has been completed
        /// </summary>
        public event TareCompleteHandler TareComplete = delegate { };

        /// <summary>
        /// Leaves sizes at zero and scales null, so Append needs an instance built with the sized
        /// constructor.
        /// </summary>
        public SensorData()
        {
            captured = new List<SensorSet>();
            buffer = new SensorSet[0];
            tareBuffer = new AnalogSensorSet[0];
            tare = new AnalogSensorSet();
        }

        /// <summary>
        /// Both rates start at BufferCaptureRate, so capture records every sample until a lower
        /// rate is requested.
        /// </summary>
        public SensorData(int BufferSize, int BlockSize, int BufferCaptureRate, int TareSize, Dictionary<AnalogSensors, Scale> Scales)
        {
            captured = new List<SensorSet>();
            buffer = new SensorSet[BufferSize];
            tareBuffer = new AnalogSensorSet[BufferSize];
            bufferSize = BufferSize;
            tareSize = TareSize;
            blockSize = BlockSize;
            tare = new AnalogSensorSet();
            dataCaptureRate = BufferCaptureRate;
            bufferCaptureRate = BufferCaptureRate;
            scales = Scales;

            // The caller's dictionary is kept by reference and filled in place: a channel it lacks
            // gets a default Scale, which has no segments and passes raw values strictly inside
            // its Low to High range through unchanged.
            foreach (AnalogSensors enu in Enum.GetValues(typeof(AnalogSensors)))
            {
                if (!Scales.ContainsKey(enu))
                {
                    scales.Add(enu, new Scale());
                }
            }
        }

        /// <summary>
        /// This gets called by the sensor capture thread with new data
        /// </summary>
        /// <param name="RawData"></param>
        public void Append(List<RawSensors> RawData)
        {
            lock (captured)
            {
                //Scale this incoming data
                List<SensorSet> scaledData = new List<SensorSet>();

                // Every sample of the batch is scaled and tared before any buffer or tare update,
                // so the whole batch is tared against the tare as it stood when the batch arrived.
                foreach (RawSensors rs in RawData)
                {
                    AnalogSensorSet scaled = new AnalogSensorSet();
                    AnalogSensorSet tared = new AnalogSensorSet();
                    foreach (AnalogSensors enu in Enum.GetValues(typeof(AnalogSensors)))
                    {
                        scaled[enu] = scales[enu].ScaleValue(rs.Analog[enu]);
                        tared[enu] = scaled[enu] - tare[enu];
                    }

                    scaledData.Add(new SensorSet() { Raw = rs, Scaled = scaled, Tared = tared });
                }

                //Iterate over the list just captured
                foreach (SensorSet s in scaledData)
                {
                    //Determine the index of the data buffer
                    buffer[currentBufferIndex % bufferSize] = s;
                    // Wrapping right after the increment keeps the index below bufferSize, so it
                    // never overflows however long acquisition runs.
                    currentBufferIndex++;
                    currentBufferIndex = currentBufferIndex % bufferSize;
                    dataRecordCount++;

                    //To provide a running average, we subtract one sample from the non-tared buffer
                    //and add another to it.

                    //Get the one to subtract; a place not yet filled counts as zeros
                    AnalogSensorSet subtract = tareBuffer[currentTareBufferIndex % tareSize] ?? new AnalogSensorSet();

                    //Overwrite it with the new one
                    tareBuffer[currentTareBufferIndex % tareSize] = s.Scaled;

                    // Adds the new sample's share and removes the displaced one's, keeping tare
                    // equal to the window mean with empty slots as zeros. With tareSize 4 and a
                    // steady reading of 2.0, tare goes 0.5, 1.0, 1.5, 2.0 and then stays at 2.0;
                    // it keeps tracking the signal after the window fills.
                    foreach (AnalogSensors enu in Enum.GetValues(typeof(AnalogSensors)))
                    {
                        tare[enu] += ((s.Scaled[enu] / tareSize) - (subtract[enu] / tareSize));
                    }

                    tareRecordCount++;

                    //Iterate the circular buffer index
                    currentTareBufferIndex ++;
                    // TareComplete fires only when the count equals tareSize exactly, so once per
                    // Tare; later samples still update tare without firing again.
                    currentTareBufferIndex = currentTareBufferIndex % tareSize;

                    //Post an event
                    if (tareRecordCount == tareSize)
                        TareComplete(tare);

                }

                // With modulus 3, modCapture cycles 0, 1, 2 and only samples met at 0 are kept, so
                // every third sample is recorded; modCapture carries over between calls so the
                // spacing stays even across batches.
                if (captureData)
                {
                    if (modulus <= 1)
                        captured.AddRange(scaledData);
                    else
                        foreach (SensorSet s in scaledData)
                        {
                            if (0 == modCapture)
                                captured.Add(s);

                            modCapture = (modCapture + 1) % modulus;
                        }
                }
            }

        }

        /// <summary>
        /// True once tareSize samples have arrived since the last Tare and acquisition is on.
        /// </summary>
        public bool Validate()
        {
            lock (captured)
            {
                // This turns true with the sample that fills the window, when TareComplete fires.
                return (tareRecordCount >= tareSize) && isAcquiring;
            }
        }

        /// <summary>
        /// Restarts the tare from zero: it ramps up again over the next tareSize samples, and until
        /// then tared values are the scaled values less that partial average.
        /// currentTareBufferIndex is left as is; every slot is empty, so where writing resumes does
        /// not matter.
        /// </summary>
        public void Tare()
        {
            lock (captured)
            {
                tareRecordCount = 0;
                tare = new AnalogSensorSet();
                tareBuffer = new AnalogSensorSet[tareBuffer.Length];
            }
        }

        /// <summary>
        /// Only sets the flag; Append does not read it, but StartDataCapture and Validate need it
        /// true.
        /// </summary>
        public void DataAcquisition(bool Acquiring)
        {
            lock (captured)
            {
                isAcquiring = Acquiring;
            }
        }

        /// <summary>
        /// Accepts a target data rate in Hz to record.  
        /// </summary>
        /// <param name="DataCaptureRate"></param>
        public void StartDataCapture(int? DataCaptureRate)
        {
            lock (captured)
            {
                // Does nothing unless acquisition is on; otherwise it discards earlier recordings
                // and starts a new one.
                if (isAcquiring)
                {
                    captured.Clear();
                    captureData = true;

                    // A rate is accepted only if positive and no higher than bufferCaptureRate;
                    // null, zero, negative or too high keeps the current dataCaptureRate, which
                    // after construction or StopDataCapture is bufferCaptureRate.
                    if ((DataCaptureRate ?? 0) > 0 && (DataCaptureRate ?? 0) <= bufferCaptureRate)
                    {
                        dataCaptureRate = DataCaptureRate ?? 0;
                    }

                    // Integer division: buffer rate 1000 with a requested 300 gives modulus 3,
                    // about 333 recorded samples per second; any rate above half the buffer rate
                    // gives 1 and records every sample.
                    modulus = bufferCaptureRate / dataCaptureRate;
                    modCapture = 0;
                }
            }
        }

        /// <summary>
        /// Stops recording but keeps captured for reading until the next StartDataCapture clears
        /// it. Resetting dataCaptureRate makes a later start without a valid rate record at full
        /// rate.
        /// </summary>
        public void StopDataCapture()
        {
            lock (captured)
            {
                captureData = false;
                dataCaptureRate = bufferCaptureRate;
            }
        }
    }

    /// <summary>
    /// Raw sensor readings
    /// </summary>
    [Serializable]
    public class RawSensors
    {
        /// <summary>
        /// Virtual Sensors created by the control machine.
        /// </summary>
        public VirtualSensorSet Virtual;
        public AnalogSensorSet Analog;
        public DigitalSensorSet Digital;

        /// <summary>
        /// Creates all three groups, so a new sample never has a null group.
        /// </summary>
        public RawSensors()
        {
            Virtual = new VirtualSensorSet();
            Analog = new AnalogSensorSet();
            Digital = new DigitalSensorSet();
        }
    }

    /// <summary>
    /// One sample in three forms: as received, converted through its Scale, and converted less the
    /// tare at arrival.
    /// </summary>
    [Serializable]
    public class SensorSet
    {
        public RawSensors Raw;
        public AnalogSensorSet Tared;
        public AnalogSensorSet Scaled;
    }

    /// <summary>
    /// Base limit: Valid accepts anything and Max, Min, HighLimit and LowLimit all return Value, so
    /// TruncateValue returns Value whatever it is given.
    /// </summary>
    [Serializable]
    public class SensorLimit
    {

        #region  Class Implementation

        private object value;
        private ConditionCheck check;
        private object range;

        public object Value {
            get { return value; }
        }
        
        public ConditionCheck Check
        {
            get { return check; }
        }

        public object Range
        {
            get { return range; }
        }

        public virtual object HighLimit
        {
            get { return value; }
        }
        public virtual object LowLimit
        {
            get { return value; }
        }

        /// <summary>
        /// Range is stored boxed as a double, which the analog overrides rely on when they cast it.
        /// </summary>
        public SensorLimit(object Value, ConditionCheck Check, double Range)
        {
            
            this.value = Value;
            this.check = Check;
            this.range = Range;
        }

        public virtual bool Valid(object v)
        {
            return true;
        }

        public virtual object TruncateValue(object value)
        {
            return Max(Min(value));
        }

        public virtual object Max(object v = null)
        {
            return this.value;
        }

        public virtual object Min(object v = null)
        {
            return this.value;
        }

        #endregion
    }

    [Serializable]
    public class VirtualSensorLimit : SensorLimit
    {
        #region Class Implementation

        /// <summary>
        /// Adds no behaviour, so these limits act as the base class.
        /// </summary>
        public VirtualSensorLimit(double Value, ConditionCheck Check, double Range) : base(Value, ConditionCheck.Equivalent, Range)
        {
            
        }

        #endregion
    }

    [Serializable]
    public class AnalogSensorLimit : SensorLimit
    {
        #region Class Implementation

        public AnalogSensorLimit(double Value, ConditionCheck Check, double Range) : base(Value, ConditionCheck.Equivalent, Range)
        {
            
        }

        /// <summary>
        /// Inclusive band Value ± Range: with Value 5 and Range 0.5, 4.5 and 5.5 pass and 5.6
        /// fails. v must be a boxed double; a boxed int or null throws on the cast.
        /// </summary>
        public override bool Valid(object v)
        {
            return ((double)v <= ((double)this.Value) + ((double)this.Range) && (double)v >= (((double)this.Value) - ((double)this.Range)));
        }
        /// <summary>
        /// Max caps v at the top of the band and Min raises it to the bottom, so TruncateValue
        /// clamps: with Value 5 and Range 0.5, TruncateValue(6.0) gives 5.5 and TruncateValue(3.0)
        /// gives 4.5. With no argument each returns its bound.
        /// </summary>
        public override object Max(object v = null)
        {
            return v == null ? (double)this.Value + (double)this.Range : Math.Min((double)this.Value + (double)this.Range, (double)v);
        }

        public override object Min(object v = null)
        {
            return v == null ? (double)this.Value - (double)this.Range : Math.Max((double)this.Value - (double)this.Range, (double)v);
        }
        public override object HighLimit
        {
            get
            {
                return (double)this.Value + (double)this.Range;
            }
        }
        public override object LowLimit
        {
            get
            {
                return (double)this.Value - (double)this.Range;
            }
        }
        #endregion
    }

    /// <summary>
    /// abstraction of devices with varying hardware implementations
    /// </summary>
    [Serializable]
    public class VirtualSensorSet
    {
        /// <summary>
        /// Machine and script state carried with each raw sample; each field is also reachable
        /// through the indexer by the VirtualSensors member of the same name.
        /// </summary>
        public bool PortOpen;
        public string PortName;
        public bool ScriptRunning;
        public string ScriptName;
        public string ScriptStep;
        public bool IsTesting;
        public bool CaptureData;
        public bool DataCaptureReady;
        public MachineStatus Status;

        public bool MachineError;

        public bool MachineHalted;
        public Notifications MachineHaltCode;
        public String MachineHaltMessage;

        public Errors MachineErrorCode;
        public String MachineErrorMessage;

        public Int64 Record;

        public Int64 TestTime;
        public Int64 RecordedTime;
        public double LateralPositionMm;

        public double Contrast;
        public double SCoF;

        public KeyValuePair<string, List<KeyValuePair<string, double>>> Application;

        public double QuadDepthUm;
        public double QuadAux;
        public double QuadNonContactDepthUm;

        //Auto Calibration Configurations
        public NormalLoadConf NormalLoadAutoConf;
        public TangentialLoadConf TangentialLoadAutoConf;

        #region Class Implementation

        public VirtualSensorSet()
        {
            // Application starts as a default pair, with a null key and a null list.
            Application = new KeyValuePair<string, List<KeyValuePair<string, double>>>();
        }

        /// <summary>
        /// Returns a set of string values for all VirtualSensors
        /// </summary>
        /// <returns></returns>
        public String[] GetValues()
        {
            List<string> ret = new List<string>();

            // Values come in the order Enum.GetValues gives; null fields such as unset strings
            // become empty strings, and None becomes N/A.
            foreach (VirtualSensors enu in Enum.GetValues(typeof(VirtualSensors)))
            {
                ret.Add((this[enu] == null) ? "" : this[enu].ToString());
            }

            return ret.ToArray();
        }

        public Type SensorType(VirtualSensors sensor)
        {
            Type type = typeof(VirtualSensorSet);

            // Relies on each VirtualSensors member naming a public field here; for a member
            // without one, GetField returns null and reading FieldType throws.
            return type.GetField(sensor.ToString()).FieldType;
        }

        public VirtualSensorSet Copy()
        {
            VirtualSensorSet s = new VirtualSensorSet();

            // Copies through the indexer, so value fields are duplicated while Application's inner
            // list is shared with the original; None reads as N/A and setting it is ignored.
            foreach (VirtualSensors vs in Enum.GetValues(typeof(VirtualSensors)))
            {
                s[vs] = this[vs];
            }

            return s;
        }

        public object this[VirtualSensors Sensor]
        {
            get
            {
                // Unknown members throw rather than return null, so a new VirtualSensors member
                // needs a case here and in the setter.
                switch (Sensor)
                {
                    case VirtualSensors.PortOpen:
                        return PortOpen;
                    case VirtualSensors.PortName:
                        return PortName;
                    case VirtualSensors.ScriptRunning:
                        return ScriptRunning;
                    case VirtualSensors.ScriptName:
                        return ScriptName;
                    case VirtualSensors.CaptureData:
                        return CaptureData;
                    case VirtualSensors.DataCaptureReady:
                        return DataCaptureReady;
                    case VirtualSensors.Status:
                        return Status;
                    case VirtualSensors.MachineError:
                        return MachineError;
                    case VirtualSensors.MachineHaltCode:
                        return MachineHaltCode;
                    case VirtualSensors.MachineHalted:
                        return MachineHalted;
                    case VirtualSensors.MachineHaltMessage:
                        return MachineHaltMessage;
                    case VirtualSensors.MachineErrorCode:
                        return MachineErrorCode;
                    case VirtualSensors.MachineErrorMessage:
                        return MachineErrorMessage;
                    case VirtualSensors.Record:
                        return Record;
                    case VirtualSensors.TestTime:
                        return TestTime;
                    case VirtualSensors.RecordedTime:
                        return RecordedTime;
                    case VirtualSensors.Contrast:
                        return Contrast;
                    case VirtualSensors.SCoF:
                        return SCoF;
                    case VirtualSensors.LateralPositionMm:
                        return LateralPositionMm;
                    case VirtualSensors.Application:
                        return Application;
                    case VirtualSensors.None:
                        return "N/A";
                    case VirtualSensors.IsTesting:
                        return IsTesting;
                    case VirtualSensors.ScriptStep:
                        return ScriptStep;
                    case VirtualSensors.QuadDepthUm:
                        return QuadDepthUm;
                    case VirtualSensors.QuadAux:
                        return QuadAux;
                    case VirtualSensors.QuadNonContactDepthUm:
                        return QuadNonContactDepthUm;
                    case VirtualSensors.NormalLoadAutoConf:
                        return NormalLoadAutoConf;
                    case VirtualSensors.TangentialLoadAutoConf:
                        return TangentialLoadAutoConf;
                    default:
                        throw new Exception(@"Unrecognized sensor: " + Sensor.ToString());
                }
            }
            set
            {
                // Each case unboxes to the field's exact type: Record, TestTime and RecordedTime
                // need a boxed Int64 and a boxed int throws InvalidCastException; null throws for
                // value-type fields but is accepted for strings.
                switch (Sensor)
                {
                    case VirtualSensors.PortOpen:
                        PortOpen = (bool)value;
                        break;
                    case VirtualSensors.PortName:
                        PortName = (string)value;
                        break;
                    case VirtualSensors.ScriptRunning:
                        ScriptRunning = (bool)value;
                        break;
                    case VirtualSensors.ScriptName:
                        ScriptName = (string)value;
                        break;
                    case VirtualSensors.CaptureData:
                        CaptureData = (bool)value;
                        break;
                    case VirtualSensors.DataCaptureReady:
                        DataCaptureReady = (bool)value;
                        break;
                    case VirtualSensors.Status:
                        Status = (MachineStatus)value;
                        break;
                    case VirtualSensors.MachineError:
                        MachineError = (bool)value;
                        break;
                    case VirtualSensors.MachineHaltCode:
                        MachineHaltCode = (Notifications)value;
                        break;
                    case VirtualSensors.MachineHaltMessage:
                        MachineHaltMessage = (string)value;
                        break;
                    case VirtualSensors.MachineHalted:
                        MachineHalted = (bool)value;
                        break;
                    case VirtualSensors.MachineErrorCode:
                        MachineErrorCode = (Errors)value;
                        break;
                    case VirtualSensors.MachineErrorMessage:
                        MachineErrorMessage = (string)value;
                        break;
                    case VirtualSensors.Record:
                        Record = (Int64)value;
                        break;
                    case VirtualSensors.TestTime:
                        TestTime = (Int64)value;
                        break;
                    case VirtualSensors.RecordedTime:
                        RecordedTime = (Int64)value;
                        break;
                    case VirtualSensors.Contrast:
                        Contrast = (double)value;
                        break;
                    case VirtualSensors.SCoF:
                        SCoF = (double)value;
                        break;
                    case VirtualSensors.LateralPositionMm:
                        LateralPositionMm = (double)value;
                        break;
                    case VirtualSensors.Application:
                        Application = (KeyValuePair<string, List<KeyValuePair<string, double>>>)value;
                        break;
                    case VirtualSensors.None:
                        break;
                    case VirtualSensors.IsTesting:
                        IsTesting = (bool)value;
                        break;
                    case VirtualSensors.ScriptStep:
                        ScriptStep = (string)value;
                        break;
                    case VirtualSensors.QuadDepthUm:
                        QuadDepthUm = (double)value;
                        break;
                    case VirtualSensors.QuadAux:
                        QuadAux = (double)value;
                        break;
                    case VirtualSensors.QuadNonContactDepthUm:
                        QuadNonContactDepthUm = (double)value;
                        break;
                    case VirtualSensors.NormalLoadAutoConf:
                        NormalLoadAutoConf = (NormalLoadConf)value;
                        break;
                    case VirtualSensors.TangentialLoadAutoConf:
                        TangentialLoadAutoConf = (TangentialLoadConf)value;
                        break;
                    default:
                        throw new Exception(@"Unrecognized sensor: " + Sensor.ToString());
                }
            }
        }
        #endregion

    }
}

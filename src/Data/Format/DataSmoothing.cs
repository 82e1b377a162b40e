/*
 * Names the two smoothing choices; WindowAverage is 0, so it is the default.
 */
namespace CyvaRex.Data.Format {
    public enum DataSmoothing {
        WindowAverage,
        Exponential
    }
}

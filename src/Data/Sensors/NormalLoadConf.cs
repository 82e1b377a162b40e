/*
 * These two distinct enums share members N25 to Unknown, valued 0 to 4, so converting between them
 * takes a cast.
 */
using System;

namespace CyvaRex.Data.Sensors {
    [Serializable]
    public enum NormalLoadConf {
        N25,
        N50,
        N100,
        N200,
        Unknown
    }

    public enum TangentialLoadConf {
        N25,
        N50,
        N100,
        N200,
        Unknown
    }
}

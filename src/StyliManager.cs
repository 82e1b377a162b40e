/*
 * Stylus types, materials and a description holding name, part number, type, material and named
 * dimensions; Scratch5Db stores the enums by name and Dimensions as JSON.
 */
using System.Collections.Generic;

namespace CyvaRex
{

    public enum StyliType
    {
        Ball,
        Barrel,
        Engineered,
    }

    public enum StyliMaterial
    {
        Stainless440C,
        Carbide,
        Engineered,
        Poymer,
    }

    [System.Serializable]
    public struct Styli
    {
        public string Name;
        public string PartNumber;
        public StyliType Type;
        public StyliMaterial Material;
        public Dictionary<string, double> Dimensions;
    }
}

/*
 * Holds either an image or a reference string, with IsImage telling which one applies.
 */
using System;
using System.Drawing;

namespace CyvaRex
{
    [Serializable]
    public struct ImageOrReference
    {
        public bool IsImage;
        public Image Image;
        public string ReferenceImage;
    }
}

// Stand-in for Branelor.DataStream (the maker's library, not served): RawDataTypeSize, the bytes of one sample of each enRawDataType.
using System;

namespace Branelor.DataStream
{
    public static class RawDataTypeSize
    {
        public static int Of(enRawDataType type)
        {
            switch (type)
            {
                case enRawDataType.SInt16:
                case enRawDataType.UInt16:
                case enRawDataType.Digital:
                    return 2;
                case enRawDataType.Int32_t:
                case enRawDataType.Int32:
                case enRawDataType.Float32:
                    return 4;
                case enRawDataType.raw64_i:
                case enRawDataType.Double:
                    return 8;
                case enRawDataType.String:
                    return IntPtr.Size;
                default:
                    throw new NotSupportedException(type.ToString());
            }
        }
    }
}
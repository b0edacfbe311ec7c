using System.Collections.Generic;   // For List::

namespace Branelor.DeviceTools
{
    /// <summary>
    /// Class representing the various types of inertial measurement units for the MEA devices.
    /// </summary>
    public class W2100ImuType
    {
        /// <summary>
        /// Retrieve the correct gyroscope hardware ids for a given settings slot.
        /// </summary>
        /// <param name="slotIndex">Settings slot index (0..3)</param>
        /// <returns>List of gyroscope hardware ids</returns>
        public static List<int> GetGyroHwIDsForHeadstageSlot(int slotIndex)
        {
            // Each slot owns three consecutive IDs, 145 + 3 * slot; e.g. slot 2 gives 151..153.
            switch (slotIndex)
            {
                case 0 :
                    return new List<int> { 145, 146, 147 };
                case 1 :
                    return new List<int> { 148, 149, 150 };
                case 2 :
                    return new List<int> { 151, 152, 153 };
                case 3 :
                    return new List<int> { 154, 155, 156 };
                // An index outside 0..3 gives an empty list instead of throwing.
                default :
                    return new List<int> { };
            }
        }

        /// <summary>
        /// Retrieve the correct acceleration hardware ids for a given settings slot.
        /// </summary>
        /// <param name="slotIndex">Settings slot index (0..3)</param>
        /// <returns>List of acceleration hardware ids</returns>
        public static List<int> GetAccelerationHwIDsForHeadstageSlot(int slotIndex)
        {
            // The acceleration IDs follow the gyro block at 157 + 3 * slot; e.g. slot 1 gives
            // 160..162.
            switch (slotIndex)
            {
                case 0 :
                    return new List<int> { 157, 158, 159 };
                case 1 :
                    return new List<int> { 160, 161, 162 };
                case 2 :
                    return new List<int> { 163, 164, 165 };
                case 3 :
                    return new List<int> { 166, 167, 168 };
                default :
                    return new List<int> { };
            }
        }
    }
}

using System.Collections.Generic;

namespace GalmeNex
{
    /// <summary>
    /// Each implementation reads one file format; the results of the channel map and electrode
    /// layout loaders are passed into LoadPlateLayout.
    /// </summary>
    internal interface IPlateLayoutReader
    {
        /// <summary>
        /// Loads the channel routing file and returns the channel map found in it.
        /// </summary>
        /// <returns></returns>
        Dictionary<int, InfoPlate.MEACh> LoadChannelMapFromFile(string fileName);

        /// <summary>
        /// Loads the electrode layout file and returns a complete PlateWell array
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        InfoWell LoadElectrodeLayoutFromFile(string fileName);

        /// <summary>
        /// Loads the plate layout file and returns a complete PlateInfo array.
        /// For electrode information, use it in conjunction with LoadElectrodeLayoutFromFile().
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        PlateInfo LoadPlateLayout(string fileName, InfoWell layout, Dictionary<int, InfoPlate.MEACh> channelMap);
    }
}

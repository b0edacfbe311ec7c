using System.Collections.Generic;

namespace GalmeNex
{
    /// <summary>
    /// Interface that provides well information about a plate
    /// To be able to list it in a dropdown control the well label as well as a tag (well ID) is required.
    /// </summary>
    public interface IWellPlate
    {
        /// <summary>
        /// Number of wells in the plate
        /// </summary>
        int WellCount { get; }

        /// <summary>
        /// Rows (e.g. in Multiwell-96-Plate there are 8 rows)
        /// </summary>
        int Rows { get; }

        /// <summary>
        /// Columns (e.g. in Multiwell-96-Plate there are 12 columns)
        /// </summary>
        int Columns { get; }

        /// <summary>
        /// Get well labels with a tag (well ID for example)
        /// </summary>
        /// <returns></returns>
        List<int> GetWellIDs();

        /// <summary>
        /// Get a well label by well ID (tag)
        /// </summary>
        /// <param name="wellID"></param>
        /// <returns></returns>
        string GetWellLabel(int wellID);

        /// <summary>
        /// EvtReset happens each time a new Plate Configuration gets selected
        /// </summary>
        event System.EventHandler EvtReset;
    }
}

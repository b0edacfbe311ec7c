namespace Branelor.Multiwell.FileIO
{
    /// <summary>
    /// A structure for storing dose requests
    /// </summary>
    public class DoseRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DoseRequest"/> class.
        /// </summary>
        /// <param name="dose">The dose.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        public DoseRequest(string dose, long from, long to)
        {
            // Dose names the requested dose; From and To bound the time when it was requested,
            // with no check that From is before To.
            Dose = dose;
            From = from;
            To = to;
        }

        /// <summary>
        /// Gets or sets the dose.
        /// </summary>
        /// <value>
        /// The dose.
        /// </value>
        public string Dose { get; set; }

        /// <summary>
        /// Gets or sets the start of the dose.
        /// </summary>
        /// <value>
        /// From.
        /// </value>
        public long From { get; set; }

        /// <summary>
        /// Gets or sets the stop of the dose.
        /// </summary>
        /// <value>
        /// To.
        /// </value>
        public long To { get; set; }
    }
}

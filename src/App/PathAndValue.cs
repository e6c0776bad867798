using System.Collections.Generic;

namespace FendeVex.App
{
    /// <summary>
    /// Model for a path and value
    /// </summary>
    public class PathAndValue
    {
        /// <summary>
        /// Carries no unit or bound here; it is stored as given.
        /// </summary>
        public double range { get; set; }

        /// <summary>
        /// List of coordinates e.g.,
        /// { lon: 4.7576, lat: 51.9615, alt: 20, time: "2021-08-09T06:46:33.748Z" },
        /// { lon: 4.7573, lat: 51.9624, alt: 20, time: "2021-08-09T06:46:39.058Z" }
        /// </summary>
        public List<PathAndValueElement> coordinates { get; set; }
    }


}

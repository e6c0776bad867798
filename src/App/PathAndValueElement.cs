namespace FendeVex.App
{
    /// <summary>
    /// Model for a path and value for a single element
    /// </summary>
    public class PathAndValueElement
    {
        public double lon { get; set; } // Longitude
        public double lat { get; set; } // Latitude 
        public double alt { get; set; } // Altitude 
        public string time { get; set; } // Time

        public PathAndValueElement()
        {

        }

        /// <summary>
        /// Copies each field one by one; time is a string, so the copy shares it, which is fine
        /// since strings are immutable. Throws NullReferenceException when _copyObj is null.
        /// </summary>
        public PathAndValueElement(PathAndValueElement _copyObj)
        {
            lon = _copyObj.lon;
            lat = _copyObj.lat;
            alt = _copyObj.alt;
            time = _copyObj.time;
        }

        /// <summary>
        /// Stores values unchanged, with no range check on lon or lat.
        /// </summary>
        public PathAndValueElement(double _lon, double _lat, double _alt, string _time)
        {
            lon = _lon;
            lat = _lat;
            alt = _alt;
            time = _time;
        }
    }
}

namespace WELNEVEL.SystemEx
{
    /// <summary>
    /// A geographic position in decimal degrees.
    /// </summary>
    public class Coordinate
    {
        private double _longitude;
        private double _latitude;

        /// <summary>
        /// East-west position in degrees.
        /// </summary>
        public double Longitude
        {
            get { return _longitude; }
            set { _longitude = value; }
        }

        /// <summary>
        /// North-south position in degrees.
        /// </summary>
        public double Latitude
        {
            get { return _latitude; }
            set { _latitude = value; }
        }
    }
}

/*
 * Event data for a distance measurement: the start and end points on screen and two distance
 * values. All four are plain settable properties with no checks or derived values, so the code
 * that raises the event must fill each one.
 */
using System;
using System.Windows;
using ThinkGeo.MapSuite.WpfDesktopEdition;

namespace WELNEVEL.MapSuiteEx
{
    public class MeasureDistanceChangedEventArgs : EventArgs
    {
        private Point _startScreenPoint;
        public Point StartScreenPoint
        {
            get { return _startScreenPoint; }
            set { _startScreenPoint = value; }
        }

        private Point _endScreenPoint;
        public Point EndScreenPoint
        {
            get { return _endScreenPoint; }
            set { _endScreenPoint = value; }
        }

        private double _distance1;
        public double Distance1
        {
            get { return _distance1; }
            set { _distance1 = value; }
        }

        /// <summary>
        /// Nothing here links Distance2 to Distance1 or to the two points. What each value means is
        /// set only by the code that raises the event.
        /// </summary>
        private double _distance2;
        public double Distance2
        {
            get { return _distance2; }
            set { _distance2 = value; }
        }
    }
}

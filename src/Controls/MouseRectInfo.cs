/*
 * Describes one region of a step through which mouse input passes. GuideInfo fills in Rect in
 * window coordinates. A Close region ends the guide when pressed; Click and Close regions show the
 * hand cursor.
 */
using System.Windows;

namespace MovieMaker.GuideService.Controls
{
    public class MouseRectInfo
    {
        public FrameworkElement MouseElement { get; set; }

        public Rect Rect { get; internal set; }

        public MouseRectType RectType { get; set; }

        public bool ShowMouse
        {
            get { return RectType == MouseRectType.Close || RectType == MouseRectType.Click; }
        } 
    }
    
    public enum MouseRectType
    {
        /// <summary>
        /// A None region lets mouse events through but keeps the arrow cursor.
        /// </summary>
        None,
        Close,
        Click
    }
}

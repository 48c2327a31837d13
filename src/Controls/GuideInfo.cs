/*
 * Represents one guide step drawn on the GuideContainer canvas. Setting Step to 0 or more
 * registers the element with UserGuideService under that number. A later element with the same
 * number replaces the earlier one. Steps start hidden; Show places one on the canvas with
 * CalcLocation, or at (0,0) when none is given. MouseRect lists the regions where the service lets
 * mouse input through. Remove detaches the element from the parent it was declared in, so the
 * service can move it into the container.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace MovieMaker.GuideService.Controls
{
    /// <summary>
    /// 步骤组件
    /// </summary>
    public class GuideInfo: Border
    {
        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(int), typeof(GuideInfo), new PropertyMetadata(-1, StepPropertyChanged));

        public FrameworkElement CloseButton { get; set; }
        
        public int Step
        {
            get { return (int) GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        private static void StepPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GuideInfo guideInfo = d as GuideInfo;
            if (guideInfo != null)
            {
                // Negative values are ignored, so resetting Step to -1 does not remove an earlier
                // registration.
                if (e.NewValue is int step && step >= 0)
                {
                    UserGuideService.AddGuideInfo(step, guideInfo);
                }
            }
        }

        /// <summary>
        /// 获取元素位置，
        /// 
        /// </summary>
        public Func<Window, FrameworkElement, Point> CalcLocation { get; set; }

        /// <summary>
        /// 可点击区域
        /// 
        /// </summary>
        /// <remarks>
        /// - 若无可点击区域，此字段值为 Empty，
        /// </remarks>
        internal List<MouseRectInfo> MouseRect
        {
            // Recomputes every region's rectangle on each read and returns the same list instance,
            // so the stored Rect values always match the latest read.
            get
            {
                foreach (MouseRectInfo element in MouseElements)
                {
                    element.Rect = CalcRect(element.MouseElement);
                }

                return MouseElements;
            }
        }

        private Rect CalcRect(FrameworkElement element)
        {
            // ActualWidth and ActualHeight are 0 before the element has been laid out, which gives
            // a zero-size rectangle.
            return new Rect(element.TranslatePoint(new Point(0, 0), UserGuideService.Container.TargetWindow),
                new Size(element.ActualWidth, element.ActualHeight));
        }

        public List<MouseRectInfo> MouseElements { get; set; } = new List<MouseRectInfo>();

        public GuideInfo()
        {
            Visibility = Visibility.Hidden;
        }

        private DependencyObject ParentDependency;
        private UIElementCollection ParentElementCollection;
        private UIElement ParentChild;
        
        internal void Show()
        {
            Visibility = Visibility.Visible;
            // Without CalcLocation the step is pinned to the canvas's top-left corner.
            Point point = CalcLocation == null ? new Point(0, 0) : CalcLocation(UserGuideService.Container.TargetWindow, this);
            Canvas.SetLeft(this, point.X);
            Canvas.SetTop(this, point.Y);
        }

        internal void Hide()
        {
            Visibility = Visibility.Hidden;
        }
        
        /// <summary>
        /// Works through reflection so that both kinds of parent are handled: panels exposing a
        /// Children collection and single-child parents exposing a Child property.
        /// </summary>
        internal void Remove()
        {
            ParentDependency = this.Parent;
            Type type = this.Parent.GetType();
            PropertyInfo pr = type.GetProperty("Children");
            ParentElementCollection = pr?.GetValue(this.Parent, null) as UIElementCollection;
            PropertyInfo prChild = type.GetProperty("Child");
            ParentElementCollection?.Remove(this);
            // For single-child parents, clearing the Child property is what releases the element
            // so it can be added to the container.
            if (prChild != null)
            {
                prChild.SetValue(this.Parent, null);
            }
        }
    }
}

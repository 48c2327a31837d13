/*
 * Hosts the guide overlay on a Canvas and manages the close button that lets the user leave the
 * guide. The constructor registers the instance as UserGuideService.Container, so the most
 * recently built container is the one the service drives. Setting TargetWindow runs
 * AddCloseButton. That moves CloseButton into the Grid holding this canvas's ContentPresenter,
 * sets its margin by window state and caches its window-relative rectangle. CloseButton must be
 * assigned before TargetWindow, because AddCloseButton reads it without a null check.
 * UserGuideService's mouse handlers call IsMousePointContainRect to test the pointer against that
 * cached rectangle.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using MovieMaker.Controls;

namespace MovieMaker.GuideService.Controls
{
    /// <summary>
    /// 引导蒙版元素容器
    /// </summary>
    public class GuideContainer: Canvas
    {
        public static readonly DependencyProperty CloseButtonProperty =
            DependencyProperty.Register(
                "CloseButton", typeof(Button), typeof(GuideContainer),
                new PropertyMetadata(null));

        public static readonly DependencyProperty TargetWindowProperty =
            DependencyProperty.Register(
                "TargetWindow", typeof(Window), 
                typeof(GuideContainer), 
                new PropertyMetadata(null, TargetWindowChanged));

        private static void TargetWindowChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the window really changes. Every change hides the close button again,
            // but once the button is attached the method returns right after hiding it.
            if (e.NewValue != e.OldValue)
            { 
                GuideContainer guideContainer = o as GuideContainer;
                guideContainer?.AddCloseButton();
            }
        }

        private Button _windowCloseBtn; //全局关闭按钮
        
        public Window TargetWindow
        {
            get { return (Window) GetValue(TargetWindowProperty); }
            set { SetValue(TargetWindowProperty, value); }
        }

        /// <summary>
        /// Hides the inherited Visibility and forwards to it, so assignments made through a
        /// GuideContainer reference go through this member.
        /// </summary>
        public new Visibility Visibility
        {
            get { return base.Visibility; }
            set
            {
                base.Visibility = value;
            }
        }

        /// <summary>
        /// 获取应用关闭按钮，及启用关闭按钮的Grid
        /// </summary>
        public Button CloseButton
        {
            get { return (Button) GetValue(CloseButtonProperty); }
            set { SetValue(CloseButtonProperty, value); }
        }

        /// <summary>
        /// 初始化引导蒙版
        /// </summary>
        public GuideContainer()
        {
            Visibility = Visibility.Visible;
            // Static hand-off: UserGuideService reads this field, so a later-constructed container
            // replaces the earlier one.
            UserGuideService.Container = this;
            // The canvas itself ignores hit testing; blocking input is done by the service's
            // preview handlers on the window instead.
            IsHitTestVisible = false;
        }

        private void AddCloseButton()
        {
            CloseButton.Visibility = Visibility.Hidden; //无符合要求的步骤时应禁用关闭按钮
            // Stops a second attach: a WPF element that already has a parent cannot be added to
            // another panel.
            if (_windowCloseBtn != null || CloseButton.Parent != null)
            {
                return;
            }

            // The button is only attached when the canvas sits directly in a ContentPresenter
            // whose parent is a Grid; otherwise nothing is added and the cached rectangle stays
            // empty.
            if (VisualParent is ContentPresenter contentPresenter && contentPresenter.Parent is Grid grid)
            {
                // A non-null result here also makes every later call return early at the guard
                // above.
                _windowCloseBtn = TargetWindow.GetChildrenFindName<Button>("CloseWindBtn");
                _overlayGrid = grid;
                _overlayGrid.Children.Add(CloseButton);
                CloseButton.HorizontalAlignment = HorizontalAlignment.Right;
                //设置关闭按钮为可点击区域
                WindowChrome.SetIsHitTestVisibleInChrome(CloseButton, true);
                SetCloseBtnLayout();
                // Takes the first measurement of the button so mouse tests have a rectangle before
                // any step is shown.
                UploadUILayout();
            }
        }

        private void SetCloseBtnLayout()
        {
            Thickness thickness = new Thickness(0, 0, 5, 0);
            // A maximized window gets a larger top and right margin (10 and 12) than the normal
            // right-only margin of 5.
            if (TargetWindow.WindowState == WindowState.Maximized)
            {
                thickness = new Thickness(0, 10, 12, 0);
            }

            CloseButton.Margin = thickness;
        }

        private Rect _closeButtonRect = new Rect();
        private Grid _overlayGrid;

        /// <summary>
        /// 更新UI布局
        /// </summary>
        public bool UploadUILayout()
        {
            // The position is in TargetWindow coordinates, the same space the mouse handlers use
            // through GetPosition.
            Point point = CloseButton.TranslatePoint(new Point(0, 0), TargetWindow);
            Rect temp = new Rect(point, new Size(CloseButton.Width, CloseButton.Height));

            bool isChange = false;
            // Only the top-left corner is compared, so a change of size alone leaves the cached
            // rectangle as it was. For example, cached (0,0) and measured (1200,0) gives true and
            // replaces the cache.
            if (_closeButtonRect.Left != temp.Left
                || _closeButtonRect.Top != temp.Top)
            {
                isChange = true;
                _closeButtonRect = temp;
            }

            return isChange;
        }

        /// <summary>
        /// 后台刷新UI布局
        /// </summary>
        public void UploadUILayoutAsync()
        {
            // The margin is applied at once, but the measurement waits 1000 ms so it reads the
            // position after layout has used the new margin. The bool result of UploadUILayout is
            // discarded.
            SetCloseBtnLayout();
            Task.Delay(1000).ContinueWith(t =>
            {
                // The continuation runs off the UI thread, so the measurement is sent back through
                // the dispatcher, where TranslatePoint may be called.
                Application.Current.Dispatcher.Invoke(UploadUILayout);
            });
        }

        /// <summary>
        /// 判断鼠标事件是否为白名单事件
        /// </summary>
        /// <param name="eventArgs"></param>
        /// <returns></returns>
        public bool IsMousePointContainRect(MouseEventArgs eventArgs)
        {
            // An X of 0 is taken to mean "not measured yet". A button really at X 0 would
            // therefore be measured again on every call.
            if (_closeButtonRect.X == 0)
            {
                Point pointWindow = CloseButton.TranslatePoint(new Point(0, 0), TargetWindow);
                _closeButtonRect = new Rect(pointWindow, new Size(CloseButton.Width, CloseButton.Height));
            }

            Point translatePoint = eventArgs.GetPosition(TargetWindow);

            return _closeButtonRect.Contains(translatePoint);
        }
    }
}

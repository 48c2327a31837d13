/*
 * Runs the guide flow. Steps register in a static dictionary; Show builds the overlay once, hooks
 * the target window's input and non-client messages, and Next walks the sorted step numbers,
 * showing one GuideInfo at a time. While the guide is showing, keyboard, wheel and mouse input is
 * swallowed, except mouse input inside the current step's regions. A Close region or the
 * container's visible close button ends the guide. Finish unhooks everything, collapses the
 * container and stores a flag in the user config so CheckIsGuide returns false afterwards.
 * Container and its TargetWindow must be set before Show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using MovieMaker.Config.ITF;
using MovieMaker.DependencyInjection;
using MovieMaker.GuideService.Controls;

namespace MovieMaker.GuideService
{
    /// <summary>
    /// 引导流程服务
    /// </summary>
    class UserGuideService : IDisposable
    {
        /// <summary>
        /// Win32 non-client messages for a left-button press and a left-button double-click on the
        /// title bar or window frame.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int WM_NCLBUTTONDBLCLK = 0x00A3;

        private PropertyInfo _isShadowPropertyInfo;
        
        /// <summary>
        /// Sorted step numbers. _numGuidStep indexes into this list, pointing at the step after the
        /// one on screen.
        /// </summary>
        private List<int> _lstGuidStep = new List<int>();

        /// <summary>
        /// For steps 10, 20, 30 the list is [10,20,30], and after Show this is 1 while step 10 is
        /// displayed. CurrentGuidStep returns this index, not the step number.
        /// </summary>
        private int _numGuidStep;

        /// <summary>
        /// Static so that GuideInfo elements can register before any service instance exists.
        /// </summary>
        private static Dictionary<int, GuideInfo> _dicGuideStep = new Dictionary<int, GuideInfo>();

        /// <summary>
        /// _mouseDownGuideInfo is captured on a left press, so the matching release is judged
        /// against the same step even if Next ran in between.
        /// </summary>
        private GuideInfo _currentGuideInfo, _mouseDownGuideInfo;

        /// <summary>
        /// Setup happens once per instance. Steps registered after the first Init are neither added
        /// to the container nor sorted.
        /// </summary>
        private bool _isInit;
        
        private bool _isShowGuide = false;

        internal static GuideContainer Container;
        
        private const string GuideKeyName = "ProfessionalTrackUserGuide";

        /// <summary>
        /// Resolved from the application's services on each access.
        /// </summary>
        private IUserConfig _userConfig => Application.Current.GetService<IUserConfig>();
        
        /// <summary>
        /// 获取当前引导步骤，
        /// 
        /// </summary>
        /// <remarks>
        /// - 当未启动时返回类型默认值
        /// </remarks>
        internal int CurrentGuidStep => _numGuidStep;

        private void Init()
        {
            // Handlers are attached on every Show, ahead of the once-only guard, because Finish
            // detaches them.
            AddContainerEvent();
            
            if (_isInit)
            {
                return;
            }
            _isInit = true;
            Window window = Container.TargetWindow;
            Container.Children.Clear(); 
            // Dimming layer at 50% black, sized to the window's current actual size; it is not
            // resized later.
            Container.Children.Add(new Border { Background = Brushes.Black, Opacity = 0.5, Width = window.ActualWidth, Height = window.ActualHeight});
            foreach (GuideInfo guideInfo in _dicGuideStep.Values)
            {
                // Each step is detached from where it was declared before being added, since a
                // parented element cannot join another panel.
                guideInfo.Remove();
                Container.Children.Add(guideInfo);
            }

            SortUserGuide();
        }

        public bool CheckIsGuide()
        {
            // The guide is wanted only while the stored flag is not true.
            return !_userConfig.Get<bool>(GuideKeyName);
        }

        private void AddContainerEvent()
        {
            Container.TargetWindow.PreviewMouseDown += OnPreviewMouseDown;
            // The press handler also handles releases. On release LeftButton is no longer Pressed,
            // so the step captured at press time stays in use.
            Container.TargetWindow.PreviewMouseUp += OnPreviewMouseDown;
            Container.TargetWindow.PreviewKeyDown += OnPreviewKeyDown;
            // Key presses and releases are both swallowed while hooked.
            Container.TargetWindow.PreviewKeyUp += OnPreviewKeyDown;
            Container.TargetWindow.PreviewMouseMove += TargetWindow_MouseMove;
            Container.TargetWindow.PreviewMouseWheel += TargetWindow_PreviewMouseWheel;
        }

        /// <summary>
        /// 引导弹窗是否弹出 
        /// </summary>
        /// <returns></returns>
        public bool IsShowGuide()
        {
            return _isShowGuide;
        }

        /// <summary>
        /// 禁止引导时调整鼠标滚轮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TargetWindow_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = _isShowGuide;
        }

        private void TargetWindow_MouseMove(object sender, MouseEventArgs e)
        {
            // Every move resets the cursor to an arrow. The move is marked handled unless the
            // pointer is inside one of the current step's regions.
            GuideInfo temp = _currentGuideInfo;
            bool isHandle = true;
            MouseRectInfo containMouseRectInfo = null;
            Container.TargetWindow.Cursor = Cursors.Arrow;
            if (temp != null)
            {
                Point point = e.GetPosition(Container.TargetWindow);
                foreach (MouseRectInfo rectInfo in temp.MouseRect)
                {
                    if (rectInfo.Rect.Contains(point))
                    {
                        isHandle = false;
                        containMouseRectInfo = rectInfo;
                        break;
                    }
                }
            }
            
            // The hand cursor appears over the container's close button or over a region whose
            // ShowMouse is true.
            if (Container.IsMousePointContainRect(e) || (containMouseRectInfo != null && containMouseRectInfo.ShowMouse))
            {
                Container.TargetWindow.Cursor = Cursors.Hand;
            }

            e.Handled = isHandle;
        } 
        
        /// <summary>
        /// 只允许点击特定区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _mouseDownGuideInfo = _currentGuideInfo;
            }

            GuideInfo temp = _mouseDownGuideInfo;
            bool isHandle = true;
            MouseRectInfo containMouseRectInfo = null;
            if (temp != null)
            {
                Point point = e.GetPosition(Container.TargetWindow);
                foreach (MouseRectInfo rectInfo in temp.MouseRect)
                {
                    if (rectInfo.Rect.Contains(point))
                    {
                        containMouseRectInfo = rectInfo;
                        isHandle = false;
                        break;
                    }
                }
            }

            // A Close region ends the guide and swallows the event; Click and None regions let it
            // reach the window.
            if (containMouseRectInfo != null)
            {
                if (containMouseRectInfo.RectType == MouseRectType.Close)
                {
                    isHandle = true;
                    Finish();
                }
            }
            else if (Container.IsMousePointContainRect(e) && Container.CloseButton.Visibility == Visibility.Visible)
            {
                isHandle = true;
                Finish();
                
            }
            
            e.Handled = isHandle;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void RemoveContainerEvent()
        {
            Container.TargetWindow.PreviewMouseDown -= OnPreviewMouseDown;
            Container.TargetWindow.PreviewMouseUp -= OnPreviewMouseDown;
            Container.TargetWindow.PreviewKeyDown -= OnPreviewKeyDown;
            Container.TargetWindow.PreviewKeyUp -= OnPreviewKeyDown;
            Container.TargetWindow.PreviewMouseMove -= TargetWindow_MouseMove;
            Container.TargetWindow.PreviewMouseWheel -= TargetWindow_PreviewMouseWheel;
        }

        private HwndSource _hwndSource;

        private void AddWindowHook()
        {
            // The hook is added once; a second Show without an earlier Finish keeps the existing
            // source.
            if (_hwndSource != null || Container.TargetWindow == null)
            {
                return;
            }

            _hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(Container.TargetWindow).Handle);
            _hwndSource.AddHook(WndProc);
        }
        
        private void RemoveWindowHook()
        {
            if (_hwndSource == null)
            {
                return;
            }
            _hwndSource.RemoveHook(WndProc);
            _hwndSource = null;
        }
        
        /// <summary>
        /// Swallows non-client left presses and double-clicks, so the title bar cannot be dragged,
        /// maximized by double-click or used through its caption buttons during the guide.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_NCLBUTTONDBLCLK)
            {
                handled = true;
                return IntPtr.Zero;
            }
            else if (msg == WM_NCLBUTTONDOWN)
            {
                handled = true; //鼠标点击窗口头部最小化按钮，滚动条，关闭工具窗按钮
                return IntPtr.Zero;
            }

            return IntPtr.Zero;
        }
        
        private void SortUserGuide()
        {
            // Sorting gives the order in which Next shows steps, whatever order they registered
            // in.
            List<int> lstTemp = _dicGuideStep.Keys.ToList();
            lstTemp.Sort();
            _lstGuidStep = lstTemp;
        }

        public static void AddGuideInfo(int step, GuideInfo guide)
        {
            _dicGuideStep[step] = guide;
        }
        
        public void Show()
        {
            _isShowGuide = true;
            Init();
            // Every Show starts again from the first sorted step.
            _numGuidStep = 0;
            Container.Visibility = Visibility.Visible;
            // Hooked before Next, so a Finish with no steps left removes the hook again.
            AddWindowHook();
            Next();
        }

        public bool Next()
        {
            // When the guide is not showing, true is reported so callers treat it as finished.
            if (!_isShowGuide)
            {
                return true;
            }
            // The previous step is hidden before the next is looked up, so at most one step is
            // visible.
            _currentGuideInfo?.Hide();
            if (_numGuidStep < _lstGuidStep.Count)
            {
                int step = _lstGuidStep[_numGuidStep];
                // If a sorted number has no entry, the index still advances but no step is shown
                // on this call.
                if (_dicGuideStep.TryGetValue(step, out _currentGuideInfo))
                {
                    //点击关闭按钮，是通过步骤设置的 
                    _currentGuideInfo.IsHitTestVisible = false;
                    _currentGuideInfo.Show();
                    // Re-measures the close button after the step change, since its margin depends
                    // on the window state.
                    Container.UploadUILayoutAsync();
                }

                _numGuidStep++;
            }
            else
            {
                Finish();
                return true;
            }

            return false;
        }

        internal void Finish()
        {
            _isShowGuide = false;
            RemoveContainerEvent();
            Container.TargetWindow.Cursor = Cursors.Arrow;
            Container.Visibility = Visibility.Collapsed;
            // Persisting the flag makes CheckIsGuide return false until ResetGuide clears it.
            _userConfig.Set<bool>(GuideKeyName, true);
            
            RemoveWindowHook();
        }

        internal void ResetGuide()
        {
            // Clearing the flag makes CheckIsGuide ask for the guide again.
            _userConfig.Set<bool>(GuideKeyName, false);
        }

        public void Dispose()
        {
            // Only empties the container; window handlers and the hook are removed by Finish, not
            // here.
            Container.Children.Clear();
        }
    }
}

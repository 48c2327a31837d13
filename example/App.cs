/*
 * Runs a WPF window with a two-step guide over its buttons, and gives the guide code the user
 * config through the Application's IServiceProvider. Main creates App, whose in-memory config is
 * handed out for IUserConfig requests, and runs MainWindow. The window's constructor builds the
 * buttons, the two GuideInfo steps and the layout. OnLoaded then wires the GuideContainer to the
 * window, creates GuideServiceStartup and calls Start only when CheckIsGuide is true. Clicks on
 * Open and Save call Next, and a click on Guide calls ReStart, on whatever instance OnLoaded
 * stored in _guideService.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MovieMaker.Config.ITF;
using MovieMaker.GuideService;
using MovieMaker.GuideService.Controls;

namespace Example
{
    /// <summary>
    /// The host's part: an application that hands out its user config as a service.
    /// </summary>
    public class App : Application, IServiceProvider
    {
        /// <summary>
        /// One store per App, so every IUserConfig request gets the same instance and sees earlier
        /// Set calls.
        /// </summary>
        private readonly IUserConfig _userConfig = new MemoryUserConfig();

        /// <summary>
        /// WPF needs its UI thread in a single-threaded apartment, so Main must carry this
        /// attribute before Run.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            new App().Run(new MainWindow());
        }

        public object GetService(Type serviceType)
        {
            // Any other type gets null. For example, GetService(typeof(string)) returns null.
            return serviceType == typeof(IUserConfig) ? _userConfig : null;
        }
    }

    /// <summary>
    /// User config kept in memory; a key never set reads as default(T).
    /// </summary>
    public class MemoryUserConfig : IUserConfig
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public T Get<T>(string key)
        {
            // A missing key gives default(T), so Get<int> returns 0 and Get<string> returns null.
            // The cast unboxes exactly, so Set<int>("a", 1) followed by Get<long>("a") throws
            // InvalidCastException.
            return _values.TryGetValue(key, out object value) ? (T)value : default(T);
        }

        public void Set<T>(string key, T value)
        {
            // The indexer replaces an existing value instead of throwing as Add would.
            _values[key] = value;
        }
    }

    /// <summary>
    /// A window with two buttons and a two-step guide over them.
    /// </summary>
    public class MainWindow : Window
    {
        private readonly GuideContainer _guideContainer = new GuideContainer();

        private GuideServiceStartup _guideService;

        public MainWindow()
        {
            Title = "Guide example";
            Width = 480;
            Height = 320;

            Button open = new Button { Content = "Open", Width = 80, Margin = new Thickness(10) };
            Button save = new Button { Content = "Save", Width = 80, Margin = new Thickness(10) };
            Button guide = new Button { Content = "Guide", Width = 80, Margin = new Thickness(10) };
            Button skip = new Button { Content = "Skip", Margin = new Thickness(0, 5, 0, 0) };
            // The lambdas read _guideService at click time, not when they are built, so they use
            // the instance that OnLoaded assigns.
            open.Click += (sender, e) => _guideService.Next();
            save.Click += (sender, e) => _guideService.Next();
            guide.Click += (sender, e) => _guideService.ReStart();

            // CalcLocation reads ActualWidth when it is called, after layout. With Open 80 wide at
            // window x=10, the point (90, 0) maps to window x=100, just right of the button.
            GuideInfo openStep = new GuideInfo
            {
                Step = 1,
                Background = Brushes.White,
                Padding = new Thickness(8),
                Child = new TextBlock { Text = "Step 1: click Open." },
                CalcLocation = (window, panel) => open.TranslatePoint(new Point(open.ActualWidth + 10, 0), window),
            };
            openStep.MouseElements.Add(new MouseRectInfo { MouseElement = open, RectType = MouseRectType.Click });

            StackPanel saveText = new StackPanel();
            saveText.Children.Add(new TextBlock { Text = "Step 2: click Save." });
            saveText.Children.Add(skip);
            GuideInfo saveStep = new GuideInfo
            {
                Step = 2,
                Background = Brushes.White,
                Padding = new Thickness(8),
                Child = saveText,
                CalcLocation = (window, panel) => save.TranslatePoint(new Point(save.ActualWidth + 10, 0), window),
            };
            saveStep.MouseElements.Add(new MouseRectInfo { MouseElement = save, RectType = MouseRectType.Click });
            saveStep.MouseElements.Add(new MouseRectInfo { MouseElement = skip, RectType = MouseRectType.Close });

            StackPanel content = new StackPanel { HorizontalAlignment = HorizontalAlignment.Left };
            content.Children.Add(open);
            content.Children.Add(save);
            content.Children.Add(guide);
            // The steps sit in the same panel as the buttons, so they are part of the window's
            // visual tree.
            content.Children.Add(openStep);
            content.Children.Add(saveStep);

            Grid root = new Grid();
            root.Children.Add(content);
            // A later child in the same Grid cell draws on top, so the guide container covers the
            // buttons.
            root.Children.Add(new ContentPresenter { Content = _guideContainer });
            Content = root;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // CloseButton goes first: setting TargetWindow adds it to the root grid.
            _guideContainer.CloseButton = new Button
            {
                Content = "X",
                Width = 30,
                Height = 24,
                VerticalAlignment = VerticalAlignment.Top,
            };
            _guideContainer.TargetWindow = this;
            _guideService = new GuideServiceStartup();
            _guideService.AddInitAction(() => _guideContainer.CloseButton.Visibility = Visibility.Visible);
            // If CheckIsGuide is false, Start is not called on load, and only the Guide button's
            // ReStart calls into the service.
            if (_guideService.CheckIsGuide())
            {
                _guideService.Start();
            }
        }
    }
}

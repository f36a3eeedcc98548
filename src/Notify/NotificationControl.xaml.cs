/*
 * A WPF notification window that paints itself by status, places itself in a stacked slot, fades
 * and slides in, and closes by click or after an optional countdown. The constructor stores the
 * slot index (Count), the countdown length and the location, and the Loaded handler reads all
 * three to place the window and start the countdown. MoveDown and CloseIt later tell the two
 * layouts apart by comparing Left with the right-bottom position, not by reading the stored
 * location. CloseIt fades the window out and calls Close only when its slide finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace IxvaTra.Notify
{
    public partial class NotificationControl
    {
        /// <summary>
        /// Countdown length in seconds, used both as the progress bar's maximum and as the
        /// animation's duration.
        /// </summary>
        private readonly int Timer;
        /// <summary>
        /// Read only by the Loaded handler; later moves infer the layout from Left instead.
        /// </summary>
        private NotificationManager.NotificationLocation _location;

        /// <summary>
        /// Leaves Count and Timer at 0, so the window takes the base slot and shows no countdown,
        /// and no status colour or icon is set.
        /// </summary>
        public NotificationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Slot index in the stack; each slot is the window height plus a 10-unit gap, so with
        /// height 100 and Count 2 the window sits 220 above the base position.
        /// </summary>
        public int Count { get; set; }

        public NotificationControl(String Head, String Data, int count, int timer, NotificationManager.NotificationStatus status, NotificationManager.NotificationLocation location)
        {
            // Must run first, because BackgroundPainter and the text assignments use elements that
            // it creates.
            InitializeComponent();
            BackgroundPainter(status);
            this._location = location;
            txt_Data.Text = Data;
            txt_Header.Text = Head;
            Count = count;
            this.Topmost = true;
            Timer = timer;
        }

        /// <summary>
        /// Error, Success and Warning use the same colour at both gradient stops, giving a flat
        /// fill; a status not listed keeps the look the markup defines.
        /// </summary>
        private void BackgroundPainter(NotificationManager.NotificationStatus status)
        {
            switch (status)
            {
                case NotificationManager.NotificationStatus.Notification:
                    brdrBackground.Background = new LinearGradientBrush(
                        Color.FromRgb(17, 17, 17),
                        Color.FromRgb(42, 42, 42),
                        new Point(0.1, 0.1), new Point(1, 1));
                    // Relative URIs are resolved against the application's base location when the
                    // image loads.
                    imgNotification.Source = new BitmapImage(new Uri(@"../Sources/notification.png", UriKind.Relative));
                    break;
                case NotificationManager.NotificationStatus.Error:
                    brdrBackground.Background = new LinearGradientBrush(
                        Color.FromRgb(179, 58, 58),
                        Color.FromRgb(179, 58, 58),
                        new Point(0.1, 0.1), new Point(1, 1));
                    imgNotification.Source = new BitmapImage(new Uri(@"../Sources/error.png", UriKind.Relative));
                    break;
                case NotificationManager.NotificationStatus.Success:
                    brdrBackground.Background = new LinearGradientBrush(
                        Color.FromRgb(25, 135, 84),
                        Color.FromRgb(25, 135, 84),
                        new Point(0.1, 0.1), new Point(1, 1));
                    imgNotification.Source = new BitmapImage(new Uri(@"../Sources/success.png", UriKind.Relative));
                    break;
                case NotificationManager.NotificationStatus.Warning:
                    brdrBackground.Background = new LinearGradientBrush(
                        Color.FromRgb(255, 193, 7),
                        Color.FromRgb(255, 193, 7),
                        new Point(0.1, 0.1), new Point(1, 1));
                    imgNotification.Source = new BitmapImage(new Uri(@"../Sources/error.png", UriKind.Relative));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Any mouse button closes the window early, before the countdown ends.
        /// </summary>
        private void UIElement_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CloseIt();
        }

        private void NotificationControl_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Storyboard _storyboard = new Storyboard();
                Storyboard _sb = new Storyboard();
                DoubleAnimation _animation = new DoubleAnimation();
                var rect = System.Windows.SystemParameters.WorkArea;
                // With a window height of 100 and Count 1, the offset is 110, so the window sits
                // one slot above the base position.
                var slotOffset = Count * (Window.Height + 10);
                // ParentCenter centres the window over the main window, aligns its slot with the
                // main window's bottom, and slides up from 200 below that bottom.
                if (_location == NotificationManager.NotificationLocation.ParentCenter)
                {
                    this.Left = (System.Windows.Application.Current.MainWindow.Left +
                                 (System.Windows.Application.Current.MainWindow.Width - Window.Width) / 2);
                    Top = System.Windows.Application.Current.MainWindow.Top
                          + System.Windows.Application.Current.MainWindow.Height - Window.Height - slotOffset;
                    _animation.To = Top;
                    _animation.From = System.Windows.Application.Current.MainWindow.Top +
                                      System.Windows.Application.Current.MainWindow.Height +
                                      200;
                    _animation.Duration = TimeSpan.FromMilliseconds(500);
                }
                else if (_location == NotificationManager.NotificationLocation.RightBottom)
                {
                    Left = rect.Right - this.Width;
                    Top = rect.Bottom - this.Height - slotOffset;
                    _animation.To = Top;
                    _animation.From = rect.Bottom;
                    _animation.Duration = TimeSpan.FromMilliseconds(500);
                }
                var da = new DoubleAnimation() { From = 0.0, To = 1.0 };
                da.Duration = TimeSpan.FromMilliseconds(500);
                // The fade finds its target through the window's Name within the scope passed to
                // Begin, while the slide below targets the window object directly.
                Storyboard.SetTargetName(da, Name);
                Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));
                _storyboard.Children.Add(da);
                _storyboard.Begin(this);
                _sb.Children.Add(_animation);
                Storyboard.SetTarget(_sb, this);
                Storyboard.SetTargetProperty(_sb, new PropertyPath("Top"));
                _sb.Begin();
            }
            catch (Exception ex)
            {

            }

            // A Timer of zero or less shows no countdown, so only a click closes the window. The
            // countdown also runs when positioning or the animations fail.
            if (Timer > 0)
            {
                StartProgressBar();
            }
        }

        /// <summary>
        /// Animates the bar from 0 to Timer over Timer seconds, one unit per second; Timer 5 fills
        /// the bar in 5 seconds and then closes the window.
        /// </summary>
        public void StartProgressBar()
        {
            proBar.Maximum = Timer;
            proBar.Value = 0;

            DoubleAnimation da = new DoubleAnimation();
            da.From = 0;
            da.To = proBar.Maximum;
            da.Duration = TimeSpan.FromSeconds(Timer);
            da.Completed += new EventHandler((object sender, EventArgs args) =>
            {
                this.CloseIt();
            });
            proBar.BeginAnimation(ProgressBar.ValueProperty, da);
        }

        /// <summary>
        /// Shifts the window one slot down, for example when a notification beneath it goes away.
        /// </summary>
        public void MoveDown()
        {
            try
            {
                // Decrements before computing the offset so the target uses the new slot; there is
                // no lower bound, so at Count 0 it becomes -1.
                Count--;
                var slotOffset = Count * (this.Height + 10);
                var rect = System.Windows.SystemParameters.WorkArea;
                Storyboard _sb = new Storyboard();
                DoubleAnimation _animation = new DoubleAnimation();
                // Exact equality with the right-bottom Left set on load marks that layout; there
                // the target is recomputed from the work area, so with Count now 1 and height 100
                // it is Bottom minus 210.
                if (this.Left == rect.Right - this.Width)
                {
                    _animation.To = rect.Bottom - this.Height - slotOffset;
                    _animation.From = this.Top;
                    _animation.Duration = TimeSpan.FromMilliseconds(250);
                }
                else
                {
                    // For other layouts the window moves down by one slot (height plus 10) from
                    // wherever it is now.
                    _animation.To = this.Top + this.Height + 10;
                    _animation.From = this.Top;
                    _animation.Duration = TimeSpan.FromMilliseconds(250);
                }
                _sb.Children.Add(_animation);
                Storyboard.SetTarget(_sb, this);
                Storyboard.SetTargetProperty(_sb, new PropertyPath("Top"));
                _sb.Begin();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Fades out and slides off over 500 ms; both the click handler and the countdown end here.
        /// </summary>
        public void CloseIt()
        {
            try
            {
                Storyboard _storyboard = new Storyboard();
                Storyboard _sb = new Storyboard();
                var rect = System.Windows.SystemParameters.WorkArea;
                DoubleAnimation _animation = new DoubleAnimation();
                if (this.Left == rect.Right - this.Width)
                {
                    // Right-bottom windows slide to 200 below the work area; others slide to the
                    // main window's bottom edge.
                    _animation.To = rect.Bottom + 200;
                    _animation.From = this.Top;
                    _animation.Duration = TimeSpan.FromMilliseconds(500);
                }
                else
                {
                    _animation.To = System.Windows.Application.Current.MainWindow.Top + System.Windows.Application.Current.MainWindow.Height;
                    _animation.From = this.Top;
                    _animation.Duration = TimeSpan.FromMilliseconds(500);
                }

                var da = new DoubleAnimation() { From = 1.0, To = 0.0 };
                da.Duration = TimeSpan.FromMilliseconds(500);
                Storyboard.SetTargetName(da, Name);
                Storyboard.SetTargetProperty(da, new PropertyPath(OpacityProperty));
                _storyboard.Children.Add(da);
                _storyboard.Begin(this);

                // The handler is attached before Begin, and the window stays open until the slide
                // completes.
                _animation.Completed += (sender, args) => this.Close();
                _sb.Children.Add(_animation);
                Storyboard.SetTarget(_sb, this);
                Storyboard.SetTargetProperty(_sb, new PropertyPath("Top"));
                _sb.Begin();
            }
            catch (Exception ex)
            {
                // If building or starting the animations throws, the window closes at once without
                // animating.
                this.Close();
            }
        }
    }
}

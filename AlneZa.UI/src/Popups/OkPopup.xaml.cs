/*
 * Code-behind for a popup control meant to be the direct content of a Window, with dependency
 * properties carrying caption, message, logo image, items, corner radius, type, button text and a
 * bool? Result to the markup. The Confirm, Cancel and Close handlers settle Result, stop the
 * countdown, collapse the control and, when the parent is a Window, copy Result into its
 * DialogResult and close it. A CountDownOK value raised from 0 drives Timer_Tick once per second
 * until it reaches 0 and the popup confirms itself. Dragging the border moves the hosting window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace AlneZa.UI.Popups
{
    /// <summary>
    /// Interaction logic for OkPopup.xaml
    /// </summary>
    public partial class OkPopup : UserControl
    {

        /// <summary>
        /// Each OkPopup instance has its own countdown timer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer;
        #region Metody

        #region CornerRadius
        /// <summary>
        /// Defaults to a uniform radius of 5 on every corner when nothing else is set.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius",
                                                typeof(CornerRadius), typeof(OkPopup), new PropertyMetadata(new CornerRadius(5.0)) );

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)this.GetValue(OkPopup.CornerRadiusProperty); }
            set { this.SetValue(OkPopup.CornerRadiusProperty, value); }
        }

        #endregion
        #region MessageType

        public static readonly DependencyProperty MessageTypeProperty = DependencyProperty.Register("MessageType",
                                                typeof(string), typeof(OkPopup), new PropertyMetadata(string.Empty));

        public string MessageType
        {
            get { return (string)this.GetValue(OkPopup.MessageTypeProperty); }
            set { this.SetValue(OkPopup.MessageTypeProperty, value); }
        }

        #endregion

        #region OKButtonText

        public static readonly DependencyProperty OKButtonTextProperty = DependencyProperty.Register("OKButtonText",
                                                typeof(string), typeof(OkPopup), new PropertyMetadata("OK"));

        public string OKButtonText
        {
            get { return (string)this.GetValue(OkPopup.OKButtonTextProperty); }
            set { this.SetValue(OkPopup.OKButtonTextProperty, value); }
        }
        #endregion

        #region Caption

        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption",
                                                            typeof(string), typeof(OkPopup),new PropertyMetadata(string.Empty) );

        public string Caption
        {
            get { return (string)this.GetValue(OkPopup.CaptionProperty); }
            set { this.SetValue(OkPopup.CaptionProperty, value); }
        }

        

        #endregion

        #region Logo

        // Using a DependencyProperty as the backing store for Logo.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LogoProperty = DependencyProperty.Register("Logo", typeof(ImageSource), typeof(OkPopup));
        public ImageSource Logo
        {
            get
            {
                return (ImageSource)this.GetValue(OkPopup.LogoProperty);
            }
            set
            {
                this.SetValue(OkPopup.LogoProperty, value);
            }
        }

        #endregion

        #region Message
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message",
                                                    typeof(string), typeof(OkPopup), new PropertyMetadata(string.Empty));
        public string Message
        {
            get { return (string)this.GetValue(OkPopup.MessageProperty); }
            set { this.SetValue(OkPopup.MessageProperty, value); }
        }
        #endregion

        #region Items
        /// <summary>
        /// Typed as object with no default, so it reads null until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items",
                                                    typeof(object), typeof(OkPopup));
        public object Items
        {
            get { return this.GetValue(OkPopup.ItemsProperty); }
            set { this.SetValue(OkPopup.ItemsProperty, value); }
        }

        #endregion

        #region Result
        /// <summary>
        /// Starts as null; only Confirm, Cancel or the countdown set it, and Close_Click passes it
        /// on unchanged.
        /// </summary>
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result",
                                 typeof(bool?), typeof(OkPopup) );

        public bool? Result
        {
            get { return (bool?)this.GetValue(OkPopup.ResultProperty); }
            set { this.SetValue(OkPopup.ResultProperty, value); }
        }
        #endregion

        #region Command

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command",
                             typeof(ICommand), typeof(OkPopup) );

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(OkPopup.CommandProperty); }
            set { this.SetValue(OkPopup.CommandProperty, value); }
        }
        #endregion

        #region CountDownOK

        /// <summary>
        /// Seconds left before the popup confirms itself; with no default given it starts at the
        /// int default of 0, meaning no countdown.
        /// </summary>
        public static readonly DependencyProperty CountDownOKProperty = DependencyProperty.Register("CountDownOK",
                                                                typeof(int), typeof(OkPopup),new PropertyMetadata(CountDownOKChanged));
                                                               

        public int CountDownOK
        {
            get { return (int)this.GetValue(OkPopup.CountDownOKProperty); }
            set { this.SetValue(OkPopup.CountDownOKProperty, value); }
        }

        /// <summary>
        /// The countdown starts only on a change from 0 to a positive value. Every such change adds
        /// one more Tick handler to this popup's timer.
        /// </summary>
        private static void CountDownOKChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The is-int checks guard the casts. The lambda captures d and passes it to Timer_Tick
            // as sender, so the static handler knows which popup to count down. Example: setting 3
            // while the value is 0 starts the timer; setting 3 while it is 2 does nothing, and the
            // countdown's own step from 1 to 0 does nothing either.
            if (e.OldValue is int && (int)e.OldValue == 0 && e.NewValue is int && (int)e.NewValue > 0)
            {
                OkPopup popup = (OkPopup)d;
                popup._timer.Tick += (s, args) => OkPopup.Timer_Tick(d, args);
                popup._timer.Start();
            }
        }



        #endregion
        public OkPopup()
        {
            this.InitializeComponent();
            
             // Every new OkPopup creates its own timer.
             _timer = new System.Windows.Threading.DispatcherTimer();
            // One tick per second, so CountDownOK counts seconds; the timer stays stopped until
            // CountDownOKChanged starts it.
            _timer.Interval = TimeSpan.FromSeconds(1);


        }

        /// <summary>
        /// Result is set before it is copied to DialogResult, so the window receives true, and the
        /// timer is stopped first so no later tick can close the window again.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            this.Result = true;
            _timer.Stop();
            this.Visibility = Visibility.Collapsed;
            // Parent is a Window only when the popup is the window's direct content; otherwise it
            // is just hidden and callers must read Result. Setting DialogResult requires the
            // window to have been opened with ShowDialog.
            Window w = this.Parent as Window;
            if (w != null)
            {
                w.DialogResult = this.Result;
                w.Close();
            }

        }

        /// <summary>
        /// Same steps as Confirm_Click with Result false, so ShowDialog returns false.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = false;
            _timer.Stop();
            this.Visibility = Visibility.Collapsed;
            
            Window w = this.Parent as Window;
            if (w != null)
            {
                w.DialogResult = this.Result;
                w.Close();
            }

        }

        /// <summary>
        /// Leaves Result untouched: if neither a button nor the countdown has set it, it is still
        /// null, so ShowDialog returns null.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            _timer.Stop();
            Window w = this.Parent as Window;
            if (w != null)
            {
                w.DialogResult = this.Result;
                w.Close();
            }
            
        }


        /// <summary>
        /// Runs once per second with the popup as sender and does nothing unless the popup sits
        /// directly in a Window. Example: CountDownOK raised from 0 to 3 gives ticks writing 2, 1
        /// and 0; the fourth tick reads 0, stops the timer, sets Result and DialogResult to true
        /// and closes the window, about four seconds after the start.
        /// </summary>
        private static void Timer_Tick(object sender, EventArgs e)
        {

            DependencyObject dp = sender as DependencyObject;

            if (dp != null)
            {
                UserControl uc = sender as UserControl;
                if(uc != null)
                {
                    Window w = uc.Parent as Window;
                    if (w != null)
                    {
                        int countDown = (int)dp.GetValue(OkPopup.CountDownOKProperty);
                        // Each decrement goes through SetValue and runs CountDownOKChanged with a
                        // positive old value, which adds no handler. A caller writing 0
                        // mid-countdown makes the next tick confirm at once.
                        if (countDown == 0)
                        {
                            ((OkPopup)dp)._timer.Stop();
                            dp.SetValue(ResultProperty, true);
                            w.DialogResult = true;
                            w.Close();
                            
                        }
                        else
                            dp.SetValue(OkPopup.CountDownOKProperty, --countDown);
                    }
                }
            }

        }

        /// <summary>
        /// Moves the hosting window while the left button is held on the border; DragMove throws if
        /// the button is already up when it runs, and any exception is swallowed so a failed drag
        /// leaves the window in place.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Window w = this.Parent as Window;
                if (w != null)
                {
                    try
                    {
                        w.DragMove();
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
        }
    }
    #endregion


}

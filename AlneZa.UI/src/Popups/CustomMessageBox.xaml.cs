/*
 * Code-behind for a message box control meant to be the direct content of a Window, with
 * dependency properties carrying caption, message, logo, type, button texts and a bool? result to
 * the markup. The Confirm, Cancel and Close handlers settle Result, stop the countdown, collapse
 * the control and, when the parent is a Window, copy Result into its DialogResult and close it.
 * Raising CountDownOK from 0 starts a one-second timer whose ticks count the value down and then
 * confirm the box as if OK had been clicked. Dragging the border moves the hosting window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace AlneZa.UI.Popups
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : UserControl
    {

        /// <summary>
        /// Each instance has its own timer, so a box only starts and stops its own countdown.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer;
        #region Metody

        #region Caption

        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption",
                                                            typeof(string), typeof(CustomMessageBox),new PropertyMetadata(string.Empty) );

        public string Caption
        {
            get { return (string)this.GetValue(CustomMessageBox.CaptionProperty); }
            set { this.SetValue(CustomMessageBox.CaptionProperty, value); }
        }
        #endregion

        #region Logo

        // Using a DependencyProperty as the backing store for Logo.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LogoProperty = DependencyProperty.Register("Logo", typeof(object), typeof(CustomMessageBox));
        public object Logo
        {
            get
            {
                return this.GetValue(CustomMessageBox.LogoProperty);
            }
            set
            {
                this.SetValue(CustomMessageBox.LogoProperty, value);
            }
        }

        #endregion

        #region Message
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message",
                                                    typeof(string), typeof(CustomMessageBox), new PropertyMetadata(string.Empty));
        public string Message
        {
            get { return (string)this.GetValue(CustomMessageBox.MessageProperty); }
            set { this.SetValue(CustomMessageBox.MessageProperty, value); }
        }
        #endregion

        #region Result
        /// <summary>
        /// No default is given, so Result starts as null; only Confirm, Cancel or the countdown set
        /// it, and Close_Click passes whatever it holds to the window.
        /// </summary>
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result",
                                 typeof(bool?), typeof(CustomMessageBox) );

        public bool? Result
        {
            get { return (bool?)this.GetValue(CustomMessageBox.ResultProperty); }
            set { this.SetValue(CustomMessageBox.ResultProperty, value); }
        }
        #endregion

        #region Command

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command",
                             typeof(ICommand), typeof(CustomMessageBox) );

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(CustomMessageBox.CommandProperty); }
            set { this.SetValue(CustomMessageBox.CommandProperty, value); }
        }
        #endregion

        #region MessageType

        public static readonly DependencyProperty MessageTypeProperty = DependencyProperty.Register("MessageType",
                                                                                typeof(string), typeof(CustomMessageBox), new PropertyMetadata(string.Empty));

        public string MessageType
        {
            get { return (string)this.GetValue(CustomMessageBox.MessageTypeProperty); }
            set { this.SetValue(CustomMessageBox.MessageTypeProperty, value); }
        }
        #endregion

        #region CountDownOK

        /// <summary>
        /// Seconds left before the box confirms itself; with no default given it starts at the int
        /// default of 0, which means no countdown.
        /// </summary>
        public static readonly DependencyProperty CountDownOKProperty = DependencyProperty.Register("CountDownOK",
                                                                typeof(int), typeof(CustomMessageBox),new PropertyMetadata(CountDownOKChanged));
                                                               

        public int CountDownOK
        {
            get { return (int)this.GetValue(CustomMessageBox.CountDownOKProperty); }
            set { this.SetValue(CustomMessageBox.CountDownOKProperty, value); }
        }

        /// <summary>
        /// Acts only on a change from 0 to a positive value, which subscribes one more Tick handler
        /// and starts the timer; the countdown's own steps and changes between positive values are
        /// ignored. The lambda passes the control itself as sender, so the static Timer_Tick can
        /// read and write its properties. Example: setting 3 while the value is 0 starts the
        /// countdown; setting 3 while it is 2 does nothing.
        /// </summary>
        private static void CountDownOKChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is int && (int)e.OldValue == 0 && e.NewValue is int && (int)e.NewValue > 0)
            {
                ((CustomMessageBox)d)._timer.Tick += (s, args) => CustomMessageBox.Timer_Tick(d, args);
                ((CustomMessageBox)d)._timer.Start();
            }
        }

        #endregion

        #region OKButtonText

        public static readonly DependencyProperty OKButtonTextProperty = DependencyProperty.Register("OKButtonText",
                                                                                typeof(string), typeof(CustomMessageBox), new PropertyMetadata("OK"));

        public string OKButtonText
        {
            get { return (string)this.GetValue(CustomMessageBox.OKButtonTextProperty); }
            set { this.SetValue(CustomMessageBox.OKButtonTextProperty, value); }
        }
        #endregion

        #region CancelButtonProperty

        public static readonly DependencyProperty CancelButtonTextProperty = DependencyProperty.Register("CancelButtonText",
                                                                   typeof(string), typeof(CustomMessageBox), new PropertyMetadata("Anuluj"));

        public string CancelButtonText
        {
            get { return (string)this.GetValue(CustomMessageBox.CancelButtonTextProperty); }
            set { this.SetValue(CustomMessageBox.CancelButtonTextProperty, value); }
        }
        #endregion



        public CustomMessageBox()
        {
            this.InitializeComponent();
            
             // Runs for every new instance and creates that instance's own timer.
             _timer = new System.Windows.Threading.DispatcherTimer();
            // One tick per second, so CountDownOK counts seconds; the timer stays stopped until
            // CountDownOKChanged starts it.
            _timer.Interval = TimeSpan.FromSeconds(1);


        }

        /// <summary>
        /// Result is set before it is copied to DialogResult, so the window receives true, and the
        /// timer is stopped first so no later tick can close the window a second time.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            this.Result = true;
            _timer.Stop();
            this.Visibility = Visibility.Collapsed;
            // Parent is a Window only when the control is the window's direct content; otherwise
            // the control is just hidden and callers must read Result. Setting DialogResult
            // requires the window to have been opened with ShowDialog.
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
        /// Runs once per second with the control as sender and does nothing unless that control
        /// sits directly in a Window. Example: CountDownOK raised from 0 to 3 gives ticks that
        /// write 2, 1 and 0; the fourth tick reads 0, stops the timer, sets Result and DialogResult
        /// to true and closes the window, about four seconds after the start.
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
                        int countDown = (int)dp.GetValue(CustomMessageBox.CountDownOKProperty);
                        // Each decrement goes through SetValue and so runs CountDownOKChanged
                        // again, but with a positive old value, which neither adds a handler nor
                        // restarts the timer. A caller writing 0 mid-countdown makes the next tick
                        // confirm at once.
                        if (countDown == 0)
                        {
                            ((CustomMessageBox)uc)._timer.Stop();
                            dp.SetValue(ResultProperty, true);
                            w.DialogResult = true;
                            w.Close();
                            
                        }
                        else
                            dp.SetValue(CustomMessageBox.CountDownOKProperty, --countDown);
                    }
                }
            }

        }

        /// <summary>
        /// Moves the hosting window while the left button is held on the border; DragMove throws if
        /// the button is already up when it runs, and any exception is swallowed so a failed drag
        /// just leaves the window where it was.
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

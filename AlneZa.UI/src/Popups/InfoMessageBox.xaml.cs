/*
 * Code-behind for an information box control meant to be the direct content of a Window.
 * Dependency properties carry caption, message, type, command and button texts to the markup. The
 * Confirm, Cancel and Close handlers settle a bool? Result, stop the shared timer, collapse the
 * control and, when the parent is a Window, copy Result into its DialogResult and close it.
 * Dragging the border moves the hosting window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace AlneZa.UI.Popups
{
    /// <summary>
    /// Interaction logic for InfoMessageBox.xaml
    /// </summary>
    public partial class InfoMessageBox : UserControl
    {

        /// <summary>
        /// Static, so all instances share one timer: each constructor replaces it, and Stop in any
        /// handler acts on the timer made by the most recently constructed instance.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer _timer;
        #region Metody

        #region InfoCaption

        public static readonly DependencyProperty InfoCaptionProperty = DependencyProperty.Register("InfoCaption",
                                                            typeof(string), typeof(InfoMessageBox),new PropertyMetadata(string.Empty) );

        public string InfoCaption
        {
            get { return (string)this.GetValue(InfoMessageBox.InfoCaptionProperty); }
            set { this.SetValue(InfoMessageBox.InfoCaptionProperty, value); }
        }
        #endregion

       
        #region InfoMessage
        public static readonly DependencyProperty InfoMessageProperty = DependencyProperty.Register("InfoMessage",
                                                    typeof(string), typeof(InfoMessageBox), new PropertyMetadata(string.Empty));
        public string InfoMessage
        {
            get { return (string)this.GetValue(InfoMessageBox.InfoMessageProperty); }
            set { this.SetValue(InfoMessageBox.InfoMessageProperty, value); }
        }
        #endregion

        #region Result
        /// <summary>
        /// No default is given, so Result starts as null until Confirm or Cancel sets it.
        /// </summary>
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result",
                                 typeof(bool?), typeof(InfoMessageBox) );

        public bool? Result
        {
            get { return (bool?)this.GetValue(InfoMessageBox.ResultProperty); }
            set { this.SetValue(InfoMessageBox.ResultProperty, value); }
        }
        #endregion

        #region Command

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command",
                             typeof(ICommand), typeof(InfoMessageBox) );

        public ICommand Command
        {
            get { return (ICommand)this.GetValue(InfoMessageBox.CommandProperty); }
            set { this.SetValue(InfoMessageBox.CommandProperty, value); }
        }
        #endregion

        #region InfoMessageType

        /// <summary>
        /// Typed as object with a boxed int 0 as default, so until a caller sets it the value reads
        /// as the int 0, not null or a string.
        /// </summary>
        public static readonly DependencyProperty InfoMessageTypeProperty = DependencyProperty.Register("InfoMessageType",
                                                                                typeof(Object), typeof(InfoMessageBox), new PropertyMetadata(0));

        public Object InfoMessageType
        {
            get { return (Object)this.GetValue(InfoMessageBox.InfoMessageTypeProperty); }
            set { this.SetValue(InfoMessageBox.InfoMessageTypeProperty, value); }
        }
        #endregion

        #region InfoButtonText

        public static readonly DependencyProperty InfoButtonTextProperty = DependencyProperty.Register("InfoButtonText",
                                                                                typeof(string), typeof(InfoMessageBox), new PropertyMetadata("OK"));

        public string InfoButtonText
        {
            get { return (string)this.GetValue(InfoMessageBox.InfoButtonTextProperty); }
            set { this.SetValue(InfoMessageBox.InfoButtonTextProperty, value); }
        }
        #endregion

        #region InfoCancelButtonProperty

        public static readonly DependencyProperty InfoCancelButtonTextProperty = DependencyProperty.Register("InfoCancelButtonText",
                                                                   typeof(string), typeof(InfoMessageBox), new PropertyMetadata("Anuluj"));

        public string InfoCancelButtonText
        {
            get { return (string)this.GetValue(InfoMessageBox.InfoCancelButtonTextProperty); }
            set { this.SetValue(InfoMessageBox.InfoCancelButtonTextProperty, value); }
        }
        #endregion



        public InfoMessageBox()
        {
            this.InitializeComponent();
            
             _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);


        }

        /// <summary>
        /// Result is set before it is copied to DialogResult, so the window receives true. Parent
        /// is a Window only when the control is the window's direct content; otherwise the control
        /// is just hidden and callers must read Result.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            this.Result = true;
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
        /// Leaves Result untouched: if no button has set it, it is still null, so ShowDialog
        /// returns null. Setting DialogResult requires the window to have been opened with
        /// ShowDialog.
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
        /// Moves the hosting window while the left button is held on the border; DragMove throws if
        /// the button is already up, and any exception is swallowed so a failed drag leaves the
        /// window in place.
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

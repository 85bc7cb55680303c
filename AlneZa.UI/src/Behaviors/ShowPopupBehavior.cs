/*
 * Attached properties let a XAML element ask for a modal confirmation dialog: setting ShowPopup to
 * true opens it at once if the element is loaded, or else when its Loaded event fires.
 * CustomAction reads the caption, message, logo, countdown, message type and button texts from
 * that same element. It places them in a CustomMessageBox inside a borderless window owned by the
 * element's window and blocks on ShowDialog. A true result runs CommandWithConfirmation with the
 * CommandWithConfirmationProperty value as its parameter; any other result runs CommandCancel with
 * null. All per-element state lives in the attached properties, and the class itself holds no
 * mutable state.
 */
using System.Windows;
using System.Windows.Input;
using AlneZa.UI.Popups;

namespace AlneZa.UI.Behaviors
{
    /// <summary>
    /// All members are static; the class only serves as the owner type the attached properties
    /// below are registered under.
    /// </summary>
    public class ShowPopupBehavior
    {
        #region attached properties
        public static string GetConfirmationCaption(DependencyObject obj)
        {
            return (string)obj.GetValue(ConfirmationCaptionProperty);
        }

        public static void SetConfirmationCaption(DependencyObject obj, string value)
        {
            obj.SetValue(ConfirmationCaptionProperty, value);
        }

        public static string GetConfirmationMessage(DependencyObject obj)
        {
            return (string)obj.GetValue(ConfirmationMessageProperty);
        }

        public static void SetConfirmationMessage(DependencyObject obj, string value)
        {
            obj.SetValue(ConfirmationMessageProperty, value);
        }

        public static object GetConfirmationLogo(DependencyObject obj)
        {
            return (object)obj.GetValue(ConfirmationLogoProperty);
        }

        public static void SetConfirmationLogo(DependencyObject obj, object value)
        {
            obj.SetValue(ConfirmationLogoProperty, value);
        }

        public static ICommand GetCommandWithConfirmation(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandWithConfirmationProperty);
        }

        public static void SetCommandWithConfirmation(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandWithConfirmationProperty, value);
        }

        public static ICommand GetCommandCancel(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandCancelProperty);
        }

        public static void SetCommandCancel(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandCancelProperty, value);
        }

        /// <summary>
        /// The value kept here is passed as the parameter when CommandWithConfirmation runs after
        /// the dialog returns true.
        /// </summary>
        public static object GetCommandWithConfirmationProperty(DependencyObject obj)
        {
            return (object)obj.GetValue(CommandWithConfirmationPropertyProperty);
        }

        public static void SetCommandWithConfirmationProperty(DependencyObject obj, object value)
        {
            obj.SetValue(CommandWithConfirmationPropertyProperty, value);
        }

        /// <summary>
        /// Registered with a default of 0, so reading it on an element that never set it still
        /// unboxes to an int.
        /// </summary>
        public static int GetCountDownOK(DependencyObject obj)
        {
            return (int)obj.GetValue(CountDownOKProperty);
        }

        public static void SetCountDownOK(DependencyObject obj, int value)
        {
            obj.SetValue(CountDownOKProperty, value);
        }

        public static bool GetShowPopup(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowPopupProperty);
        }

        public static void SetShowPopup(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowPopupProperty, value);
        }

        public static string GetOKButtonText(DependencyObject obj)
        {
            return (string)obj.GetValue(OKButtonTextProperty);
        }

        public static void SetOKButtonText(DependencyObject obj, string value)
        {
            obj.SetValue(OKButtonTextProperty, value);
        }

        public static string GetCancelButtonText(DependencyObject obj)
        {
            return (string)obj.GetValue(CancelButtonTextProperty);
        }

        public static void SetCancelButtonText(DependencyObject obj, string value)
        {
            obj.SetValue(CancelButtonTextProperty, value);
        }

        /// <summary>
        /// CustomAction reads this value with "as string", so any non-string value, including the
        /// registered default 0, reaches the message box as null.
        /// </summary>
        public static object GetMessageType(DependencyObject obj)
        {
            return (object)obj.GetValue(MessageTypeProperty);
        }

        public static void SetMessageType(DependencyObject obj, object value)
        {
            obj.SetValue(MessageTypeProperty, value);
        }
        #endregion

        #region static methods

        /// <summary>
        /// Elements that are not FrameworkElements are ignored. On an element that is not loaded
        /// yet, any change, even to false, subscribes the Loaded handler, which checks the value
        /// again later. On a loaded element only a change to true opens the dialog, and a change to
        /// false does nothing.
        /// </summary>
        private static void OnShowPopupChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is FrameworkElement element)
            {
                if (!element.IsLoaded)
                {
                    element.Loaded += FrameworkElement_Loaded;
                }

                if (element.IsLoaded && (bool)e.NewValue == true)
                {
                    CustomAction(depObj);
                }
            }
        }

        /// <summary>
        /// The handler unsubscribes itself first, so a later Loaded event, for example after the
        /// element is re-added to the tree, does not open the dialog again.
        /// </summary>
        private static void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                element.Loaded -= FrameworkElement_Loaded;

                // The current ShowPopup value is read here, not the value at the time of the
                // change, so a true that was reset to false before loading opens nothing.
                if (element.GetValue(ShowPopupProperty) is bool && (bool)element.GetValue(ShowPopupProperty) == true)
                {
                    CustomAction(sender);
                }
            }
        }

        private static void CustomAction(object sender)
        {
            if (sender is DependencyObject depObj)
            {
                var msg = depObj.GetValue(ConfirmationMessageProperty) as string;
                var caption = depObj.GetValue(ConfirmationCaptionProperty) as string;
                var logo = depObj.GetValue(ConfirmationLogoProperty);

                // The direct unboxing cast relies on the int default registered for CountDownOK.
                int countDownOk = (int)depObj.GetValue(CountDownOKProperty);

                // The parameter is read before the dialog opens, while the command itself is read
                // only after the dialog closes.
                var customParameter = depObj.GetValue(CommandWithConfirmationPropertyProperty);

                var messageType = depObj.GetValue(MessageTypeProperty) as string;

                // Window.GetWindow returns null when the element is not hosted in a window, and
                // then the dialog has no owner.
                var main = Window.GetWindow(depObj);

                // Unset button texts arrive as the registered defaults, "OK" and "Anuluj", rather
                // than null.
                var customMessageBox = new CustomMessageBox
                {
                    Message = msg,
                    Caption = caption,
                    Logo = logo,
                    CountDownOK = countDownOk,
                    MessageType = messageType,
                    CancelButtonText = depObj.GetValue(CancelButtonTextProperty) as string,
                    OKButtonText = depObj.GetValue(OKButtonTextProperty) as string
                };

                // A borderless, non-resizable window that sizes to the message box, centres over
                // the owner and stays off the taskbar.
                Window newWindow = new()
                {
                    Content = customMessageBox,
                    Owner = main,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                };

                // ShowDialog blocks until the window closes and returns a nullable bool, so both
                // false and null take the cancel branch.
                if (newWindow.ShowDialog() == true)
                {
                    var command = depObj.GetValue(CommandWithConfirmationProperty) as ICommand;

                    if (command != null)
                    {
                        if (customParameter != null)
                        {
                            command.Execute(customParameter);
                        }
                        else
                        {
                            command.Execute(null);
                        }
                    }
                }
                else
                {
                    //anuluj
                    var command = depObj.GetValue(CommandCancelProperty) as ICommand;

                    // When no cancel command is set, closing the dialog without a true result does
                    // nothing further.
                    command?.Execute(null);
                }
            }
        }

        #endregion

        #region dependency properties

        public static readonly DependencyProperty ConfirmationCaptionProperty =
            DependencyProperty.RegisterAttached("ConfirmationCaption", typeof(string), typeof(ShowPopupBehavior));

        public static readonly DependencyProperty ConfirmationMessageProperty =
            DependencyProperty.RegisterAttached("ConfirmationMessage", typeof(string), typeof(ShowPopupBehavior));

        public static readonly DependencyProperty ConfirmationLogoProperty =
            DependencyProperty.RegisterAttached("ConfirmationLogo", typeof(object), typeof(ShowPopupBehavior));

        public static readonly DependencyProperty CommandWithConfirmationProperty =
            DependencyProperty.RegisterAttached("CommandWithConfirmation", typeof(ICommand), typeof(ShowPopupBehavior));

        public static readonly DependencyProperty CommandCancelProperty =
            DependencyProperty.RegisterAttached("CommandCancel", typeof(ICommand), typeof(ShowPopupBehavior));

        public static readonly DependencyProperty CommandWithConfirmationPropertyProperty =
            DependencyProperty.RegisterAttached("CommandWithConfirmationProperty", typeof(object), typeof(ShowPopupBehavior));

        public static readonly DependencyProperty CountDownOKProperty =
            DependencyProperty.RegisterAttached("CountDownOK", typeof(int), typeof(ShowPopupBehavior), new PropertyMetadata(0));

        /// <summary>
        /// The bool default is false, and the callback fires only when the value actually changes,
        /// so setting true twice in a row opens the dialog once.
        /// </summary>
        public static readonly DependencyProperty ShowPopupProperty =
            DependencyProperty.RegisterAttached("ShowPopup", typeof(bool), typeof(ShowPopupBehavior), new PropertyMetadata(OnShowPopupChanged));

        public static readonly DependencyProperty OKButtonTextProperty =
            DependencyProperty.RegisterAttached("OKButtonText", typeof(string), typeof(ShowPopupBehavior), new PropertyMetadata("OK"));

        public static readonly DependencyProperty CancelButtonTextProperty =
            DependencyProperty.RegisterAttached("CancelButtonText", typeof(string), typeof(ShowPopupBehavior), new PropertyMetadata("Anuluj"));

        /// <summary>
        /// The default is an int, although the value is consumed as a string.
        /// </summary>
        public static readonly DependencyProperty MessageTypeProperty =
            DependencyProperty.RegisterAttached("MessageType", typeof(object), typeof(ShowPopupBehavior), new PropertyMetadata(0));
        #endregion
    }
}

/*
 * Attached properties turn a Button into one that asks for confirmation before it runs a command.
 * Setting CommandWithConfirmation on a Button hooks its Click event. Each click then reads the
 * other attached values from that same button and shows them in a modal CustomMessageBox window
 * owned by the button's window. The command runs only when that dialog returns true, and it
 * receives the value of the CommandWithConfirmationProperty attached property as its argument.
 * Every setting is read at click time, so a binding that changes later takes effect on the next
 * click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AlneZa.UI.Popups;

namespace AlneZa.UI.Behaviors
{
    /// <summary>
    /// Holds only static members; the state for each button lives in the attached values stored on
    /// that button.
    /// </summary>
    public class CommandPopupBehavior
    {
        /// <summary>
        /// Defaults to null and is handed to the dialog unchanged; any interpretation of the string
        /// happens in CustomMessageBox.
        /// </summary>
        public static readonly DependencyProperty MessageTypeProperty =
                    DependencyProperty.RegisterAttached("MessageType", typeof(string), typeof(CommandPopupBehavior), new PropertyMetadata(default(string)));

        public static string GetMessageType(DependencyObject obj)
        {
            return (string)obj.GetValue(MessageTypeProperty);
        }

        public static void SetMessageType(DependencyObject obj, string value)
        {
            obj.SetValue(MessageTypeProperty, value);
        }

        public static readonly DependencyProperty ConfirmationCaptionProperty =
                    DependencyProperty.RegisterAttached("ConfirmationCaption", typeof(string), typeof(CommandPopupBehavior), new PropertyMetadata(""));

        public static string GetConfirmationCaption(DependencyObject obj)
        {
            return (string)obj.GetValue(ConfirmationCaptionProperty);
        }

        public static void SetConfirmationCaption(DependencyObject obj, string value)
        {
            obj.SetValue(ConfirmationCaptionProperty, value);
        }

        public static readonly DependencyProperty ConfirmationMessageProperty =
                    DependencyProperty.RegisterAttached("ConfirmationMessage", typeof(string), typeof(CommandPopupBehavior), new PropertyMetadata(""));

        public static string GetConfirmationMessage(DependencyObject obj)
        {
            return (string)obj.GetValue(ConfirmationMessageProperty);
        }

        public static void SetConfirmationMessage(DependencyObject obj, string value)
        {
            obj.SetValue(ConfirmationMessageProperty, value);
        }

        public static readonly DependencyProperty ConfirmationLogoProperty =
                    DependencyProperty.RegisterAttached("ConfirmationLogo", typeof(object), typeof(CommandPopupBehavior), new PropertyMetadata(null));

        public static object GetConfirmationLogo(DependencyObject obj)
        {
            return (object)obj.GetValue(ConfirmationLogoProperty);
        }

        public static void SetConfirmationLogo(DependencyObject obj, object value)
        {
            obj.SetValue(ConfirmationLogoProperty, value);
        }

        /// <summary>
        /// Defaults to 0 and is passed to the dialog as is.
        /// </summary>
        public static readonly DependencyProperty CountDownOKProperty =
                    DependencyProperty.RegisterAttached("CountDownOK", typeof(int), typeof(CommandPopupBehavior), new PropertyMetadata(default(int)));

        public static int GetCountDownOK(DependencyObject obj)
        {
            return (int)obj.GetValue(CountDownOKProperty);
        }

        public static void SetCountDownOK(DependencyObject obj, int value)
        {
            obj.SetValue(CountDownOKProperty, value);
        }

        public static readonly DependencyProperty OKButtonTextProperty =
                    DependencyProperty.RegisterAttached("OKButtonText", typeof(string), typeof(CommandPopupBehavior), new PropertyMetadata("Tak"));

        public static string GetOKButtonText(DependencyObject obj)
        {
            return (string)obj.GetValue(OKButtonTextProperty);
        }

        public static void SetOKButtonText(DependencyObject obj, string value)
        {
            obj.SetValue(OKButtonTextProperty, value);
        }

        public static readonly DependencyProperty CancelButtonTextProperty =
                    DependencyProperty.RegisterAttached("CancelButtonText", typeof(string), typeof(CommandPopupBehavior), new PropertyMetadata("Nie"));

        public static string GetCancelButtonText(DependencyObject obj)
        {
            return (string)obj.GetValue(CancelButtonTextProperty);
        }

        public static void SetCancelButtonText(DependencyObject obj, string value)
        {
            obj.SetValue(CancelButtonTextProperty, value);
        }

        /// <summary>
        /// The change callback of this property is the only place a Click handler is added, so
        /// without it none of the other attached values on the button are ever read.
        /// </summary>
        public static readonly DependencyProperty CommandWithConfirmationProperty =
                    DependencyProperty.RegisterAttached("CommandWithConfirmation", typeof(ICommand), typeof(CommandPopupBehavior), new PropertyMetadata(PropertyChangedCallback));

        public static ICommand GetCommandWithConfirmation(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandWithConfirmationProperty);
        }

        public static void SetCommandWithConfirmation(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandWithConfirmationProperty, value);
        }

        /// <summary>
        /// Each change of the command value keeps a single Click handler on the button, so
        /// rebinding the command still opens the dialog once per click.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            // Any target that is not a Button is ignored, so setting the command on another
            // element opens nothing.
            if (depObj is Button buttonObj)
            {
                // The handler stays attached even when the command is cleared to null, so a click
                // still shows the dialog but then finds no command to execute.
                buttonObj.Click -= Button_Click;
                buttonObj.Click += Button_Click;
            }
        }

        private static void Button_Click(object sender, RoutedEventArgs e)
        {
            CustomAction(sender);
        }

        /// <summary>
        /// Runs on every click: it collects the button's attached values, blocks on a modal dialog,
        /// and executes the command only after a positive answer.
        /// </summary>
        private static void CustomAction(object sender)
        {
            if (sender is Button btn)
            {
                // ConfirmationMessage and ConfirmationCaption default to empty strings, so an
                // unset value reaches the dialog as "" rather than null.
                var messageForUser = btn.GetValue(ConfirmationMessageProperty) as string;
                var caption = btn.GetValue(ConfirmationCaptionProperty) as string;
                var logo = btn.GetValue(ConfirmationLogoProperty) as object;
                var countDownOK = (int)btn.GetValue(CountDownOKProperty);
                // The command argument is kept in its own attached property and is null when that
                // property was never set.
                var earguments = btn.GetValue(CommandWithConfirmationPropertyProperty);
                var messageType = btn.GetValue(MessageTypeProperty) as string;
                // Window.GetWindow returns null for a button that is not inside a window, and the
                // dialog then has no owner.
                Window mainWindow = Window.GetWindow(btn);
                var okText = btn.GetValue(OKButtonTextProperty) as string;
                var cancelText = btn.GetValue(CancelButtonTextProperty) as string;

                // A new borderless window that cannot be resized is built on each click, sized to
                // its content and centred on the owner.
                Window window = new Window
                {
                    Content = new CustomMessageBox
                    {
                        Message = messageForUser,
                        Caption = caption,
                        Logo = logo,
                        CountDownOK = countDownOK,
                        MessageType = messageType,
                        OKButtonText = okText,
                        CancelButtonText = cancelText
                    },
                    Owner = mainWindow,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.NoResize,
                    SnapsToDevicePixels = true
                };

                // ShowDialog blocks until the window closes and returns true only when the dialog
                // result was set to true; closing it any other way skips the command.
                if (window.ShowDialog() == true)
                {
                    // The command is looked up again after the dialog closes, so a binding that
                    // changed while the dialog was open is the one that runs.
                    var executeAction = btn.GetValue(CommandWithConfirmationProperty) as ICommand;
                    if (executeAction != null)
                    {
                        // Either branch passes the stored argument through; when it was never set,
                        // the command receives null.
                        if (earguments is not null)
                        {
                            executeAction.Execute(earguments);
                        }
                        else
                        {
                            executeAction.Execute(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the parameter for the confirmed command. In XAML it is set under the name
        /// CommandWithConfirmationProperty, which comes from its Get and Set methods.
        /// </summary>
        public static readonly DependencyProperty CommandWithConfirmationPropertyProperty =
                  DependencyProperty.RegisterAttached("CommandWithConfirmationProperty", typeof(object), typeof(CommandPopupBehavior), new PropertyMetadata(null));

        public static object GetCommandWithConfirmationProperty(DependencyObject obj)
        {
            return (object)obj.GetValue(CommandWithConfirmationPropertyProperty);
        }

        public static void SetCommandWithConfirmationProperty(DependencyObject obj, object value)
        {
            obj.SetValue(CommandWithConfirmationPropertyProperty, value);
        }
    }
}

/*
 * Attached properties let any FrameworkElement open a modal InfoMessageBox when its ShowPopup
 * value becomes true, and run a command after a positive answer. If the element is loaded, the
 * change callback shows the dialog at once. Otherwise it defers to a one-shot Loaded handler,
 * which rereads ShowPopup and shows the dialog only if the value is still true. CustomAction
 * gathers the message, caption, type and button text from the element, shows the dialog owned by
 * the element's window, and executes the command when the dialog result is true.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using AlneZa.UI.Popups;

namespace AlneZa.UI.Behaviors
{
    public class ShowInfoPopupBehavior
    {
        /// <summary>
        /// Typed as object so any value reaches the dialog unchanged; the default is the boxed int
        /// 0.
        /// </summary>
        public static readonly DependencyProperty InfoMessageTypeProperty =
                    DependencyProperty.RegisterAttached("InfoMessageType", typeof(object), typeof(ShowInfoPopupBehavior), new PropertyMetadata(default(int)));

        public static object GetInfoMessageType(DependencyObject obj)
        {
            return (object)obj.GetValue(InfoMessageTypeProperty);
        }

        public static void SetInfoMessageType(DependencyObject obj, object value)
        {
            obj.SetValue(InfoMessageTypeProperty, value);
        }

        /// <summary>
        /// Registered as ConfirmationCaption; because this class is the owner type, it stays
        /// separate from the same-named properties of the other popup behaviors.
        /// </summary>
        public static readonly DependencyProperty InfoConfirmationCaptionProperty =
                    DependencyProperty.RegisterAttached("ConfirmationCaption", typeof(string), typeof(ShowInfoPopupBehavior), new PropertyMetadata());

        public static string GetConfirmationCaption(DependencyObject obj)
        {
            return (string)obj.GetValue(InfoConfirmationCaptionProperty);
        }

        public static void SetConfirmationCaption(DependencyObject obj, string value)
        {
            obj.SetValue(InfoConfirmationCaptionProperty, value);
        }

        public static readonly DependencyProperty InfoConfirmationMessageProperty =
                    DependencyProperty.RegisterAttached("ConfirmationMessage", typeof(string), typeof(ShowInfoPopupBehavior), new PropertyMetadata());

        public static string GetConfirmationMessage(DependencyObject obj)
        {
            return (string)obj.GetValue(InfoConfirmationMessageProperty);
        }

        public static void SetConfirmationMessage(DependencyObject obj, string value)
        {
            obj.SetValue(InfoConfirmationMessageProperty, value);
        }

        public static readonly DependencyProperty ItemsProperty =
                    DependencyProperty.RegisterAttached("Items", typeof(ObservableCollection<string>), typeof(ShowInfoPopupBehavior), new PropertyMetadata(null));

        public static ObservableCollection<string> GetItems(DependencyObject obj)
        {
            return (ObservableCollection<string>)obj.GetValue(ItemsProperty);
        }

        public static void SetItems(DependencyObject obj, ObservableCollection<string> value)
        {
            obj.SetValue(ItemsProperty, value);
        }

        public static readonly DependencyProperty InfoButtonTextProperty =
                    DependencyProperty.RegisterAttached("InfoButtonText", typeof(string), typeof(ShowInfoPopupBehavior), new PropertyMetadata("OK"));

        public static string GetInfoButtonText(DependencyObject obj)
        {
            return (string)obj.GetValue(InfoButtonTextProperty);
        }

        public static void SetInfoButtonText(DependencyObject obj, string value)
        {
            obj.SetValue(InfoButtonTextProperty, value);
        }

        public static readonly DependencyProperty InfoCommandWithConfirmationProperty =
                    DependencyProperty.RegisterAttached("CommandWithConfirmation", typeof(ICommand), typeof(ShowInfoPopupBehavior), new PropertyMetadata());

        public static ICommand GetCommandWithConfirmation(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(InfoCommandWithConfirmationProperty);
        }

        public static void SetCommandWithConfirmation(DependencyObject obj, ICommand value)
        {
            obj.SetValue(InfoCommandWithConfirmationProperty, value);
        }

        public static readonly DependencyProperty InfoButtonOKProperty =
                    DependencyProperty.RegisterAttached("CountDownOK", typeof(int), typeof(ShowInfoPopupBehavior), new PropertyMetadata(default(int)));

        public static int GetCountDownOK(DependencyObject obj)
        {
            return (int)obj.GetValue(InfoButtonOKProperty);
        }

        public static void SetCountDownOK(DependencyObject obj, int value)
        {
            obj.SetValue(InfoButtonOKProperty, value);
        }

        public static readonly DependencyProperty OKButtonProperty =
                    DependencyProperty.RegisterAttached("OKButton", typeof(bool), typeof(ShowInfoPopupBehavior), new PropertyMetadata(false));

        public static bool GetOKButton(DependencyObject obj)
        {
            return (bool)obj.GetValue(OKButtonProperty);
        }

        public static void SetOKButton(DependencyObject obj, bool value)
        {
            obj.SetValue(OKButtonProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value actually changes, so leaving ShowPopup at true
        /// does not reopen the dialog. To show it again, the value must go back to false and then
        /// to true.
        /// </summary>
        public static readonly DependencyProperty InfoShowPopupProperty =
                    DependencyProperty.RegisterAttached("ShowPopup", typeof(bool), typeof(ShowInfoPopupBehavior), new PropertyMetadata(OnShowPopupChanged));

        public static bool GetShowPopup(DependencyObject obj)
        {
            return (bool)obj.GetValue(InfoShowPopupProperty);
        }

        public static void SetShowPopup(DependencyObject obj, bool value)
        {
            obj.SetValue(InfoShowPopupProperty, value);
        }

        private static void OnShowPopupChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is FrameworkElement element)
            {
                // For an element that is not yet loaded, showing is deferred to Loaded. The
                // subscription is made whatever the new value is, and the Loaded handler decides.
                if (!element.IsLoaded)
                {
                    element.Loaded += FrameworkElement_Loaded;
                }

                // Only a change to true on a loaded element opens the dialog; a change to false
                // does nothing.
                if (element.IsLoaded && e.NewValue is bool && (bool)e.NewValue)
                {
                    // Execute your custom action here
                    CustomAction(depObj);
                }
            }
        }

        private static void FrameworkElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                // Removed first, so each subscription makes the handler run once.
                element.Loaded -= FrameworkElement_Loaded;

                // The value is read at load time rather than taken from the change that
                // subscribed. If ShowPopup goes true and then back to false before loading,
                // nothing is shown.
                if (element.GetValue(InfoShowPopupProperty) is bool && (bool)element.GetValue(InfoShowPopupProperty))
                {
                    // Execute your custom action here
                    CustomAction(sender);
                }
            }
        }

        /// <summary>
        /// The command receives null as its argument.
        /// </summary>
        private static void CustomAction(object sender)
        {
            // Any DependencyObject is accepted; all values are read from the element that carries
            // ShowPopup.
            if (sender is DependencyObject btn)
            {
                var messageForUser = btn.GetValue(InfoConfirmationMessageProperty) as string;
                var caption = btn.GetValue(InfoConfirmationCaptionProperty) as string;
                var countDownOK = (int)btn.GetValue(InfoButtonOKProperty);
                var messageType = btn.GetValue(InfoMessageTypeProperty);
                var items = btn.GetValue(ItemsProperty) as ObservableCollection<string>;
                var okText = btn.GetValue(InfoButtonTextProperty) as string;

                // Null when the element is not inside a window, and the dialog then has no owner.
                Window mainWindow = Window.GetWindow(btn);

                // A new borderless window that cannot be resized is built each time, sized to its
                // content, centred on the owner and kept out of the taskbar.
                Window window = new Window
                {
                    Content = new InfoMessageBox
                    {
                        InfoMessage = messageForUser,
                        InfoCaption = caption,
                        InfoMessageType = messageType,
                        InfoButtonText = okText
                    },
                    Owner = mainWindow,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                };

                // Only a true dialog result runs the command, and the command is looked up after
                // the dialog has closed.
                if (window.ShowDialog() == true)
                {
                    var executeAction = btn.GetValue(InfoCommandWithConfirmationProperty) as ICommand;
                    if (executeAction != null)
                    {
                        executeAction.Execute(null);
                    }
                }
            }
        }
    }
}

/*
 * Attached properties let any FrameworkElement open a modal OkPopup when its ShowPopup value
 * changes to true, then run a command once the dialog is confirmed. For a loaded element the
 * dialog opens at once. Otherwise a one-shot Loaded handler opens it, checking ShowPopup at load
 * time. CustomAction collects the message, caption, logo, countdown, type, items and button text
 * from the element and shows them in a window owned by the element's window. On a true result it
 * executes CommandWithConfirmation, passing the value of CommandWithConfirmationProperty as the
 * argument.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AlneZa.UI.Popups;

namespace AlneZa.UI.Behaviors
{
    public class ShowOKPopupBehavior
    {
        /// <summary>
        /// Typed as object with the boxed int 0 as its default.
        /// </summary>
        public static readonly DependencyProperty MessageTypeProperty =
                    DependencyProperty.RegisterAttached("MessageType", typeof(object), typeof(ShowOKPopupBehavior), new PropertyMetadata(default(int)));

        public static object GetMessageType(DependencyObject obj)
        {
            return (object)obj.GetValue(MessageTypeProperty);
        }

        public static void SetMessageType(DependencyObject obj, object value)
        {
            obj.SetValue(MessageTypeProperty, value);
        }

        public static readonly DependencyProperty ConfirmationCaptionProperty =
                    DependencyProperty.RegisterAttached("ConfirmationCaption", typeof(string), typeof(ShowOKPopupBehavior), new PropertyMetadata());

        public static string GetConfirmationCaption(DependencyObject obj)
        {
            return (string)obj.GetValue(ConfirmationCaptionProperty);
        }

        public static void SetConfirmationCaption(DependencyObject obj, string value)
        {
            obj.SetValue(ConfirmationCaptionProperty, value);
        }

        public static readonly DependencyProperty ConfirmationMessageProperty =
                    DependencyProperty.RegisterAttached("ConfirmationMessage", typeof(string), typeof(ShowOKPopupBehavior), new PropertyMetadata());

        public static string GetConfirmationMessage(DependencyObject obj)
        {
            return (string)obj.GetValue(ConfirmationMessageProperty);
        }

        public static void SetConfirmationMessage(DependencyObject obj, string value)
        {
            obj.SetValue(ConfirmationMessageProperty, value);
        }

        /// <summary>
        /// CustomAction hands the collection to the dialog as a plain object read straight from the
        /// property.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
                    DependencyProperty.RegisterAttached("Items", typeof(ObservableCollection<string>), typeof(ShowOKPopupBehavior), new PropertyMetadata(null));

        public static ObservableCollection<string> GetItems(DependencyObject obj)
        {
            return (ObservableCollection<string>)obj.GetValue(ItemsProperty);
        }

        public static void SetItems(DependencyObject obj, ObservableCollection<string> value)
        {
            obj.SetValue(ItemsProperty, value);
        }

        public static readonly DependencyProperty OKButtonTextProperty =
                    DependencyProperty.RegisterAttached("OKButtonText", typeof(string), typeof(ShowOKPopupBehavior), new PropertyMetadata("OK"));

        public static string GetOKButtonText(DependencyObject obj)
        {
            return (string)obj.GetValue(OKButtonTextProperty);
        }

        public static void SetOKButtonText(DependencyObject obj, string value)
        {
            obj.SetValue(OKButtonTextProperty, value);
        }

        /// <summary>
        /// Typed as ImageSource, so only images can be stored; when unset, the value read in
        /// CustomAction is null.
        /// </summary>
        public static readonly DependencyProperty ConfirmationLogoProperty =
                    DependencyProperty.RegisterAttached("ConfirmationLogo", typeof(ImageSource), typeof(ShowOKPopupBehavior), new PropertyMetadata());

        public static object GetConfirmationLogo(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(ConfirmationLogoProperty);
        }

        public static void SetConfirmationLogo(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(ConfirmationLogoProperty, value);
        }

        /// <summary>
        /// Read only after the dialog closes. With no command set, the dialog still shows and
        /// closes, and nothing runs.
        /// </summary>
        public static readonly DependencyProperty CommandWithConfirmationProperty =
                    DependencyProperty.RegisterAttached("CommandWithConfirmation", typeof(ICommand), typeof(ShowOKPopupBehavior), new PropertyMetadata());

        public static ICommand GetCommandWithConfirmation(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CommandWithConfirmationProperty);
        }

        public static void SetCommandWithConfirmation(DependencyObject obj, ICommand value)
        {
            obj.SetValue(CommandWithConfirmationProperty, value);
        }

        /// <summary>
        /// Carries the argument for the command. In XAML it is set under the name
        /// CommandWithConfirmationProperty, which comes from its Get and Set methods.
        /// </summary>
        public static readonly DependencyProperty CommandWithConfirmationPropertyProperty =
            DependencyProperty.RegisterAttached("CommandWithConfirmationProperty", typeof(object), typeof(ShowOKPopupBehavior), new PropertyMetadata());

        public static object GetCommandWithConfirmationProperty(DependencyObject obj)
        {
            return (object)obj.GetValue(CommandWithConfirmationPropertyProperty);
        }

        public static void SetCommandWithConfirmationProperty(DependencyObject obj, object value)
        {
            obj.SetValue(CommandWithConfirmationPropertyProperty, value);
        }

        /// <summary>
        /// Defaults to 0 and is passed to OkPopup unchanged.
        /// </summary>
        public static readonly DependencyProperty CountDownOKProperty =
                    DependencyProperty.RegisterAttached("CountDownOK", typeof(int), typeof(ShowOKPopupBehavior), new PropertyMetadata(default(int)));

        public static int GetCountDownOK(DependencyObject obj)
        {
            return (int)obj.GetValue(CountDownOKProperty);
        }

        public static void SetCountDownOK(DependencyObject obj, int value)
        {
            obj.SetValue(CountDownOKProperty, value);
        }

        public static readonly DependencyProperty OKButtonProperty =
                    DependencyProperty.RegisterAttached("OKButton", typeof(bool), typeof(ShowOKPopupBehavior), new PropertyMetadata(false));

        public static bool GetOKButton(DependencyObject obj)
        {
            return (bool)obj.GetValue(OKButtonProperty);
        }

        public static void SetOKButton(DependencyObject obj, bool value)
        {
            obj.SetValue(OKButtonProperty, value);
        }

        /// <summary>
        /// The callback fires only when the value differs from the previous one, so keeping
        /// ShowPopup at true does not reopen the dialog; it has to go false and then true again.
        /// </summary>
        public static readonly DependencyProperty ShowPopupProperty =
                    DependencyProperty.RegisterAttached("ShowPopup", typeof(bool), typeof(ShowOKPopupBehavior), new PropertyMetadata(OnShowPopupChanged));

        public static bool GetShowPopup(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowPopupProperty);
        }

        public static void SetShowPopup(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowPopupProperty, value);
        }

        private static void OnShowPopupChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            if (depObj is FrameworkElement element)
            {
                // An element that is not yet loaded gets a Loaded subscription whatever the new
                // value is; the handler later decides from the value at that moment.
                if (!element.IsLoaded)
                {
                    element.Loaded += FrameworkElement_Loaded;
                }

                // Only a change to true on a loaded element opens the dialog at once.
                if (element.IsLoaded && e.NewValue is bool newValue && newValue)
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

                // The value is read at load time. ShowPopup set to true before the element loads
                // opens the dialog once loading completes, while true followed by false shows
                // nothing.
                if (element.GetValue(ShowPopupProperty) is bool value)
                {
                    // Execute your custom action here
                    if (element.GetValue(ShowPopupProperty) is bool && (bool)element.GetValue(ShowPopupProperty))
                    {
                        CustomAction(sender);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the element's attached values, blocks on a modal OkPopup, and executes the
        /// command only after a true result.
        /// </summary>
        private static void CustomAction(object sender)
        {
            if (sender is DependencyObject btn)
            {
                var messageForUser = btn.GetValue(ConfirmationMessageProperty) as string;
                var caption = btn.GetValue(ConfirmationCaptionProperty) as string;
                var logo = btn.GetValue(ConfirmationLogoProperty) as ImageSource;
                var countDownOK = (int)btn.GetValue(CountDownOKProperty);
                // The stored argument, or null when CommandWithConfirmationProperty was never set.
                var commandWithArgument = btn.GetValue(CommandWithConfirmationPropertyProperty);
                var messageType = btn.GetValue(MessageTypeProperty) as string;
                var items = btn.GetValue(ItemsProperty);
                var okText = btn.GetValue(OKButtonTextProperty) as string;

                // Null for an element outside any window, and the dialog then has no owner.
                Window mainWindow = Window.GetWindow(btn);

                // A new borderless window that cannot be resized is built for each call, sized to
                // its content, centred on the owner and kept out of the taskbar.
                Window window = new Window
                {
                    Content = new OkPopup
                    {
                        Message = messageForUser,
                        Caption = caption,
                        Logo = logo,
                        CountDownOK = countDownOK,
                        MessageType = messageType,
                        Items = items,
                        OKButtonText = okText
                    },
                    Owner = mainWindow,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                };

                // ShowDialog blocks until the window closes and returns true only when the dialog
                // result was set to true.
                if (window.ShowDialog() == true)
                {
                    // The command is looked up after the dialog closes, so a binding changed
                    // meanwhile is the one that runs.
                    var executeAction = btn.GetValue(CommandWithConfirmationProperty) as ICommand;
                    if (executeAction != null)
                    {
                        // Either branch passes the argument through; when it was never set, the
                        // command receives null.
                        if (commandWithArgument is not null)
                        {
                            executeAction.Execute(commandWithArgument);
                        }
                        else
                        {
                            executeAction.Execute(null);
                        }
                    }
                }
            }
        }
    }
}

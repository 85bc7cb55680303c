/*
 * A behavior keeps a PasswordBox's text and a bindable Password property in step, because
 * PasswordBox.Password itself cannot be bound. Typing in the box copies the text into Password,
 * which binds two-way by default. A new Password value coming from a binding is written into the
 * box through the change callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace AlneZa.UI.Behaviors
{
    public class PasswordBoxBehavior : Behavior<PasswordBox>
    {
        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Password.
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PasswordProperty =
        DependencyProperty.Register("Password",
             typeof(string),
             typeof(PasswordBoxBehavior),
             new FrameworkPropertyMetadata(String.Empty,
                  FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                  OnPasswordPropertyChanged));

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as PasswordBoxBehavior;
            // Before the behavior is attached there is no box. A value set at that point stays
            // only in Password, since OnAttached does not push it into the box.
            if (behavior != null && behavior.AssociatedObject != null)
            {
                var passwordBox = behavior.AssociatedObject;
                // The comparison keeps the value just copied out of the box from being written
                // straight back into it.
                if (passwordBox.Password != (string)e.NewValue)
                    passwordBox.Password = (string)e.NewValue;
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PasswordChanged += OnPasswordBoxPasswordChanged;
        }

        protected override void OnDetaching()
        {
            // Unsubscribed before base.OnDetaching, while AssociatedObject still refers to the
            // box.
            AssociatedObject.PasswordChanged -= OnPasswordBoxPasswordChanged;
            base.OnDetaching();
        }

        private void OnPasswordBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            Password = AssociatedObject.Password;
        }
    }
}

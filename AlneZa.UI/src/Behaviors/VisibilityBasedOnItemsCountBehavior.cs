/*
 * A Count attached property drives the element's Visibility. The element is shown only when the
 * count is above 1 and is collapsed otherwise.
 */
using System.Windows;

namespace AlneZa.UI.Behaviors
{
    public class VisibilityBasedOnItemsCountBehavior
    {
        #region attached properties

        public static int GetCount(DependencyObject obj)
        {
            return (int)obj.GetValue(CountProperty);
        }

        public static void SetCount(DependencyObject obj, int value)
        {
            obj.SetValue(CountProperty, value);
        }
        #endregion

        #region dependency properties

        /// <summary>
        /// No default is given, so the int default of 0 applies. Setting 0 first raises no change,
        /// and the element keeps its own Visibility until Count takes another value.
        /// </summary>
        public static readonly DependencyProperty CountProperty =
            DependencyProperty.RegisterAttached("Count", typeof(int), typeof(VisibilityBasedOnItemsCountBehavior), new PropertyMetadata(CountPropertyChanged));
        #endregion

        #region private static methods
        private static void CountPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement frameworkElement)
            {
                if (e.NewValue is int newCount)
                {
                    // Example: a count of 2 makes the element Visible, while 1 or 0 collapses it.
                    frameworkElement.Visibility = newCount > 1 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
        #endregion
    }
}

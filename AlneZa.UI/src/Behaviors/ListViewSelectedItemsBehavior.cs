/*
 * An attached SelectedItems property copies the contents of a bound list into a ListView's
 * selection. When a bound value raises change notifications and implements IList, the ListView's
 * selection is replaced with that list's items. A handler is then subscribed so that items added
 * to the list later are selected too. The handler is stored in a private attached property on the
 * same ListView, so it can be unsubscribed when another list is bound. Changes flow only from the
 * list to the ListView; nothing here listens to the ListView's own selection.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace AlneZa.UI.Behaviors
{
    public class ListViewSelectedItemsBehavior
    {
        public static readonly DependencyProperty SelectedItemsProperty =
                    DependencyProperty.RegisterAttached(
                        "SelectedItems",
                        typeof(object),
                        typeof(ListViewSelectedItemsBehavior),
                        new PropertyMetadata(SelectedItemsChanged));

        /// <summary>
        /// Private store for the handler of each ListView. Without it, the closure created for one
        /// list could not be found again to remove it.
        /// </summary>
        private static readonly DependencyProperty CollectionChangedHandlerProperty =
                    DependencyProperty.RegisterAttached(
                        "CollectionChangedHandler",
                        typeof(NotifyCollectionChangedEventHandler),
                        typeof(ListViewSelectedItemsBehavior),
                        new PropertyMetadata(null));

        public static object GetSelectedItems(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemsProperty);
        }

        public static void SetSelectedItems(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemsProperty, value);
        }

        private static void SelectedItemsChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribes from the previous list first, so a ListView never listens to two lists.
            // For example, after switching from list A to list B, additions to A no longer select
            // anything.
            if (e.OldValue is INotifyCollectionChanged oldValueNotify
                && d.GetValue(CollectionChangedHandlerProperty) is NotifyCollectionChangedEventHandler oldHandler)
            {
                oldValueNotify.CollectionChanged -= oldHandler;
                d.ClearValue(CollectionChangedHandlerProperty);
            }

            // A new value that is null, does not raise change notifications, or is not an IList
            // leaves the current selection as it is and attaches no handler.
            if (e.NewValue is INotifyCollectionChanged newValueNotify)
            {
                if (e.NewValue is IList newValue)
                {
                    if (d is ListView lstView)
                    {
                        // The selection is replaced, not merged: binding a list of two items
                        // leaves exactly those two selected.
                        lstView.SelectedItems.Clear();
                        foreach (var item in newValue)
                        {
                            lstView.SelectedItems.Add(item);
                        }

                        // The handler keeps the ListView reachable from the list; it is removed
                        // when another list is bound.
                        NotifyCollectionChangedEventHandler handler = (sender, args) =>
                        {
                            ListViewSelectedItemsBehavior_CollectionChanged(d, sender, args);
                        };
                        d.SetValue(CollectionChangedHandlerProperty, handler);
                        newValueNotify.CollectionChanged += handler;
                    }
                }
            }
        }

        /// <summary>
        /// Only NewItems are read. Adding to the list selects the added items, while removals and
        /// resets deselect nothing.
        /// </summary>
        private static void ListViewSelectedItemsBehavior_CollectionChanged(DependencyObject depObj, Object sender, NotifyCollectionChangedEventArgs e)
        {
            ListView lstView = depObj as ListView;
            if (lstView != null)
            {
                var newItems = e.NewItems;
                if (newItems != null)
                {
                    if (newItems.Count > 0)
                    {
                        foreach (var item in newItems)
                        {
                            // Items the ListView does not contain are skipped, and the second
                            // check keeps an item from being added to the selection twice.
                            if (lstView.Items.Contains(item))
                            {
                                if (!lstView.SelectedItems.Contains(item))
                                {
                                    lstView.SelectedItems.Add(item);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

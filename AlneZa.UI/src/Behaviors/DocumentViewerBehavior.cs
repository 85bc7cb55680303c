/*
 * A PageViewsChanged handler sets a DocumentViewer to a horizontal offset of 88 and a zoom of 90
 * percent, then unsubscribes itself, so this happens once for each time it is subscribed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DocumentViewer = System.Windows.Controls.DocumentViewer;

namespace AlneZa.UI.Behaviors
{
    public class DocumentViewerBehavior
    {
        static void DocumentViewer_PageViewsChanged(object sender, EventArgs e)
        {
            var viewer = sender as DocumentViewer;
            if (viewer != null)
            {
                viewer.HorizontalOffset = 88d;
                viewer.Zoom = 90d;
                viewer.PageViewsChanged -= DocumentViewer_PageViewsChanged;
            }
        }
    }
}

/*
 * Extension helpers for WPF: turning a System.Drawing bitmap into a WPF BitmapImage, searching the
 * visual tree for a child of a given type and optional name, and removing all Click handlers from
 * a button. RemoveClickEvents finds the handlers through GetRoutedEventHandlers, which reads WPF's
 * non-public handler store by reflection.
 */
using System.Drawing.Imaging;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace myPMgui
{
    public static class ExtentionsGui
    {
        #region Images
        /// <summary>
        /// Converts the image by saving the bitmap as PNG into memory and decoding it again.
        /// </summary>
        public static BitmapImage ToBitmapImage(this System.Drawing.Bitmap bitmap)
        {
            BitmapImage bitmapImage = new BitmapImage();
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // Save leaves the stream at its end; rewinding lets the decoder read from the
                // start.
                memory.Position = 0;
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the whole image during EndInit, so the image stays usable after
                // the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
            }
            return bitmapImage;
        }
        #endregion

        /// <summary>
        /// Depth-first search that returns the first match in child order, or null. A null or empty
        /// childName accepts the first child of type T; otherwise the child's Name must match.
        /// </summary>
        public static T FindChild<T>(
            this DependencyObject parent, string childName)
               where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;
           
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                // Only children that are not T are searched recursively; a T child with another
                // name is skipped without looking inside it.
                if (!(child is T))
                {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    FrameworkElement frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        public static void RemoveClickEvents(this Button bt)
        {
            // The handlers are read into an array first and then unsubscribed one by one, each
            // cast to RoutedEventHandler.
            var arr = GetRoutedEventHandlers(bt, Button.ClickEvent);
            foreach (var item in arr)
            {
                bt.Click -= (RoutedEventHandler)item.Handler;
            }
        }
        public static RoutedEventHandlerInfo[] GetRoutedEventHandlers(UIElement element, RoutedEvent routedEvent)
        {
            // Get the EventHandlersStore instance which holds event handlers for the specified element.
            // The EventHandlersStore class is declared as internal.
            PropertyInfo eventHandlersStoreProperty = typeof(UIElement).GetProperty(
                "EventHandlersStore", BindingFlags.Instance | BindingFlags.NonPublic);
            object eventHandlersStore = eventHandlersStoreProperty.GetValue(element, null);

            // If there are no event handlers currently attached to any routed events on this element, return an empty array.
            if (eventHandlersStore == null) return new RoutedEventHandlerInfo[0];

            // Invoke the GetRoutedEventHandlers method on the EventHandlersStore instance
            // for getting a RoutedEventHandlerInfo list representing the specified routed event.
            return (RoutedEventHandlerInfo[])eventHandlersStore.GetType().GetMethod(
                "GetRoutedEventHandlers", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                    .Invoke(eventHandlersStore, new object[] { routedEvent });
        }
    }
}

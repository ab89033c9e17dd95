// Replacement for the maker's KUI control library, which can't be had here: the image button is a
// plain WPF button, and LoadingHelper shows its message in a small window over the owner's window.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace KUI.Button
{
    public class KImgButton : System.Windows.Controls.Button
    {
    }
}

namespace KUI.Windows
{
    public static class LoadingHelper
    {
        private static readonly Dictionary<DependencyObject, Window> shown = new Dictionary<DependencyObject, Window>();

        /// <summary>Shows the message over the owner's window; a width or height of 0 fits the message.</summary>
        public static void ShowLoading(DependencyObject owner, string message, float width, float height)
        {
            CloseLoading(owner);
            Window window = new Window
            {
                Owner = Window.GetWindow(owner),
                Content = new TextBlock { Text = message, Margin = new Thickness(24) },
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            if (width > 0)
                window.Width = width;
            if (height > 0)
                window.Height = height;
            shown[owner] = window;
            window.Show();
        }

        public static void UpdateMsg(DependencyObject owner, string message)
        {
            Window window;
            if (shown.TryGetValue(owner, out window))
                ((TextBlock)window.Content).Text = message;
        }

        public static void CloseLoading(DependencyObject owner)
        {
            Window window;
            if (shown.TryGetValue(owner, out window))
            {
                shown.Remove(owner);
                window.Close();
            }
        }
    }
}

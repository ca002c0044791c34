// CustomWindow, a plain stand-in for the maker's dialog windows: a window that shows its content
// under its title, with OK and Cancel buttons when asked for, and a close button.
using System;
using System.Windows;
using System.Windows.Controls;

namespace CustomWindow
{
    public class CustomDialog : Window
    {
        private readonly Button closeButton = new Button { Content = "Close", Width = 80, Margin = new Thickness(4) };

        /// <summary>
        /// With showButtons, OK closes the dialog with result true when check accepts the content.
        /// </summary>
        public CustomDialog(Window owner, string title, bool showButtons, object content, Func<object, bool> check = null)
        {
            Owner = owner;
            Title = title;
            ResizeMode = ResizeMode.NoResize;

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            if (showButtons)
            {
                Button ok = new Button { Content = "OK", Width = 80, Margin = new Thickness(4), IsDefault = true };
                ok.Click += (sender, e) =>
                {
                    if (check == null || check(content))
                    {
                        DialogResult = true;
                    }
                };
                buttons.Children.Add(ok);
                buttons.Children.Add(new Button { Content = "Cancel", Width = 80, Margin = new Thickness(4), IsCancel = true });
            }
            closeButton.Click += (sender, e) => Close();
            buttons.Children.Add(closeButton);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(new ContentControl { Content = content });
            Content = panel;
        }

        public Visibility CloseButtonVisible
        {
            get { return closeButton.Visibility; }
            set { closeButton.Visibility = value; }
        }
    }

    public class CustomResizableDialog : CustomDialog
    {
        public CustomResizableDialog(Window owner, string title, bool showButtons, object content)
            : base(owner, title, showButtons, content)
        {
            ResizeMode = ResizeMode.CanResize;
        }
    }
}

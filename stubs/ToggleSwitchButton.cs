// Stand-in for Quick Access's on/off switch (the host program can't be had): a plain WPF button that shows On or Off.
// ToggleSwitchButtonChange is raised when the user flips it, not when code sets IsChecked.
using System.Windows;
using System.Windows.Controls;

namespace QuickAccess
{
    public class ToggleSwitchButton : Button
    {
        private bool _isChecked;

        public event RoutedEventHandler ToggleSwitchButtonChange;

        public ToggleSwitchButton()
        {
            Content = "Off";
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                Content = value ? "On" : "Off";
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            IsChecked = !IsChecked;
            if (ToggleSwitchButtonChange != null)
            {
                ToggleSwitchButtonChange(this, new RoutedEventArgs());
            }
        }
    }
}

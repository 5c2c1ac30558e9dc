using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace WPFPriviRel
{
    /// <summary>
    /// One page entry of NumberContainer: shows the page name and renames it in place.
    /// </summary>
    public partial class NumberControl : UserControl
    {
        #region Fields
        private int Page_Number;
        private string Page_Name;
        private bool Is_Renaming;
        #endregion

        public delegate void NameChangedEventHandler(object sender, NameChangedEventArgs e);
        public event NameChangedEventHandler NameChangedEvent;

        public class NameChangedEventArgs : EventArgs
        {
            public string Name;
            public string OldName;
        }

        public NumberControl(string name, int number)
        {
            InitializeComponent();
            Page_Name = name;
            Page_Number = number;
            Name_Text.Text = name;
        }

        public int GetNumber()
        {
            return Page_Number;
        }

        public string GetName()
        {
            return Page_Name;
        }

        #region Renaming
        // Swaps the name for an edit box holding it
        public void ChangeName()
        {
            Is_Renaming = true;
            Name_Box.Text = Page_Name;
            Name_Text.Visibility = Visibility.Collapsed;
            Name_Box.Visibility = Visibility.Visible;
            // Focus after the closing context menu or message box has restored its own focus
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(Focus_Name_Box));
        }

        private void Focus_Name_Box()
        {
            Name_Box.Focus();
            Name_Box.SelectAll();
        }

        private void Name_Box_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Commit_Name();
                e.Handled = true;
            }
        }

        private void Name_Box_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Commit_Name();
        }

        // Takes the typed name (no spaces, at most 25 characters) and raises NameChangedEvent once;
        // the handler refuses it by calling ChangeName() again, which brings back the name it had
        private void Commit_Name()
        {
            if (!Is_Renaming)
            {
                return;
            }
            Is_Renaming = false;
            string New_Name = Name_Box.Text.Replace(" ", "");
            if (New_Name.Length > 25)
            {
                New_Name = New_Name.Substring(0, 25);
            }
            string Old_Name = Page_Name;
            Page_Name = New_Name;
            Name_Text.Text = New_Name;
            Name_Box.Visibility = Visibility.Collapsed;
            Name_Text.Visibility = Visibility.Visible;
            if (NameChangedEvent != null)
            {
                NameChangedEventArgs args = new NameChangedEventArgs();
                args.Name = New_Name;
                args.OldName = Old_Name;
                NameChangedEvent(this, args);
            }
            if (Is_Renaming)
            {
                Page_Name = Old_Name;
            }
        }
        #endregion
    }
}

/*
 * An overlay shows a message with a row of buttons built from caller-supplied ButtonSpec entries.
 * It hides itself when one is clicked and reports the button's Key and a caller parameter through
 * ResponseClick. ShowDialog checks its input and refuses to open while the cover is already
 * visible. It then rebuilds the buttons, shows the cover and focuses the first default button, or
 * else the first button. While the cover is visible, focus-loss handlers on the button row keep
 * keyboard focus cycling inside the row. m_Parameter carries the parameter from ShowDialog to the
 * click that closes the cover.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Valdaro.Controls
{
    /// <summary>
    /// Interaction logic for ResponseCover.xaml
    /// </summary>
    public partial class ResponseCover : UserControl
    {
        #region Event declarations, etc

        public delegate void ResponseClickEventHandler(Object sender, ResponseClickEventArgs e);
        /// <summary>
        /// Raised only after the cover has hidden itself, so handlers see IsActive() return false.
        /// </summary>
        public event ResponseClickEventHandler ResponseClick;

        /// <summary>
        /// Defaults to null. While it holds an ErrorCover whose IsActive() is true, the focus
        /// handling here does nothing.
        /// </summary>
        public static readonly DependencyProperty ErrorCoverObjectProperty = DependencyProperty.Register("ErrorCoverObject", typeof(object), typeof(ResponseCover), new PropertyMetadata());
        public object ErrorCoverObject
        {
            get { return GetValue(ErrorCoverObjectProperty); }
            set { SetValue(ErrorCoverObjectProperty, value); }
        }

        #endregion

        #region Member protected and private variables

        /// <summary>
        /// Set by every ShowDialog call and passed unchanged into the event args of the click that
        /// follows. It is not cleared afterwards.
        /// </summary>
        private object m_Parameter;

        #endregion

        #region Constructors

        public ResponseCover()
        {
            InitializeComponent();

            // Both notifications funnel into the same handler, and e.Source names the child button
            // that lost focus. When the handler runs a second time, focus has already moved into
            // the row, so the early return in the handler stops it.
            ButtonGroup.LostFocus += new RoutedEventHandler(KeyboardFocusHandler);
            ButtonGroup.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(KeyboardFocusChangedEventHandler);
        }

        #endregion

        #region Keyboard focus monitor

        /// <summary>
        /// Cycles focus within the button row, so Tab or arrow keys never leave the cover while it
        /// is visible. Moving between the buttons is left alone. Leaving the row from the first
        /// button goes to the last, and from the last goes to the first. Focus leaving from a
        /// middle button or any non-button source is pulled back to the first button.
        /// </summary>
        private void KeyboardFocusHandler(Object source)
        {
            // Another active cover takes precedence, so this one does not pull focus back.
            if (ErrorCoverObject != null)
            {
                ErrorCover obj = ErrorCoverObject as ErrorCover;
                if (obj.IsActive())
                {
                    return;
                }
            }

            Button btn = source as Button;
            if (btn != null)
            {
                // Focus has already moved on when the button reports losing it, so ordinary
                // tabbing to another button of the row is left alone.
                if (ButtonGroup.Children.Contains(Keyboard.FocusedElement as UIElement))
                {
                    return;
                }
                if (ButtonGroup.Children.Count > 0)
                {
                    // This compares with the button that just lost focus, not the one gaining it.
                    // A middle button falls through to the first button below.
                    if (btn == ButtonGroup.Children[0])
                    {
                        ButtonGroup.Children[ButtonGroup.Children.Count - 1].Focus();
                        return;
                    }
                    else if (btn == ButtonGroup.Children[ButtonGroup.Children.Count - 1])
                    {
                        ButtonGroup.Children[0].Focus();
                        return;
                    }
                }
            }

            // Reached for a non-button source, for a middle button, or when a button is the only
            // one in the row. In each case focus goes back to the first button.
            if (ButtonGroup.Children.Count > 0)
            {
                ButtonGroup.Children[0].Focus();
            }
        }

        private void KeyboardFocusHandler(Object sender, RoutedEventArgs e)
        {
            // A hidden cover lets focus go anywhere, so the cycling applies only while it is
            // shown.
            if (Visibility == System.Windows.Visibility.Visible)
            {
                KeyboardFocusHandler(e.Source);
            }
        }

        private void KeyboardFocusChangedEventHandler(Object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Visibility == System.Windows.Visibility.Visible)
            {
                KeyboardFocusHandler(e.Source);
            }
        }

        #endregion
 
        #region Dialog methods

        public bool IsActive()
        {
            return Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Each Click subscription is removed before the buttons are dropped. The foreach casts
        /// every child to Button, so the row must hold only Buttons.
        /// </summary>
        private void ClearButtons()
        {
            foreach (Button btn in ButtonGroup.Children)
            {
                btn.Click -= new RoutedEventHandler(ButtonClickEventHandler);
            }
            ButtonGroup.Children.Clear();
        }

        private Button CreateButton(ButtonSpec spec)
        {
            Button btn = new Button();
            btn.Content = spec.DisplayString;
            // The click handler acts only when Tag is a string, so a spec whose Key is null gives
            // a button whose clicks are ignored.
            btn.Tag = spec.Key;
            btn.ToolTip = spec.Tooltip;
            btn.IsDefault = spec.IsDefault;
            btn.Margin = new Thickness(2, 0, 2, 0);
            btn.Click += new RoutedEventHandler(ButtonClickEventHandler);
            ButtonGroup.Children.Add(btn);
            return btn;
        }

        private void ButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if ((btn != null) && (btn.Tag is String))
            {
                // Hiding the cover first lets a ResponseClick handler call ShowDialog again
                // without hitting the nested-response exception.
                Visibility = System.Windows.Visibility.Hidden;
                RaiseResponseEvent(new ResponseClickEventArgs(btn.Tag as String, m_Parameter));
            }
        }

        /// <summary>
        /// Immutable once constructed; Key is what comes back as ResponseClickEventArgs.ButtonName.
        /// </summary>
        public class ButtonSpec
        {
            public ButtonSpec(String displayString, String key, String tooltip, bool isDefault)
            {
                DisplayString = displayString;
                Key = key;
                Tooltip = tooltip;
                IsDefault = isDefault;
            }

            public String DisplayString { get; private set; }
            public String Key { get; private set; }
            public String Tooltip { get; private set; }
            public bool IsDefault { get; private set; }
        }

        public void ShowDialog(string text, List<ButtonSpec> buttons)
        {
            // Same as the full overload with a null parameter.
            ShowDialog(text, buttons, null);
        }

        public void ShowDialog(string text, List<ButtonSpec> buttons, Object parameter)
        {
            // Only one dialog at a time: a second call while the cover is visible throws instead
            // of replacing the first.
            if (IsActive())
            {
                throw new Exception("Nested response: " + text);
            }

            if (String.IsNullOrEmpty(text))
            {
                throw new ArgumentException("text is null or empty.", "text");
            }

            // An empty list also throws ArgumentNullException, which guarantees the button row is
            // non-empty later on.
            if ((buttons == null) || (buttons.Count == 0))
            {
                throw new ArgumentNullException("buttons", "buttons is null.");
            }

            // remember parameter
            m_Parameter = parameter;

            // create buttons
            Button defaultButton = null;
            ClearButtons();
            foreach (ButtonSpec spec in buttons)
            {
                Button btn = CreateButton(spec);
                // If several specs are marked default, the first one gets focus.
                if ((defaultButton == null) && (spec.IsDefault))
                {
                    defaultButton = btn;
                }
            }

            // set cover
            ErrorTextBlock.Text = text;
            // The cover is made visible before focusing, since WPF does not give keyboard focus to
            // an element that is not visible.
            Visibility = System.Windows.Visibility.Visible;
            if (defaultButton != null)
            {
                defaultButton.Focus();
            }
            else
            {
                // Index 0 exists because an empty button list was rejected above.
                ButtonGroup.Children[0].Focus();
            }
        }

        private void RaiseResponseEvent(ResponseClickEventArgs e)
        {
            // With no subscribers the click only hides the cover.
            if (ResponseClick != null)
            {
                ResponseClick(this, e);
            }
        }

        #endregion
    }

    /// <summary>
    /// ButtonName holds the clicked spec's Key, not its display string.
    /// </summary>
    public class ResponseClickEventArgs : EventArgs
    {
        public ResponseClickEventArgs(String buttonName, Object parameter)
        {
            m_ButtonName = buttonName;
            m_Parameter = parameter;
        }

        public String ButtonName
        {
            get
            {
                return m_ButtonName;
            }
        }
        private String m_ButtonName;

        public Object Parameter
        {
            get
            {
                return m_Parameter;
            }
        }
        private Object m_Parameter;
    }
}

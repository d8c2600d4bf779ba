/*
 * Shows a message with a row of buttons built at run time over the rest of the UI, and raises
 * ResponseClick with the clicked button's key and a caller-supplied parameter. ShowDialog checks
 * its inputs, rebuilds the buttons from ButtonSpec entries, stores the parameter, makes the
 * control visible and focuses the default or first button. A click on one of those buttons hides
 * the control and then fires the event. While visible, focus leaving the first button goes to the
 * last one and focus leaving the last goes to the first. Size changes recenter the content, moved
 * up or left so it doesn't cover the two bound elements to avoid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Valdaro
{
    public partial class ResponseCover : UserControl
    {
        /// <summary>
        /// Read-only description of one button: its label, the key reported on click, its tooltip
        /// and whether it is the default. The setters are private, so only the constructor fills
        /// the values.
        /// </summary>
        public class ButtonSpec
        {
            private string _DisplayString;
            private string _Key;
            private string _Tooltip;
            private bool _IsDefault;

            public ButtonSpec(string displayString, string key, string tooltip, bool isDefault)
            {
                this.DisplayString = displayString;
                this.Key = key;
                this.Tooltip = tooltip;
                this.IsDefault = isDefault;
            }

            public string DisplayString
            {
                get
                {
                    return _DisplayString;
                }
                private set
                {
                    _DisplayString = value;
                }
            }
            public string Key
            {
                get
                {
                    return _Key;
                }
                private set
                {
                    _Key = value;
                }
            }
            public string Tooltip
            {
                get
                {
                    return _Tooltip;
                }
                private set
                {
                    _Tooltip = value;
                }
            }
            public bool IsDefault
            {
                get
                {
                    return _IsDefault;
                }
                private set
                {
                    _IsDefault = value;
                }
            }
        }
        public delegate void ResponseClickEventHandler(object sender, ResponseClickEventArgs e);

        // This is a custom event handler we're bubbling up from the top UI-level event,
        // because it's more convenient for clients to hook up directly to subjects.
        public event ResponseClickEventHandler ResponseClick;

        /// <summary>
        /// Raising the event with no subscribers would throw a NullReferenceException, so it is
        /// only invoked when someone is listening.
        /// </summary>
        private void OnResponseClick(ResponseClickEventArgs e)
        {
            if (ResponseClick != null)
                ResponseClick(this, e);
        }


        /// <summary>
        /// Set by each ShowDialog call and handed back unchanged in the ResponseClick from that
        /// dialog; it keeps the previous call's value until replaced.
        /// </summary>
        private object _responseParameter = null;

        /// <summary>
        /// Both size events call RelocateContent, so the content is repositioned when either it or
        /// its container changes size.
        /// </summary>
        public ResponseCover()
        {
            InitializeComponent();
            ButtonGroup.LostFocus += new RoutedEventHandler(ButtonGroup_LostFocus);
            ButtonGroup.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(ButtonGroup_LostKeyboardFocus);
            InternalContent.SizeChanged += new SizeChangedEventHandler(RelocateContent);
            ContentGrid.SizeChanged += new SizeChangedEventHandler(RelocateContent);
        }

        /// <summary>
        /// Returns early while the bound ErrorCover reports itself active, leaving focus where that
        /// cover put it.
        /// </summary>
        private void HandleLostFocus(object source)
        {
            // Couldn't interact with pending error cover
            if (ErrorCoverObject != null && (ErrorCoverObject as ErrorCover).IsActive())
                return;

            Button asButton = source as Button;
            if (asButton != null)
            {
                //If the window doesn't have any button, then do nothing.
                if (ButtonGroup.Children.Count > 0)
                {
                    // With three buttons, leaving button 0 focuses button 2, leaving button 2
                    // focuses button 0, and leaving button 1 does nothing; with a single button it
                    // is both first and last, so it takes focus back.
                    if (asButton == ButtonGroup.Children[0])
                    {
                        ButtonGroup.Children[ButtonGroup.Children.Count - 1].Focus();
                    }
                    else if (asButton == ButtonGroup.Children[ButtonGroup.Children.Count - 1])
                    {
                        ButtonGroup.Children[0].Focus();
                    }
                }
            }
            else
                if (ButtonGroup.Children.Count > 0)
                    ButtonGroup.Children[0].Focus();
        }

        /// <summary>
        /// Only acts while visible, so a hidden cover doesn't pull focus back to its buttons.
        /// </summary>
        private void ButtonGroup_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                HandleLostFocus(e.Source);
            }
        }

        /// <summary>
        /// LostFocus and LostKeyboardFocus can both fire for the same change, in which case
        /// HandleLostFocus runs twice.
        /// </summary>
        private void ButtonGroup_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Visibility == Visibility.Visible)
            {
                HandleLostFocus(e.Source);
            }
        }

        #region These provide the value bindings to the instantiating controller.

        // Provide a 'value binding' for the ErrorCover object,
        // so we can check whether or not it is already active.  ErrorCovers are
        // higher priority and block Response Covers.

        public static readonly DependencyProperty ErrorCoverObjectProperty =
            DependencyProperty.Register("ErrorCoverObject", typeof(object), typeof(ResponseCover), null);
        /// <summary>
        /// When this holds an active ErrorCover, HandleLostFocus stops redirecting focus.
        /// </summary>
        public object ErrorCoverObject
        {
            get { return (object)GetValue(ErrorCoverObjectProperty); }
            set { SetValue(ErrorCoverObjectProperty, value); }
        }

        // Provide a 'value binding' for the AC default button object,
        // so we can check whether or not it is active.  We want to avoid
        // obscuring it.

        public static readonly DependencyProperty BottomObjectToAvoidProperty =
            DependencyProperty.Register("BottomObjectToAvoid", typeof(object), typeof(ResponseCover), null);
        /// <summary>
        /// RelocateContent keeps the content's top edge no lower than this element's height allows.
        /// </summary>
        public object BottomObjectToAvoid
        {
            get { return (object)GetValue(BottomObjectToAvoidProperty); }
            set { SetValue(BottomObjectToAvoidProperty, value); }
        }

        // Provide a 'value binding' for the top bottom-most button,
        // so we can check whether or not it is active.  We want to avoid
        // obscuring it.

        public static readonly DependencyProperty RightObjectToAvoidProperty =
            DependencyProperty.Register("RightObjectToAvoid", typeof(object), typeof(ResponseCover), null);
        /// <summary>
        /// RelocateContent keeps the content's left edge no further right than this element's width
        /// allows.
        /// </summary>
        public object RightObjectToAvoid
        {
            get { return (object)GetValue(RightObjectToAvoidProperty); }
            set { SetValue(RightObjectToAvoidProperty, value); }
        }

        #endregion

        private void RelocateContent(object sender, SizeChangedEventArgs e)
        {
            // Locate and Size the Response Cover according to the size of the container
            double canvasLeft = (ContentGrid.ActualWidth - InternalContent.ActualWidth) / 2.0;
            // With a grid of 800 by 600 and content of 200 by 100, this centers the content at
            // left 300 and top 250.
            double canvasTop = (ContentGrid.ActualHeight - InternalContent.ActualHeight) / 2.0;

            // Make sure we don't obscure the active DefaultButton
            FrameworkElement activeDB = BottomObjectToAvoid as FrameworkElement;
            FrameworkElement rightActiveDB = RightObjectToAvoid as FrameworkElement;

            if (activeDB != null)
            {
                // Continuing that example, if this point's Y is 300 the top becomes max(min(250,
                // 300 - 100), 0) = 200, so the content moves up; the outer Max stops it from going
                // above 0.
                Point bottomMostPoint = activeDB.TranslatePoint(new Point(0, 0), null);
                InternalContent.SetValue(Canvas.TopProperty,
                    Math.Max(Math.Min(canvasTop, bottomMostPoint.Y - InternalContent.ActualHeight), 0));
            }
            else
                // set to area dead middle
                InternalContent.SetValue(Canvas.TopProperty, canvasTop);

            if (rightActiveDB != null)
            {
                Point bottomRightMostPoint = rightActiveDB.TranslatePoint(new Point(0, 0), null);
                // The same clamp as for the top edge: the smaller of the centered left and the
                // point's X minus the content width, but never below 0.
                InternalContent.SetValue(Canvas.LeftProperty,
                    Math.Max(Math.Min(canvasLeft, bottomRightMostPoint.X - InternalContent.ActualWidth), 0));
            }
            else
                // set to area dead middle
                InternalContent.SetValue(Canvas.LeftProperty, canvasLeft);
        }

        /// <summary>
        /// Visibility doubles as the dialog's open state; ShowDialog sets it and a button click
        /// clears it.
        /// </summary>
        public bool IsActive()
        {
            return Visibility == Visibility.Visible;
        }



        /// <summary>
        /// The handlers are removed before the buttons are dropped; -= with a new delegate works
        /// because delegates compare equal by target and method.
        /// </summary>
        private void ClearButtons()
        {
            foreach (Button btn in ButtonGroup.Children)
                btn.Click -= new RoutedEventHandler(anyButton_Click);

            ButtonGroup.Children.Clear();
        }

        private Button AddButton(ButtonSpec spec)
        {
            Button btn = new Button();
            btn.Content = spec.DisplayString;
            // The key is stored in Tag, which anyButton_Click uses both to tell its own buttons
            // apart and as the value it reports.
            btn.Tag = spec.Key;
            btn.ToolTip = spec.Tooltip;
            btn.IsDefault = spec.IsDefault;
            btn.Margin = new Thickness(5, 0, 5, 0);
            btn.Padding = new Thickness(5, 0, 5, 0);

            btn.Click += new RoutedEventHandler(anyButton_Click);
            ButtonGroup.Children.Add(btn);

            return btn;
        }

        // Notify UI that a button has been clicked.
        private void anyButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b != null)
            {
                // Ignore any Buttons on the visual tree that are contributing to the
                // visuals of the UI, and not part of our button set.
                if (b.Tag is String)
                {
                    // The control is hidden before the event fires, so a handler sees IsActive as
                    // false and can call ShowDialog again without the nested-response exception.
                    Visibility = Visibility.Hidden;
                    OnResponseClick(new ResponseClickEventArgs(b.Tag as String, _responseParameter));
                }
            }
        }

        public void ShowDialog(String text, List<ButtonSpec> buttons)
        {
            // Passes a null parameter, which ResponseClickEventArgs.Parameter then reports.
            ShowDialog(text, buttons, null);
        }
        /// <summary>
        /// Throws if a dialog is already showing, if the text is null or empty, or if the button
        /// list is null or empty; an empty list also raises ArgumentNullException.
        /// </summary>
        public void ShowDialog(String text, List<ButtonSpec> buttons, object parameter)
        {
            if (IsActive())
                throw new Exception("Nested response: " + text);

            if (String.IsNullOrEmpty(text))
                throw new ArgumentException("text is null or empty.", "text");

            if (buttons == null ||
                buttons.Count == 0)
                throw new ArgumentNullException("buttons", "buttons is null.");

            _responseParameter = parameter;

            // Look for the default button first.
            Button defaultBtn = null;
            ClearButtons();
            Button b;

            foreach (ButtonSpec spec in buttons)
            {
                b = AddButton(spec);
                // When several specs are marked default, only the first one gets focus.
                if (defaultBtn == null && spec.IsDefault == true)
                    defaultBtn = b;
            }

            ErrorTextBlock.Text = text;
            // The control is made visible before focusing because an element that isn't visible
            // can't take focus.
            Visibility = Visibility.Visible;

            // Set the focus to the default button.
            if (defaultBtn != null)
                defaultBtn.Focus();
            else
                ButtonGroup.Children[0].Focus();
        }


    }

    #region ResponseClick Events

    /// <summary>
    /// Carries the clicked button's key as ButtonName, plus the parameter given to ShowDialog.
    /// </summary>
    public class ResponseClickEventArgs : EventArgs
    {
        private string _buttonName;
        private object _parameter;

        public ResponseClickEventArgs(string buttonName, object parameter)
        {
            _buttonName = buttonName;
            _parameter = parameter;
        }

        public string ButtonName
        {
            get { return _buttonName; }
        }

        public object Parameter
        {
            get { return _parameter; }
        }
    }

    #endregion
}

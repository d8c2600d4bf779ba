/*
 * Panel that shows and edits the speaker notes of a cue list bound as its DataContext. It follows
 * DataContext changes by unsubscribing from the old Cuelist and subscribing to the new one. It
 * leaves edit mode when the context changes or when the list's CurrentRequested cue changes.
 * Editing is a mode flag: entering it focuses the text box, Save pushes the text to the binding
 * source, and Cancel reloads the text from the source. Header and button clicks only raise
 * MoveRequested or WindowRequestedStateChanged; the host decides what moving, embedding or tearing
 * off means.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Valdaro.CuesNew;
using Valdaro.Interfaces;

namespace Valdaro
{
    /// <summary>
    /// Interaction logic for SpeakerNotes.xaml
    /// </summary>
    public partial class SpeakerNotes : System.Windows.Controls.UserControl
    {
        public event EventHandler MoveRequested;
        public delegate void WindowRequestedStateChangedEventHandler(object sender, WindowRequestedStateChangedEventArgs e);
        public event WindowRequestedStateChangedEventHandler WindowRequestedStateChanged;

        /// <summary>
        /// Defaults to true and is only set from outside this class.
        /// </summary>
        public static readonly DependencyProperty IsEmbeddedProperty =
            DependencyProperty.Register("IsEmbedded", typeof(bool), typeof(SpeakerNotes), new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsEditingProperty =
            DependencyProperty.Register("IsEditing", typeof(bool), typeof(SpeakerNotes), new UIPropertyMetadata(false));

        public SpeakerNotes()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(SpeakerNotes_DataContextChanged);
            // Covers a DataContext already present after InitializeComponent, since
            // DataContextChanged is attached only now and would not report it.
            if (this.DataContext != null)
                (this.DataContext as Cuelist).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SpeakerNotes_PropertyChanged);


        }

        void SpeakerNotes_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change of the requested cue ends edit mode; other property changes are ignored.
            if (e.PropertyName == "CurrentRequested")
                this.IsEditing = false;
        }

        void SpeakerNotes_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
                (e.OldValue as Cuelist).PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(SpeakerNotes_PropertyChanged);
            // Any context switch drops edit mode, so editing never carries over to a different cue
            // list.
            this.IsEditing = false;
            if (e.NewValue != null)
                (e.NewValue as Cuelist).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SpeakerNotes_PropertyChanged);
        }


        public bool IsEmbedded
        {
            set
            {
                SetValue(IsEmbeddedProperty, value);
            }
            get
            {
                return (bool)GetValue(IsEmbeddedProperty);
            }
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }

        private void Embed_Click(object sender, RoutedEventArgs e)
        {
            OnWindowRequestedStateChanged(WindowRequestedState.Contracted);
        }

        private void Tearoff_Click(object sender, RoutedEventArgs e)
        {
            OnWindowRequestedStateChanged(WindowRequestedState.Expanded);
        }

        private void RefreshSubCues_Click(object sender, RoutedEventArgs e)
        {
            ICuelist cl = this.DataContext as ICuelist;
            // Does nothing unless the context is an ICuelist with a current requested cue.
            if ((cl != null) && (cl.CurrentRequested!= null))
            {
                cl.CurrentRequested.RefreshSubCueSpeakerNotes();
            }    
        }

        /// <summary>
        /// A left press on the header bar asks the host to move the panel, and any press is marked
        /// handled.
        /// </summary>
        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                OnMoveRequested(new EventArgs());
            e.Handled = true;
        }

        private void OnMoveRequested(EventArgs e)
        {
            if (this.MoveRequested != null)
            {
                MoveRequested(this, e);
            }
        }

        private void OnWindowRequestedStateChanged(WindowRequestedState newState)
        {
            if (WindowRequestedStateChanged != null)
            {            
                WindowRequestedStateChanged(this, new WindowRequestedStateChangedEventArgs(newState));
            }
        }

        private void SetEditable_Click(object sender, RoutedEventArgs e)
        {
            this.IsEditing = true;
            SpeakerNoteText.Focus();
        }

        /// <summary>
        /// Save writes the text box's current text to its binding source before leaving edit mode;
        /// Cancel does the reverse and overwrites the text box from the source.
        /// </summary>
        private void SaveEditable_Click(object sender, RoutedEventArgs e)
        {
            // do the update    
            SpeakerNoteText.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            this.IsEditing = false;
        }

        private void CancelEditable_Click(object sender, RoutedEventArgs e)
        {
            // restore the original value
            SpeakerNoteText.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.IsEditing = false;
        }

    }
}

/*
 * A ScrollViewer with two shared routed commands that scroll one line left or right. The static
 * constructor creates the commands once. Each instance binds them to its own handlers, so a
 * command raised inside the viewer scrolls that viewer.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Input;

namespace Valdaro.Controls
{
    public class HorizontalScrollViewer : ScrollViewer
    {
        public static RoutedCommand ScrollLeftCommand;
        public static RoutedCommand ScrollRightCommand;
        static HorizontalScrollViewer()
        {
            // WPF then looks up this control's default style and template by this type's key
            // instead of ScrollViewer's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HorizontalScrollViewer), new FrameworkPropertyMetadata(typeof(HorizontalScrollViewer)));

            HorizontalScrollViewer.ScrollLeftCommand = new RoutedCommand();
            HorizontalScrollViewer.ScrollRightCommand = new RoutedCommand();
        }

        public HorizontalScrollViewer()
        {
            // The bindings are per instance, so the command scrolls the nearest
            // HorizontalScrollViewer on the route from the element that raised it.
            this.CommandBindings.Add(new CommandBinding(ScrollLeftCommand, MoveLeft));
            this.CommandBindings.Add(new CommandBinding(ScrollRightCommand, MoveRight));
        }

        public void MoveLeft(object sender, ExecutedRoutedEventArgs e)
        {
            LineLeft();
            // Marking the event handled stops the command from also reaching an enclosing viewer.
            e.Handled = true;
        }

        public void MoveRight(object sender, ExecutedRoutedEventArgs e)
        {
            LineRight();
            e.Handled = true;
        }

    }//end-class
}//end-namespace

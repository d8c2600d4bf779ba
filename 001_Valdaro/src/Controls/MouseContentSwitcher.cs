/*
 * A panel that stacks all its children at the top-left corner and swaps which of them show when
 * the mouse is over it. Children mark themselves with two attached flags. DisplayMouseOver
 * children start hidden in EndInit and show only while the mouse is inside. DisplayNormal children
 * hide while the mouse is inside. Children with neither flag are never touched. Since Hidden
 * children still take layout space, swapping never changes the panel's measured size.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System;
using System.Windows.Input;

namespace Valdaro.Controls
{
    public class MouseContentSwitcher : Panel
    {
        /// <summary>
        /// Attached flag for children that show when the mouse is outside the panel; defaults to
        /// false.
        /// </summary>
        public static readonly DependencyProperty DisplayNormalProperty =
            DependencyProperty.RegisterAttached("DisplayNormal", typeof(bool), typeof(MouseContentSwitcher),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static bool GetDisplayNormal(UIElement element)
        {
            return (bool)element.GetValue(DisplayNormalProperty);
        }

        public static void SetDisplayNormal(UIElement element, bool value)
        {
            element.SetValue(DisplayNormalProperty, value);
        }


        /// <summary>
        /// Attached flag for children that show only while the mouse is over the panel; it takes
        /// priority over DisplayNormal when both are set.
        /// </summary>
        public static readonly DependencyProperty DisplayMouseOverProperty =
            DependencyProperty.RegisterAttached("DisplayMouseOver", typeof(bool), typeof(MouseContentSwitcher),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static bool GetDisplayMouseOver(UIElement element)
        {
            return (bool)element.GetValue(DisplayMouseOverProperty);
        }

        public static void SetDisplayMouseOver(UIElement element, bool value)
        {
            element.SetValue(DisplayMouseOverProperty, value);
        }

        /// <summary>
        /// Runs once the XAML children and their attached values are set, so the flags can be read
        /// here. DisplayNormal children keep their default visibility.
        /// </summary>
        public override void EndInit()
        {
            foreach (UIElement child in this.InternalChildren)
            {
                if (GetDisplayMouseOver(child))
                {
                    child.Visibility = Visibility.Hidden;
                }
            }


            base.EndInit();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // The else branch means a child with both flags is treated as mouse-over only.
            foreach (UIElement child in this.InternalChildren)
            {
                if (GetDisplayMouseOver(child))
                {
                    child.Visibility = Visibility.Visible;
                }
                else
                {
                    if (GetDisplayNormal(child))
                    {
                        child.Visibility = Visibility.Hidden;
                    }
                }
            }//end-for
        }

        /// <summary>
        /// This mirrors OnMouseEnter and restores the initial state.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            foreach (UIElement child in this.InternalChildren)
            {
                if (GetDisplayMouseOver(child))
                {
                    child.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (GetDisplayNormal(child))
                    {
                        child.Visibility = Visibility.Visible;
                    }
                }
            }//end-for
        }

        /// <summary>
        /// Every child gets the full available size, and the panel asks for the largest width and
        /// the largest height. For example, children of 40×10 and 20×30 give 40×30.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size panelSize = new Size();
            foreach (UIElement child in this.InternalChildren)
            {
                child.Measure(availableSize);
                panelSize = new Size(
                    Math.Max(panelSize.Width, child.DesiredSize.Width),
                    Math.Max(panelSize.Height, child.DesiredSize.Height));
            }

            return panelSize;
        }

        /// <summary>
        /// All children overlap at the origin at their desired size, and the panel keeps whatever
        /// size it was given.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Point startPoint = new Point(0, 0);
            foreach (UIElement child in this.InternalChildren)
            {
                child.Arrange(new Rect(startPoint, child.DesiredSize));
            }

            return finalSize;
        }
    }//end-class
}

/*
 * Lets XAML bind ICommand objects to mouse enter, mouse leave and left-button-down on a Control or
 * Panel through attached properties. Setting one of the command properties runs PropertyChanged,
 * which finds the element's CLR event by reflection and attaches the shared OnMouseEvent handler.
 * When the event fires, OnMouseEvent picks the command by the routed event's name and executes it
 * with the element's CommandParameter value, so the three commands on one element share that
 * single parameter.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Publisher.Infrastructure.Enums;

namespace Publisher.Infrastructure.AttachedCommandBehavior
{
    public class MouseEvent
    {
        /// <summary>
        /// Each property is named after the CLR event it hooks, because the change handler looks
        /// the event up by the property name; MouseLeftButtonDown hooks its Preview event.
        /// </summary>
        public static DependencyProperty MouseEnterProperty = DependencyProperty.RegisterAttached(
            "MouseEnter", typeof(ICommand), typeof(MouseEvent),
            new UIPropertyMetadata(PropertyChanged));

        public static DependencyProperty MouseLeaveProperty = DependencyProperty.RegisterAttached(
            "MouseLeave", typeof(ICommand), typeof(MouseEvent),
            new UIPropertyMetadata(PropertyChanged));

        /// <summary>
        /// Hooks the tunnelling PreviewMouseLeftButtonDown event, which a TextBox does not swallow,
        /// and OnMouseEvent runs this command for it.
        /// </summary>
        public static DependencyProperty MouseLeftButtonDownProperty = DependencyProperty.RegisterAttached(
           "MouseLeftButtonDown", typeof(ICommand), typeof(MouseEvent),
           new UIPropertyMetadata(PropertyChanged));

        /// <summary>
        /// A plain value with no change callback: setting it hooks nothing, and it is only read
        /// when an event fires.
        /// </summary>
        public static DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached(
            "CommandParameter", typeof(object), typeof(MouseEvent),
            new UIPropertyMetadata(null));

        public static void SetMouseEnter(DependencyObject target, ICommand value)
        {
            target.SetValue(MouseEnterProperty, value);
        }

        public static void SetMouseLeave(DependencyObject target, ICommand value)
        {
            target.SetValue(MouseLeaveProperty, value);
        }

        public static void SetMouseLeftButtonDown(DependencyObject target, ICommand value)
        {
            target.SetValue(MouseLeftButtonDownProperty, value);
        }

        public static void SetCommandParameter(DependencyObject target, object value)
        {
            target.SetValue(CommandParameterProperty, value);
        }

        public static object GetCommandParameter(DependencyObject target)
        {
            return target.GetValue(CommandParameterProperty);
        }

        /// <summary>
        /// Every value change takes off the handler before adding it again, so a property set twice
        /// still runs its command once per event.
        /// </summary>
        private static void PropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // Only Control and Panel targets are handled; an element such as a Border, which is
            // neither, gets no handler and its command never runs.
            var control = target as Control;

            if (control != null)
            {
                // For the left-button property the enum member name, PreviewMouseLeftButtonDown,
                // is used; the other two properties already carry their event names.
                string methodToBind = e.Property == MouseLeftButtonDownProperty ? eMouseEventName.PreviewMouseLeftButtonDown.ToString() : e.Property.Name;

                var eventInfo = control.GetType().GetEvent(methodToBind, BindingFlags.Instance | BindingFlags.Public);

                // MouseEnter and MouseLeave use MouseEventHandler and the preview button event
                // uses MouseButtonEventHandler; both can wrap OnMouseEvent because their argument
                // types derive from RoutedEventArgs.
                if (eventInfo.EventHandlerType == typeof(MouseEventHandler))
                {
                    MouseEventHandler handler = new MouseEventHandler(OnMouseEvent);
                    // Removal works with a freshly built delegate because delegates to the same
                    // static method compare equal.
                    eventInfo.RemoveEventHandler(control, handler);
                    eventInfo.AddEventHandler(control, handler);
                }
                else if (eventInfo.EventHandlerType == typeof(MouseButtonEventHandler))
                {
                    MouseButtonEventHandler handler = new MouseButtonEventHandler(OnMouseEvent);
                    eventInfo.RemoveEventHandler(control, handler);
                    eventInfo.AddEventHandler(control, handler);
                }
            }
            else
            {
                var panel = target as Panel;
                if (panel != null)
                {
                    // Same lookup and hooking as the Control branch, applied to panels such as
                    // Grid or StackPanel.
                    string methodToBind = e.Property == MouseLeftButtonDownProperty ? eMouseEventName.PreviewMouseLeftButtonDown.ToString() : e.Property.Name;

                    var eventInfo = panel.GetType().GetEvent(methodToBind, BindingFlags.Instance | BindingFlags.Public);

                    if (eventInfo.EventHandlerType == typeof(MouseEventHandler))
                    {
                        MouseEventHandler handler = new MouseEventHandler(OnMouseEvent);
                        eventInfo.RemoveEventHandler(panel, handler);
                        eventInfo.AddEventHandler(panel, handler);
                    }
                    else if (eventInfo.EventHandlerType == typeof(MouseButtonEventHandler))
                    {
                        MouseButtonEventHandler handler = new MouseButtonEventHandler(OnMouseEvent);
                        eventInfo.RemoveEventHandler(panel, handler);
                        eventInfo.AddEventHandler(panel, handler);
                    }
                }
            }

        }

        /// <summary>
        /// The sender is the element the handler was attached to; because the preview button event
        /// tunnels, a click on a child inside a Panel still runs the Panel's command.
        /// </summary>
        private static void OnMouseEvent(object sender, RoutedEventArgs e)
        {
            ICommand command = null;
            Control control = sender as Control;

            if (control != null)
            {
                object commandParameter = control.GetValue(CommandParameterProperty);

                // At most one of these name checks matches, since the three event names differ;
                // any other routed event leaves command null.
                if (e.RoutedEvent.Name.Equals(eMouseEventName.MouseLeave.ToString()))
                {
                    command = (ICommand)control.GetValue(MouseLeaveProperty);
                }

                if (e.RoutedEvent.Name.Equals(eMouseEventName.MouseEnter.ToString()))
                {
                    command = (ICommand)control.GetValue(MouseEnterProperty);
                }

                if (e.RoutedEvent.Name.Equals(eMouseEventName.PreviewMouseLeftButtonDown.ToString()))
                {
                    command = (ICommand)control.GetValue(MouseLeftButtonDownProperty);
                }

                // Setting a property to null leaves the handler attached, and this check then
                // turns the event into a no-op.
                if (command != null)
                {
                    command.Execute(commandParameter);
                }
            }
            else
            {
                var panel = sender as Panel;

                if (panel != null)
                {
                    // Mirrors the Control branch above for Panel senders.
                    object commandParameter = panel.GetValue(CommandParameterProperty);

                    if (e.RoutedEvent.Name.Equals(eMouseEventName.MouseLeave.ToString()))
                    {
                        command = (ICommand)panel.GetValue(MouseLeaveProperty);
                    }

                    if (e.RoutedEvent.Name.Equals(eMouseEventName.MouseEnter.ToString()))
                    {
                        command = (ICommand)panel.GetValue(MouseEnterProperty);
                    }

                    if (e.RoutedEvent.Name.Equals(eMouseEventName.PreviewMouseLeftButtonDown.ToString()))
                    {
                        command = (ICommand)panel.GetValue(MouseLeftButtonDownProperty);
                    }

                    if (command != null)
                    {
                        command.Execute(commandParameter);
                    }
                }
            }
        }
    }
}

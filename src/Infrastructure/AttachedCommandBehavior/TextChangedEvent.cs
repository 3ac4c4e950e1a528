/*
 * Attached command properties for text input: setting TextChanged hooks OnTextChanged to the
 * control's TextChanged event, which is found by reflection from the property name, and each
 * change executes the command with the TextBox's current text.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Publisher.Infrastructure.AttachedCommandBehavior
{
    public class TextChangedEvent
    {
        public static DependencyProperty TextChangedProperty = DependencyProperty.RegisterAttached(
           "TextChanged", typeof(ICommand), typeof(TextChangedEvent),
           new UIPropertyMetadata(PropertyChanged));

        public static DependencyProperty KeyDownProperty = DependencyProperty.RegisterAttached(
            "KeyDown", typeof(ICommand), typeof(TextChangedEvent),
            new UIPropertyMetadata(PropertyChanged));

        public static void SetKeyDown(DependencyObject target, ICommand value)
        {
            target.SetValue(KeyDownProperty, value);
        }

        public static void SetTextChanged(DependencyObject target, ICommand value)
        {
            target.SetValue(TextChangedProperty, value);
        }

        private static void PropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            Control control = target as Control;

            var eventInfo = control.GetType().GetEvent(e.Property.Name, BindingFlags.Instance | BindingFlags.Public);

            // Only events of type TextChangedEventHandler are hooked; KeyDown's event uses a
            // different delegate type, so setting the KeyDown property attaches nothing.
            if (eventInfo.EventHandlerType == typeof(TextChangedEventHandler))
            {
                TextChangedEventHandler handler = new TextChangedEventHandler(OnTextChanged);
                // Taking the handler off first keeps a single subscription when the property is
                // set again.
                eventInfo.RemoveEventHandler(control, handler);
                eventInfo.AddEventHandler(control, handler);
            }
        }

        private static void OnTextChanged(object sender, RoutedEventArgs e)
        {
            var control = sender as Control;

            ICommand command = null;
            // The sender is cast to TextBox, so the command receives the text as it stands after
            // the change.
            object parameter = ((TextBox)control).Text;

            command = (ICommand)control.GetValue(TextChangedProperty);

            if (command != null)
            {
                command.Execute(parameter);
            }
        }
    }
}

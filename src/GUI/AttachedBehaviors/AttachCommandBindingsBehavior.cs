/*
 * Attached property that, when set to a CommandBindingCollection in markup or code, copies those
 * bindings into the target UIElement's own CommandBindings. The getter, setter and change callback
 * all share the one registered property, and the actual work happens in the callback, so the
 * bindings are only applied when the value changes.
 */
using System.Windows;
using System.Windows.Input;

namespace SafeIOConfigurator.GUI.AttachedBehaviors
{
    /// <summary>
    /// Attached behavior for adding command bindings to a UIElement
    /// </summary>
    internal class AttachCommandBindingsBehavior
    {
        #region CommandBindings Attached Dependency Property
        public static CommandBindingCollection GetCommandBindings(DependencyObject depObj)
        {
            return (CommandBindingCollection)depObj.GetValue(FocusToSelectedItemProperty);
        }

        public static void SetCommandBindings(DependencyObject depObj, CommandBindingCollection value)
        {
            depObj.SetValue(FocusToSelectedItemProperty, value);
        }

        /// <summary>
        /// Registered under the name "CommandBindings" with a null default, so the callback only
        /// runs once a non-default value is assigned.
        /// </summary>
        public static readonly DependencyProperty FocusToSelectedItemProperty =
            DependencyProperty.RegisterAttached("CommandBindings", typeof(CommandBindingCollection), typeof(AttachCommandBindingsBehavior), new PropertyMetadata(null, OnCommandBindingChanged));

        private static void OnCommandBindingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = d as UIElement;
            if (uiElement == null)
                return;

            var commandBindings = e.NewValue as CommandBindingCollection;
            if (commandBindings == null)
                return;

            // Adds to whatever bindings the element already has rather than replacing them.
            uiElement.CommandBindings.AddRange(commandBindings);
        }
        #endregion
    }
}

/*
 * Makes a ScrollViewer with the attached OverrideChildrenScrolling property set to true handle the
 * mouse wheel itself. Nested scrolling controls then do not consume the wheel. Setting the
 * property back to false removes the handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SafeIOConfigurator.GUI.AttachedBehaviors
{
    /// <summary>
    /// Makes the ScrollViewer handle the mouse wheel itself, so that its children (e.g. ListBoxes) do not swallow the scrolling.
    /// </summary>
    internal class ScrollViewerOverrideChildrenScrollingBehavior
    {
        #region Class instances
        
        public static readonly DependencyProperty OverrideChildrenScrolling =
            DependencyProperty.RegisterAttached(
                "OverrideChildrenScrolling",
                typeof(bool),
                typeof(ScrollViewerOverrideChildrenScrollingBehavior),
                new PropertyMetadata(false, OnOverrideChildrenScrollingChanged));
        
        #endregion
        
        #region Public Functions

        public static bool GetOverrideChildrenScrolling(DependencyObject depObj)
        {
            return (bool)depObj.GetValue(OverrideChildrenScrolling);
        }

        public static void SetOverrideChildrenScrolling(DependencyObject depObj, bool value)
        {
            depObj.SetValue(OverrideChildrenScrolling, value);
        }

        #endregion
        
        #region Private Functions

        private static void OnOverrideChildrenScrollingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only ScrollViewers are handled.
            if (!(d is ScrollViewer sc)) 
                return;
            
            // WPF calls this callback only when the value changes, so the handler is not added
            // twice.
            if ((bool)e.NewValue)
            {
                sc.PreviewMouseWheel += Sc_PreviewMouseWheel;
            }
            else
            {
                sc.PreviewMouseWheel -= Sc_PreviewMouseWheel;
            }
        }

        private static void Sc_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scroll = (ScrollViewer)sender;
            // Delta is positive when the wheel turns away from the user. For example, offset 300
            // with a Delta of 120 becomes 180, which scrolls up.
            scroll.ScrollToVerticalOffset(scroll.VerticalOffset - e.Delta);
            // Marking the tunneling preview event handled also stops the paired bubbling
            // MouseWheel, so child controls under the pointer do not scroll.
            e.Handled = true;
        }

        #endregion
    }
}

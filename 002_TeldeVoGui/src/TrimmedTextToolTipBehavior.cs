/*
 * Adds an attached Enabled flag that makes a TextBlock show its full text as a tooltip only while
 * the text is too wide to fit. Turning the flag on subscribes to Loaded and SizeChanged, and each
 * of these events measures the text, then sets or clears ToolTip.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TeldeVo.Gui
{
    public static class TrimmedTextToolTipBehavior
    {
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(TrimmedTextToolTipBehavior), new PropertyMetadata(false, OnEnabledChanged));

        public static void SetEnabled(DependencyObject element, bool value)
        {
            element.SetValue(EnabledProperty, value);
        }

        public static bool GetEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(EnabledProperty);
        }

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only TextBlocks are handled; the callback fires only when the value really changes,
            // so handlers are added once on a switch to true and removed on a switch to false.
            if (!(d is TextBlock textBlock)) return;

            if ((bool)e.NewValue)
            {
                textBlock.Loaded += OnTextBlockEvent;
                textBlock.SizeChanged += OnTextBlockEvent;
            }
            else
            {
                textBlock.Loaded -= OnTextBlockEvent;
                textBlock.SizeChanged -= OnTextBlockEvent;
            }
        }

        private static void OnTextBlockEvent(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBlock textBlock)) return;
            EvaluateTooltipVisibility(textBlock);
        }

        private static void EvaluateTooltipVisibility(TextBlock textBlock)
        {
            if (string.IsNullOrEmpty(textBlock.Text))
            {
                textBlock.ToolTip = null;
                return;
            }

            bool isTrimmed = IsTextTrimmed(textBlock);
            if (isTrimmed)
            {
                textBlock.ToolTip = textBlock.Text;
            }
            else
            {
                textBlock.ToolTip = null;
            }
        }

        private static bool IsTextTrimmed(TextBlock textBlock)
        {
            if (textBlock.Text == null) return false;

            var typeface = new Typeface(
                textBlock.FontFamily,
                textBlock.FontStyle,
                textBlock.FontWeight,
                textBlock.FontStretch);

            DpiScale dpi = VisualTreeHelper.GetDpi(textBlock);

            // Measures the text as one unwrapped line with the block's font and DPI, so the result
            // is its natural width regardless of any trimming shown; the brush does not affect the
            // size.
            var formattedText = new FormattedText(
                textBlock.Text,
                CultureInfo.CurrentUICulture,
                textBlock.FlowDirection,
                typeface,
                textBlock.FontSize,
                Brushes.Black,
                dpi.PixelsPerDip);

            double allowedWidth = textBlock.ActualWidth;
            // For example, text measuring 180 wide in a block 150 wide gets the tooltip, and
            // widening the block to 200 clears it on the next SizeChanged.
            return formattedText.Width > allowedWidth;
        }
    }
}

// Stand-in for Syncfusion's editors and buttons (a paid WPF library, not served here): the
// members IxvaTra uses, built on WPF's own DatePicker, ComboBox, Button and TextBox.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Tools.Controls
{
    public enum DateTimePattern { ShortDate, LongDate }

    public class DateTimeEdit : DatePicker
    {
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(
            nameof(DateTime), typeof(System.DateTime?), typeof(DateTimeEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DateTimeEdit)d).SelectedDate = (System.DateTime?)e.NewValue));

        public System.DateTime? DateTime
        {
            get => (System.DateTime?)GetValue(DateTimeProperty);
            set => SetValue(DateTimeProperty, value);
        }

        public DateTimePattern Pattern
        {
            get => SelectedDateFormat == DatePickerFormat.Long ? DateTimePattern.LongDate : DateTimePattern.ShortDate;
            set => SelectedDateFormat = value == DateTimePattern.LongDate ? DatePickerFormat.Long : DatePickerFormat.Short;
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            DateTime = SelectedDate;
        }
    }

    public class ComboBoxAdv : ComboBox
    {
    }

    public class ButtonAdv : Button
    {
        public object Label { get => Content; set => Content = value; }
    }
}

namespace Syncfusion.Windows.Controls.Input
{
    public class SfTextBoxExt : TextBox
    {
        private string watermark;

        /// <summary>Grey text shown while the box is empty.</summary>
        public string Watermark
        {
            get => watermark;
            set { watermark = value; ShowWatermark(); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            ShowWatermark();
        }

        private void ShowWatermark()
        {
            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(watermark))
                Background = new VisualBrush(new TextBlock { Text = watermark, Foreground = Brushes.Gray })
                    { Stretch = Stretch.None, AlignmentX = AlignmentX.Left };
            else
                ClearValue(BackgroundProperty);
        }
    }
}

namespace Syncfusion.Licensing
{
    /// <summary>
    /// Syncfusion's provider checks the key, and its controls show a licence message when no valid
    /// key is registered. This stub's empty body ignores the key, so no such message ever appears.
    /// </summary>
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The stand-in controls carry no licence check, so no key is taken or kept.</summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}

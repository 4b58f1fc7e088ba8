using System.Globalization;

namespace Sayim.Converters
{
    /// <summary>
    /// Boş olmayan metin için true döner.
    /// </summary>
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Null, non-string values and whitespace-only text all give false.
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding that writes back throws here.
            throw new NotSupportedException();
        }
    }
}

using System.Globalization;

namespace Sayim.Converters
{
    /// <summary>
    /// Bool değeri tersine çevirir.
    /// </summary>
    public class InvertedBoolConverter : IValueConverter
    {
        /// <summary>
        /// Null and non-bool values count as false here, so they convert to true.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Inversion undoes itself, so the same rule maps back.
            return !(value is bool b && b);
        }
    }
}

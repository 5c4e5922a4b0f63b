/*
 * Turns a FirmwareCompatibility value into the icon shown for a firmware version in a one-way WPF
 * binding. Upgrade and Downgrade map to their images under Views\Images as relative URIs.
 * SameVersion, any other enum value and any input that is not this enum produce null, so no image
 * appears.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using SoMove.FirmwareUpdateApplication.Model;

namespace SoMove.FirmwareUpdateApplication.Converters
{
    public class EnumToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string iconPath = null;

            try
            {
                if (value is FirmwareCompatibility firmwareComparison)
                {
                    switch (firmwareComparison)
                    {
                        case FirmwareCompatibility.SameVersion:
                            break;

                        case FirmwareCompatibility.Upgrade:
                            iconPath = @"\Views\Images\Upgrade.PNG";
                            break;

                        case FirmwareCompatibility.Downgrade:
                            iconPath = @"\Views\Images\Downgrade.PNG";
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Returning null rather than an empty bitmap leaves the bound image blank.
            if (iconPath == null)
            {
                return null;
            }

            Uri uri = new Uri(iconPath, UriKind.Relative);
            return new BitmapImage(uri);
        }

        /// <summary>
        /// Only source-to-target conversion is supported; converting back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

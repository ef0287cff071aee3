/*
 * Chooses the frame of an icon decoder to display at a size taken from the parameter or from a
 * zoom percentage. Convert reads values[0] as an IconBitmapDecoder, works out a preferred width,
 * caps it at 96, and passes it to GetFrameSize. GetFrameSize returns a clone of a matching frame,
 * or null if none matches.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelveNex.TaskBuilder.Converters
{
    [ValueConversion(typeof(object[]), typeof(ImageSource))]
    internal class ImageSizeConverter : IMultiValueConverter
    {
        private BitmapSource GetFrameSize(IconBitmapDecoder icon, double requiredWidth)
        {
            BitmapSource bitmapSource = null;
            for (int i = 0; i < icon.Frames.Count; i++)
            {
                // Takes the first frame in decoder order whose width does not exceed the target.
                // For example, frames of width 32 then 16 with a target of 24 give the 16 frame.
                if (icon.Frames[i].Width - requiredWidth < double.Epsilon)
                {
                    bitmapSource = icon.Frames[i].Clone();
                    break;
                }
            }

            return bitmapSource;
        }


        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values.Length > 0)
            {
                var icon = values[0] as IconBitmapDecoder;

                if(icon == null)
                {
                    return null;
                }

                double preferredWidth = 16.0;

                if(parameter != null)
                {
                    // The parameter sets the width outright. If it fails to parse, TryParse leaves
                    // preferredWidth at 0.
                    double.TryParse(parameter.ToString(), out preferredWidth);
                }
                else if(values.Length > 1)
                {
                    double zv = 100.0;
                    double.TryParse(values[1].ToString(), out zv);
                    // values[1] is a zoom percent with a floor of 10. A zoom of 150 gives 16 × 1.5
                    // = 24, and a zoom of 5 gives 1.6.
                    preferredWidth *= (Math.Max(zv, 10.0) / 100.0);
                }
                   
                // The cap applies to both paths. For example, a zoom of 800 would give 128, which
                // is reduced to 96.
                return GetFrameSize(icon, Math.Min(preferredWidth, 96.0));
            }

            return null;
            
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

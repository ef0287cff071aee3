using System;
using System.Windows.Data;

namespace AutoMate.TaskBuilder.Converters
{
    /// <summary>
    /// Works out an icon size from the zoom percentage, whether the icon is ribbon-sized, and an
    /// optional number of controls that share the space.
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(double))]
    internal class VectorImageSizeConverter : IMultiValueConverter
    {
        #region Methods

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double imageSize = 14;

            if (values.Length > 0)
            {
                // the first value is the zoom, having the default value of 100, but we need to reduce it proportionally
                int zoomValue = (int)values[0];

                // check if there's a second value given (defining if images size should be reduced as for Ribbon)
                if ((values.Length >= 2) && (values[1] != null))
                {
                    // second value is given and it should be handled
                    bool isRibbonResolutionVector = (bool)values[1];

                    // non-ribbon images are smaller
                    if (!isRibbonResolutionVector)
                    {
                        // Non-ribbon icons start from 12 instead of 14.
                        imageSize = 12;
                    }
                }

                /* 
                 * If parameter is given it is the number of controls that need to fit
                 * next to each other. The more elements there are the less size they require.  
                 */
                double controlsNumberValue = 1;
                if (parameter != null)
                {
                    // An unparsable parameter leaves the count at 1; a parameter of 0 parses and
                    // gives an infinite size.
                    if (double.TryParse(parameter.ToString(), out controlsNumberValue))
                    {
                        imageSize = imageSize / controlsNumberValue;
                    }
                }

                // if width sizing is lower than 100 we need to resize the image to fit with the workspace size
                // if controlsNumberValue is bigger than 1, it means we need images to be smaller that default, even if zoom is set to 100%
                if (zoomValue < 100)
                {
                    // Zoom below 100 shrinks the image in proportion, for example 14 at 50% gives
                    // 7.
                    imageSize = imageSize * zoomValue / 100;
                }
                else if(controlsNumberValue != 1)
                {
                    // With a control count other than 1, zoom above 100 also scales: 14 / 2 at
                    // 200% gives 14. With a count of 1, zoom above 100 leaves the size unchanged.
                    imageSize = imageSize * zoomValue / 100;
                }
            }
            return imageSize;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Back and forth conversion is not possible here
            throw new NotImplementedException();
        }

        #endregion
    }
}

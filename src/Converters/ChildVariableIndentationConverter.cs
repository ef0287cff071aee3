/*
 * Indents a variable entry 12 px for each '.' or '(' in its name, so nested members and indexed
 * items appear under their parent.
 */
using AutoMate.TaskBuilder.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AutoMate.TaskBuilder.Converters
{
    [ValueConversion(typeof(object), typeof(Thickness))]
    public class ChildVariableIndentationConverter : IValueConverter
    {        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int dotCounter = 0;
            if(value is IVariableModel)
            {
                IVariableModel varDecl = (IVariableModel)value;
                // Each Split returns one more part than there are separators, so subtracting 2
                // counts both characters. For example, "a.b(1)" gives 2 + 2 - 2 = 2, which is a
                // 24-px margin. Non-variables and null names get 0.
                if(varDecl.Name != null)                    
                    dotCounter = varDecl.Name.Split('.').Length + varDecl.Name.Split('(').Length- 2;
            }          
            
            return new Thickness(dotCounter * 12, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back and forth conversion is not possible here
            throw new NotImplementedException();
        }
    }
}

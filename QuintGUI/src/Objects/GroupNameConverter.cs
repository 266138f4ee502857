using System;
using System.Windows.Data;
using QuintEngine.Objects;

namespace QuintGUI.Objects
{
    /// <summary>
    /// Shows a group of the object list, whose name is the group's ID, by the VisibleName of its
    /// node in MainWindow.groupsD; the ID itself when no node has it.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class GroupNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            foreach (IGroupNode g in MainWindow.groupsD) if (g.ID == value as string) return g.VisibleName;
            return value;
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System.Collections.ObjectModel;
using QuintEngine.Objects;

namespace QuintGUI.Objects
{
    /// <summary>The items of the object list; MainWindow.xaml creates it as a resource.</summary>
    public class IObjectsCollection : ObservableCollection<IObject>
    {
    }

    /// <summary>The groups shown in the object list.</summary>
    public class IGroupsCollection : ObservableCollection<IGroupNode>
    {
    }
}

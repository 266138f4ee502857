using System.Resources;

namespace QuintGUI
{
    // The menu texts for LangRes, one string per text menu item of MainWindow.xaml, keyed by its x:Name.
    internal static class en { internal static readonly ResourceManager ResourceManager = new ResourceManager("QuintGUI.en", typeof(en).Assembly); }

    internal static class de { internal static readonly ResourceManager ResourceManager = new ResourceManager("QuintGUI.de", typeof(de).Assembly); }

    internal static class nl { internal static readonly ResourceManager ResourceManager = new ResourceManager("QuintGUI.nl", typeof(nl).Assembly); }
}

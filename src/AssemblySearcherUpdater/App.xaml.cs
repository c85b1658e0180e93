using System.Windows;
using System.Windows.Threading;

namespace AssemblySearcherUpdater
{
    using MahApps.Metro;
    
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}

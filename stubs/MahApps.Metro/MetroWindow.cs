// Stand-in for MahApps.Metro, which NuGet does not serve here: only the MetroWindow that the app uses, a plain WPF Window.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

using System.Windows;

namespace Teldetix.Example
{
    public partial class App : Application
    {
    }
}

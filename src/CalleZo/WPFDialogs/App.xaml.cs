/*
 * Declares an empty WPF application class with only a default constructor.
 */
namespace CalleZo.WPFDialogs
{
    public class App : System.Windows.Application
    {
        public App() { }
    }
}

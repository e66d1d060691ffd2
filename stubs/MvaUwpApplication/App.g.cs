// Stand-in for what the XAML compiler generates from App.xaml: InitializeComponent and the entry
// point that hands a new App to the host.
using Windows.UI.Xaml;

namespace MvaUwpApplication
{
    public sealed partial class App
    {
        private void InitializeComponent()
        {
        }

        public static void Main(string[] args)
        {
            Application.Start(p => new App());
        }
    }
}

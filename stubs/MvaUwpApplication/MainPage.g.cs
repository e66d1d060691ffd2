// Stand-in for what the XAML compiler generates from MainPage.xaml: the Page base, the named
// controls as the XAML declares them, and InitializeComponent.
using Windows.UI.Xaml.Controls;

namespace MvaUwpApplication
{
    public sealed partial class MainPage : Page
    {
        private ScrollViewer loggerScrollViewer;
        private RichTextBlock loggerRichTextBlock;
        private TextBlock footprintTextBlock;

        private void InitializeComponent()
        {
            loggerRichTextBlock = new RichTextBlock();
            loggerScrollViewer = new ScrollViewer();
            footprintTextBlock = new TextBlock { Text = "Application version not available" };
        }
    }
}

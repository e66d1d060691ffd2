// Stand-in for what the XAML compiler generates from MainPage.xaml: the Page base, the named
// controls as the XAML declares them, and InitializeComponent, which creates the page's views as
// loading its XAML does.
using MvaUwpApplication.Views;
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
            new MvaStatusView();
            new PrivacySettingsView();
            new DetectionFlowView();
            new AdditionalButtonsView();
            loggerRichTextBlock = new RichTextBlock();
            loggerScrollViewer = new ScrollViewer();
            footprintTextBlock = new TextBlock { Text = "Application version not available" };
        }
    }
}

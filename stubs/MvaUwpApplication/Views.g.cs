// Stand-in for what the XAML compiler generates from the views' XAML: the UserControl base and
// InitializeComponent (the views name no controls).
using Windows.UI.Xaml.Controls;

namespace MvaUwpApplication.Views
{
    public sealed partial class MvaStatusView : UserControl
    {
        private void InitializeComponent()
        {
        }
    }

    public sealed partial class PrivacySettingsView : UserControl
    {
        private void InitializeComponent()
        {
        }
    }

    public sealed partial class DetectionFlowView : UserControl
    {
        private void InitializeComponent()
        {
        }
    }

    public sealed partial class AdditionalButtonsView : UserControl
    {
        private void InitializeComponent()
        {
        }
    }
}

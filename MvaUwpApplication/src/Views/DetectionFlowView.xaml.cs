/*
 * Code-behind for the detection flow view. Its DataContext is the view model resolved when the
 * view is constructed.
 */
using MvaUwpApplication.DependencyInjection;
using MvaUwpApplication.ViewModels;

namespace MvaUwpApplication.Views
{
    public sealed partial class DetectionFlowView
    {
        public DetectionFlowView()
        {
            InitializeComponent();
            DataContext = DependencyResolver.GetInstance().Get<IDetectionFlowViewModel>();
        }
    }
}

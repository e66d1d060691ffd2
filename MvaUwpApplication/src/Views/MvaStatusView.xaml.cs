/*
 * Code-behind for the status view. It binds to the status view model, which the dependency
 * resolver supplies at construction.
 */
using MvaUwpApplication.DependencyInjection;
using MvaUwpApplication.ViewModels;

namespace MvaUwpApplication.Views
{
    public sealed partial class MvaStatusView
    {
        public MvaStatusView()
        {
            InitializeComponent();
            DataContext = DependencyResolver.GetInstance().Get<IMvaStatusViewModel>();
        }
    }
}

/*
 * Code-behind for the additional buttons view. It takes its view model from the app's dependency
 * resolver when the view is created.
 */
using MvaUwpApplication.DependencyInjection;
using MvaUwpApplication.ViewModels;

namespace MvaUwpApplication.Views
{
    public sealed partial class AdditionalButtonsView
    {
        public AdditionalButtonsView()
        {
            InitializeComponent();
            DataContext = DependencyResolver.GetInstance().Get<IAdditionalButtonsViewModel>();
        }
    }
}

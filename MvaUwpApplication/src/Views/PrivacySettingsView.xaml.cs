/*
 * Code-behind for the privacy settings view. It sets its DataContext to the view model the
 * dependency resolver returns.
 */
using MvaUwpApplication.DependencyInjection;
using MvaUwpApplication.ViewModels;

namespace MvaUwpApplication.Views
{
    public sealed partial class PrivacySettingsView
    {
        public PrivacySettingsView()
        {
            InitializeComponent();
            DataContext = DependencyResolver.GetInstance().Get<IPrivacySettingsViewModel>();
        }
    }
}

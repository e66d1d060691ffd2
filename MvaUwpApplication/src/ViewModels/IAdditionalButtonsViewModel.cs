/*
 * Declares a view model that exposes one command for opening the app logs.
 */
using System.Windows.Input;

namespace MvaUwpApplication.ViewModels
{
    public interface IAdditionalButtonsViewModel
    {
        ICommand OpenAppLogsCommand { get; }
    }
}

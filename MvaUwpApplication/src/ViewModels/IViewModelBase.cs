/*
 * Base for view models, adding a settable IsUIEnabled flag to property change notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MvaUwpApplication.ViewModels
{
    public interface IViewModelBase: INotifyPropertyChanged
    {
        bool IsUIEnabled { get; set; }
    }
}

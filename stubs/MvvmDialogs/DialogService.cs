// Stands in for the MvvmDialogs library (not served here): shows the window that belongs to a view
// model, found by name (MessageWindowViewModel -> MessageWindow in the same namespace).
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace MvvmDialogs
{
    /// <summary>
    /// Shows dialogs for view models.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows the view of <paramref name="viewModel"/> without waiting, owned by the window of
        /// <paramref name="ownerViewModel"/>.
        /// </summary>
        void Show(INotifyPropertyChanged ownerViewModel, INotifyPropertyChanged viewModel);
    }

    /// <summary>
    /// Finds a view model's window by name, sets its DataContext and Owner and shows it.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <inheritdoc />
        public void Show(INotifyPropertyChanged ownerViewModel, INotifyPropertyChanged viewModel)
        {
            Type vmType = viewModel.GetType();
            string viewName = vmType.FullName.EndsWith("ViewModel")
                ? vmType.FullName.Substring(0, vmType.FullName.Length - "ViewModel".Length)
                : vmType.FullName;
            Type viewType = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(viewName)).FirstOrDefault(t => t != null && typeof(Window).IsAssignableFrom(t));
            if (viewType == null)
            {
                throw new InvalidOperationException("No view found for " + vmType.FullName);
            }

            var window = (Window)Activator.CreateInstance(viewType);
            window.DataContext = viewModel;
            // The owner is the window whose DataContext is the owner view model, else the main window
            // (the owner view models usually sit on a control inside it).
            window.Owner = Application.Current.Windows.OfType<Window>()
                .FirstOrDefault(w => w != window && w.IsLoaded && w.DataContext == ownerViewModel)
                ?? (Application.Current.MainWindow != window ? Application.Current.MainWindow : null);
            window.Show();
        }
    }
}

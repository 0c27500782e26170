/*
 * Backs a rename dialog for a spectrum group: SetCurrentName takes the group from CurrentName,
 * shows its name in RenameText, then focuses the text box with all its text selected.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Torratra.DataTypes;

namespace Torratra.ViewModels
{
    public class RenameWindowViewModel : INotifyPropertyChanged
    {
        public string RenameText { get; set; }
        public object CurrentName { get; set; } 
        public TextBox RenameTextBox { get; set; }
        public SpectrumGroup GroupToChange { get; set; }

        public void SetCurrentName()
        {
            // Returns untouched when CurrentName is not a SpectrumGroup; otherwise RenameTextBox
            // must already be set.
            GroupToChange = CurrentName as SpectrumGroup;
            if (GroupToChange == null)
            {
                return;
            }
            RenameText = GroupToChange.GroupName;
            // RenameText raises no change itself, so it is raised here for the binding.
            OnPropertyChanged(nameof(RenameText));
            // FOCUS ON TEXTBOX
            RenameTextBox.Focus();
            // HIGHLIGHT CURRENT TEXT
            RenameTextBox.SelectAll();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

// Stand-in for the Ookii.Dialogs.Wpf package, which no registry serves: the folder dialog members
// the installer's MainWindow uses, handing on to WPF's own Microsoft.Win32.OpenFolderDialog.
using System.Windows;
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf;

public class VistaFolderBrowserDialog
{
    public string Description { get; set; }

    /// <summary>
    /// Shows the description as the dialog's title (WPF's dialog has no other place for it).
    /// </summary>
    public bool UseDescriptionForTitle { get; set; }

    public string SelectedPath { get; set; }

    /// <summary>
    /// True when the user chose a folder, which is then in <see cref="SelectedPath"/>.
    /// </summary>
    public bool? ShowDialog(Window owner)
    {
        var dialog = new OpenFolderDialog();
        if (UseDescriptionForTitle)
        {
            dialog.Title = Description;
        }

        var result = dialog.ShowDialog(owner);
        if (result == true)
        {
            SelectedPath = dialog.FolderName;
        }

        return result;
    }
}

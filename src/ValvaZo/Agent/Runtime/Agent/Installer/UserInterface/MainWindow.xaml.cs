/*
 * Drives the installer window through four steps. A fresh install starts at ConfigureInstall; if
 * the service is already registered, the window switches to ConfigureUpdate and locks the folder
 * to the installed one. The action button asks before overwriting an existing folder, then runs
 * the install on a worker thread while showing Installing, then Completed. In Completed the same
 * button opens the agent's page on port 7019 and ends the process.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ookii.Dialogs.Wpf;
using ValvaZo.Agent.Runtime.Agent.Installer.Services;
using Serilog;

namespace ValvaZo.Agent.Runtime.Agent.Installer.UserInterface
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Subfolder appended to the chosen parent folder on a fresh install; the overwrite warning
        /// names the same folder.
        /// </summary>
        private const string InstallationTargetLastFolderName = "valrovo";
        private readonly IWindowsInstaller _installer;
        private readonly IWindowsCommandLine _commandLine;

        /// <summary>
        /// Read by StartInstallation to decide whether the action button installs or finishes.
        /// </summary>
        private InstallationStep CurrentInstallationStep { get; set; } = InstallationStep.ConfigureInstall;
        /// <summary>
        /// Null until a folder is picked or the installed path is loaded for an update.
        /// </summary>
        private string? InstallationTargetFolder { get; set; } = null;

        public MainWindow(IWindowsInstaller installer, IWindowsCommandLine commandLine)
        {
            _installer = installer;
            _commandLine = commandLine;
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // _installer is assigned before InitializeComponent, which raises this override, so
            // the check can run here.
            if (_installer.IsInstalled())
            {
                UpdateViewToInstallationStep(InstallationStep.ConfigureUpdate);
            }
        }

        private void ShowFolderDialogButton_Click(object sender, RoutedEventArgs e)
        {
            VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog
            {
                Description = "Selecione a pasta de instalação",
                UseDescriptionForTitle = true
            };

            if (dialog.ShowDialog(this) != true)
                return;

            string? installationPath = dialog.SelectedPath;

            // Example: picking D:\apps for a fresh install gives D:\apps\valrovo; when the agent
            // is installed, the picked folder is used as is.
            if (!_installer.IsInstalled())
            {
                installationPath = Path.Combine(dialog.SelectedPath, InstallationTargetLastFolderName);
            }

            FolderPathTextBox.Text = installationPath;
            InstallationTargetFolder = installationPath;
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes ahead without asking when the target folder does not exist yet, or when
            // updating an installed agent whose folder is expected to exist.
            var canAddInstallationPath = !InstallationDirectoryExists(InstallationTargetFolder!) || _installer.IsInstalled();

            if (!canAddInstallationPath)
            {
                var dialogResult = MessageBox.Show("O diretório informado já contém a pasta valrovo. \r\n                    Prosseguindo com a instalação, o conteúdo dela será apagado. Deseja continuar?",
                    "Prosseguindo com a instalação", MessageBoxButton.YesNo);
                // Only Yes continues; No leaves the window in its current step.
                canAddInstallationPath = MessageBoxResult.Yes == dialogResult;
            }

            if (canAddInstallationPath)
            {
                StartInstallation();
            }
        }

        private void StartInstallation()
        {
            if (CurrentInstallationStep == InstallationStep.Completed)
            {
                // cmd.exe start hands the URL to its default handler, then Exit ends the process
                // with code 0 and does not return.
                _commandLine.Execute("start http://" + Environment.MachineName + ":7019");
                Environment.Exit(0);
            }

            UpdateViewToInstallationStep(InstallationStep.Installing);
            // Installation runs off the UI thread so the window stays responsive; the continuation
            // updates the view, or shows the error and closes the window if the install threw.
            var installation = Task.Factory.StartNew(InstallSync, TaskCreationOptions.AttachedToParent);
            // TaskAwaiter.OnCompleted resumes on the captured WPF synchronization context, so the
            // callback can touch the window's controls.
            installation
                .GetAwaiter()
                .OnCompleted(() =>
                {
                    if (installation.IsFaulted)
                    {
                        // GetBaseException unwraps the AggregateException to the error rethrown by
                        // InstallSync.
                        MessageBox.Show(installation.Exception!.GetBaseException().Message, "Falha na instalação");
                        Close();
                        return;
                    }

                    UpdateViewToInstallationStep(InstallationStep.Completed);
                });
        }

        private void InstallSync()
        {
            try
            {
                // Blocks the worker thread on the async install. GetResult rethrows the original
                // exception, which is logged as fatal and rethrown so the task faults.
                _installer.InstallAsync(InstallationTargetFolder!, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Erro fatal na instalação");
                throw;
            }
        }

        private bool InstallationDirectoryExists(string targetDirectory)
        {
            return Directory.Exists(targetDirectory);
        }

        private void UpdateViewToInstallationStep(InstallationStep step)
        {
            if (step == InstallationStep.ConfigureUpdate)
            {
                InstallationTargetFolder = _installer.GetInstalledPath()!;
                FolderPathTextBox.Text = _installer.GetInstalledPath();
                // The text box takes over the browse button's column, which is hidden because an
                // update keeps the installed folder.
                FolderPathTextBox.SetValue(Grid.ColumnSpanProperty, 2);
                FolderPathTextBox.Margin = new Thickness(15, 0, 15, 0);
                ShowFolderDialogButton.Visibility = Visibility.Hidden;
                Subtitle.Content = "Prossiga para atualização";
                ActionButton.Content = "Atualizar";
            }

            if (step == InstallationStep.Installing)
            {
                ActionButton.IsEnabled = false;
                Subtitle.Content = "Quase tudo pronto... Terminando tudo";
                FolderPathTextBox.Visibility = Visibility.Hidden;
                ShowFolderDialogButton.Visibility = Visibility.Hidden;
                ProgressBar.Visibility = Visibility.Visible;
            }

            if (step == InstallationStep.Completed)
            {
                ProgressBar.Visibility = Visibility.Hidden;
                FinalMessage.Visibility = Visibility.Visible;
                ActionButton.Visibility = Visibility.Visible;
                ActionButton.Content = "Prosseguir";
                ActionButton.IsEnabled = true;
            }

            // Stored after the view changes so that StartInstallation sees Completed on the next
            // click.
            CurrentInstallationStep = step;
        }

        private enum InstallationStep
        {
            ConfigureInstall,
            ConfigureUpdate,
            Installing,
            Completed
        }
    }
}

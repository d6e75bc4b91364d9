/*
 * Each AppRowModel is one bindable row for one target application. It holds its installed and
 * latest version text, its status, its update and busy flags, and the fetched metadata. Every
 * setter stores the value and then raises PropertyChanged with a name taken from StringTable.
 */
namespace TeldeVo.Gui.Models
{
    using Localization;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    public class AppRowModel : INotifyPropertyChanged
    {
        // versions affichées
        private string installedVersion;
        private string latestVersion;
        private string status;
        private bool canUpdate;
        private bool isBusy;
        private UpdateMetadata metadata;

        public TargetApp App { get; }
        public string Name { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The constructor goes through the property setters, not the fields. So the start values
        /// raise PropertyChanged, though nothing can be subscribed yet at that point.
        /// </summary>
        public AppRowModel(TargetApp app, string name)
        {
            App = app;
            Name = name;
            InstalledVersion = StringTable.UnknownVersionText();
            LatestVersion = StringTable.UnknownVersionText();
            Status = StringTable.IdleStatusText();
        }

        public string InstalledVersion
        {
            get => installedVersion;
            set
            {
                installedVersion = value;
                OnPropertyChanged(StringTable.InstalledVersionPropertyName());
            }
        }

        public string LatestVersion
        {
            get => latestVersion;
            set
            {
                latestVersion = value;
                OnPropertyChanged(StringTable.LatestVersionPropertyName());
            }
        }

        public string Status
        {
            get => status;
            set
            {
                status = value;
                OnPropertyChanged(StringTable.StatusPropertyName());
            }
        }

        public bool CanUpdate
        {
            get => canUpdate;
            set
            {
                canUpdate = value;
                OnPropertyChanged(StringTable.CanUpdatePropertyName());
            }
        }

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged(StringTable.IsBusyPropertyName());
            }
        }

        public UpdateMetadata Metadata
        {
            get => metadata;
            set
            {
                metadata = value;
                OnPropertyChanged(StringTable.MetadataPropertyName());
            }
        }

        /// <summary>
        /// Every setter passes its name in explicitly, so the CallerMemberName default is never
        /// used. The event fires even when the new value equals the old one.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

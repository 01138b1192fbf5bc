/*
 * Holds the provider flags and the log writer as one SettingsData snapshot in an AtomicHolder, so
 * readers always see a complete set of values. A setter never changes the held snapshot. It copies
 * it, changes the copy, and offers the copy back with a condition that holds only while the
 * snapshot it started from is still the held one. CreateLockedCopy produces a separate instance
 * whose snapshot is marked locked, and every setter on that instance throws FileSystemException
 * before any copy is made. A static Default instance, unlocked from the start, can be replaced but
 * not set to null.
 */
using System;

namespace Rebex.IO.FileSystem
{
    /// <summary>
    /// Represents settings for file system providers.
    /// </summary>
    public sealed class FileSystemProviderSettings
    {
        /// <summary>
        /// Holds the current immutable-by-convention snapshot; the private constructor relies on
        /// this initializer, since it only calls Set on it.
        /// </summary>
        private readonly AtomicReference<SettingsData> _settings = new AtomicReference<SettingsData>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemProviderSettings"/> class.
        /// </summary>
        public FileSystemProviderSettings()
        {
            _settings = new AtomicReference<SettingsData>();

            // All flags start off and no log writer is set, which matches the defaults stated on
            // the public properties.
            _settings.Set(new SettingsData(
                strictChecks: false,
                getLengthForDirectories: false,
                getContentForDirectories: false,
                saveContentForDirectories: false,
                fileNameValidation: false,
                logWriter: null,
                isLocked: false));
        }

        private FileSystemProviderSettings(SettingsData settings, bool readOnly)
        {
            // Uses the full constructor instead of the copy constructor because the copy
            // constructor always clears the lock, while here readOnly must become IsLocked.
            var newSettings = new SettingsData(
                settings.StrictChecks,
                settings.GetLengthForDirectories,
                settings.GetContentForDirectories,
                settings.SaveContentForDirectories,
                settings.FileNameValidation,
                settings.LogWriter2,
                readOnly);

            _settings.Set(newSettings);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to return positive length (side effect of <see cref="FileSystemNode.GetLength"/> method) for directories.
        /// <para>
        /// <c>true</c> to return positive length for directories; otherwise, <c>false</c>. The default is <c>false</c>.
        /// </para>
        /// </summary>
        public bool EnableGetLengthMethodForDirectories
        {
            get { return _settings.Value.GetLengthForDirectories; }
            set
            {
                UpdateSettingsValue(currentSettings =>
                {
                    currentSettings.GetLengthForDirectories = value;
                    return currentSettings;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable strict checks of the NodePath class.
        /// <para>
        /// <c>true</c> to enable strict checks of the NodePath class; otherwise, <c>false</c>. The default is <c>false</c>.
        /// </para>
        /// </summary>
        public bool EnableStrictChecks
        {
            get { return _settings.Value.StrictChecks; }
            set
            {
                UpdateSettingsValue(currentSettings =>
                {
                    currentSettings.StrictChecks = value;
                    return currentSettings;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow read directory contents (side effect of <see cref="FileSystemNode.OpenContent(bool)"/> method for directories).
        /// <para>
        /// <c>true</c> to enable reading of directory contents; otherwise, <c>false</c>. The default is <c>false</c>.
        /// </para>
        /// </summary>
        public bool EnableGetContentMethodForDirectories
        {
            get { return _settings.Value.GetContentForDirectories; }
            set
            {
                UpdateSettingsValue(currentSettings =>
                {
                    currentSettings.GetContentForDirectories = value;
                    return currentSettings;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to enable write directory contents (side effect of <see cref="FileSystemNode.OpenContent(bool)" /> method for directories).
        /// <para>
        /// <c>true</c> to enable write of directory contents; otherwise, <c>false</c>. The default is <c>false</c>.
        /// </para>
        /// </summary>
        public bool EnableSaveContentMethodForDirectories
        {
            get { return _settings.Value.SaveContentForDirectories; }
            set
            {
                UpdateSettingsValue(currentSettings =>
                {
                    currentSettings.SaveContentForDirectories = value;
                    return currentSettings;
                });
            }
        }

        internal bool EnableFileNameValidation
        {
            get { return _settings.Value.FileNameValidation; }
            set
            {
                UpdateSettingsValue(currentSettings =>
                {
                    currentSettings.FileNameValidation = value;
                    return currentSettings;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value specifying an object to which the logs will be written.
        /// <para>
        /// Default value is <c>null</c> which means that logging is disabled.
        /// </para>
        /// </summary>
        public ILogWriter LogWriter
        {
            get { return _settings.Value.LogWriter2; }
            set
            {
                UpdateSettingsValue(currentSettings =>
                {
                    currentSettings.LogWriter2 = value;
                    return currentSettings;
                });
            }
        }

        /// <summary>
        /// Created once per AppDomain with the unlocked defaults from the public constructor.
        /// </summary>
        private static readonly AtomicReference<FileSystemProviderSettings> ThisSettings = new AtomicReference<FileSystemProviderSettings>(new FileSystemProviderSettings());

        /// <summary>
        /// Gets or sets a value specifying the default settings applied to every new instances of FileSystemProvider.
        /// </summary>
        public static FileSystemProviderSettings Default
        {
            get
            {
                // The cast goes through a conversion declared by the holder type and yields the
                // instance it holds, not a copy, so changes made through Default reach everyone
                // who reads Default.
                return (FileSystemProviderSettings)ThisSettings;
            }
            set
            {
                do
                {
                    // A null value is ignored silently and the previous default stays in place.
                    if (value == null)
                    {
                        return;
                    }
                    ThisSettings.Set(value);
                } while (false);
            }
        }

        private SettingsData Settings
        {
            get { return _settings.Value; }
        }

        /// <summary>
        /// Returns a separate instance whose snapshot is locked; later changes to this instance do
        /// not reach it because the two hold different SettingsData objects.
        /// </summary>
        internal FileSystemProviderSettings CreateLockedCopy()
        {
            var sett = _settings.Value;
            // An already locked instance is returned as it is, since it cannot change anyway.
            if (!sett.IsLocked)
            {
                return new FileSystemProviderSettings(_settings.Value, true);
            }
            return this;
        }

        private void UpdateSettingsValue(Func<SettingsData, SettingsData> func)
        {
            var oldSettings = Settings;
            // The lock check must run on the held snapshot. The copy made next is always unlocked,
            // so its setters inside func would never throw.
            oldSettings.ThrowIfLocked();

            var tempSettings = new SettingsData(oldSettings);
            // func changes the copy and returns it; the lambdas in the public setters return the
            // same object they were given.
            tempSettings = func(tempSettings);

            // The condition compares by reference with the snapshot read at the start. A snapshot
            // swapped in by another setter in between makes it false, so the held snapshot can
            // never be replaced by an update built on stale values.
            _settings.TrySetIf(tempSettings, (x, y) => ReferenceEquals(x, oldSettings));
        }

        /// <summary>
        /// A mutable record of all setting values. Each setter refuses changes once IsLocked is
        /// true, which makes a locked snapshot read-only.
        /// </summary>
        private class SettingsData
        {
            private const string WriteOperationNotAllowedOnReadOnlyValue = "FileSystemSettings are locked.";

            private bool _getContentForDirectories;

            private bool _getLengthForDirectories;

            private bool _saveContentForDirectories;

            private bool _strictChecks;

            private ILogWriter _logWriter;
            private bool _isLocked;

            private bool _fileNameValidation;

            public SettingsData(SettingsData settings)
            {
                StrictChecks = settings.StrictChecks;
                GetLengthForDirectories = settings.GetLengthForDirectories;
                GetContentForDirectories = settings.GetContentForDirectories;
                SaveContentForDirectories = settings.SaveContentForDirectories;
                FileNameValidation = settings.FileNameValidation;
                LogWriter2 = settings.LogWriter2;
                // The lock flag is cleared, never copied, so a copy of a locked snapshot can
                // always be changed.
                IsLocked = false;
            }

            public SettingsData(
                bool strictChecks,
                bool getLengthForDirectories,
                bool getContentForDirectories,
                bool saveContentForDirectories,
                bool fileNameValidation,
                ILogWriter logWriter,
                bool isLocked
                )
            {
                // Values go through the property setters, which check the lock; this works only
                // because _isLocked is still false at this point.
                StrictChecks = strictChecks;
                GetLengthForDirectories = getLengthForDirectories;
                GetContentForDirectories = getContentForDirectories;
                SaveContentForDirectories = saveContentForDirectories;
                FileNameValidation = fileNameValidation;
                LogWriter2 = logWriter;
                // Must stay last: setting IsLocked to true earlier would make the setters above
                // throw.
                IsLocked = isLocked;
            }

            public bool StrictChecks
            {
                get { return _strictChecks; }
                set
                {
                    ThrowIfLocked();
                    _strictChecks = value;
                }
            }

            public bool GetLengthForDirectories
            {
                get { return _getLengthForDirectories; }
                set
                {
                    ThrowIfLocked();
                    _getLengthForDirectories = value;
                }
            }

            public bool GetContentForDirectories
            {
                get { return _getContentForDirectories; }
                set
                {
                    ThrowIfLocked();
                    _getContentForDirectories = value;
                }
            }

            public bool SaveContentForDirectories
            {
                get { return _saveContentForDirectories; }
                set
                {
                    ThrowIfLocked();
                    _saveContentForDirectories = value;
                }
            }

            public bool FileNameValidation
            {
                get { return _fileNameValidation; }
                set
                {
                    ThrowIfLocked();
                    _fileNameValidation = value;
                }
            }

            public ILogWriter LogWriter2
            {
                get { return _logWriter; }
                set
                {
                    ThrowIfLocked();
                    _logWriter = value;
                }
            }

            public bool IsLocked
            {
                get { return _isLocked; }
                private set { _isLocked = value; }
            }

            /// <summary>
            /// Throws FileSystemException with a fixed message when the snapshot is locked; the
            /// public settings class calls it before every update.
            /// </summary>
            public void ThrowIfLocked()
            {
                if (IsLocked)
                {
                    throw new FileSystemException(WriteOperationNotAllowedOnReadOnlyValue);
                }
            }
        }
    }
}

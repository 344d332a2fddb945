/*
 * Describes one installable update. It combines manifest data with runtime state such as the
 * installed version, remote paths and source. Only InstalledVersion raises PropertyChanged; the
 * other setters do not notify. The Parameters string is split into tokens by SplitParameters,
 * which respects double quotes. GetParametersAsNamedValues then pairs each "-name" token with the
 * token after it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

// ReSharper disable InconsistentNaming

namespace DRAVEVIO.Robotics.Tpu.Shell.Update
{
    using System;
    using System.ComponentModel;

    public class UpdateInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Strings start empty and both versions start at 0.0, so a new object has no null Version
        /// or InstalledVersion.
        /// </summary>
        public UpdateInfo()
        {
            Id = string.Empty;
            DisplayName = string.Empty;
            Path = string.Empty;
            Version = new Version(0, 0);
            Description = string.Empty;
            InstalledVersion = new Version();
            InstallationFilePath = string.Empty;
        }
        
        private Version _installedVersion;
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public Version Version { get; set; }
        public string? Path { get; set; }
        /// <summary>
        /// Strips leading separators of both kinds so the result can be combined as a relative
        /// path, e.g. "\tools\app" becomes "tools\app".
        /// </summary>
        public string? PathTrimmed => Path?.TrimStart(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        public string? RpkPath { get; set; }
        /// <summary>
        /// RpkPath takes precedence over RemotePath when both are set.
        /// </summary>
        public string? RemotePathDisplayName => RpkPath ?? RemotePath;
        public UpdateType UpdateType { get; set; }
        public string? Description { get; set; }
        public string? Parameters { get; set; }
        public string? RemotePath { get; set; }
        public Version InstalledVersion
        {
            get => _installedVersion;
            set
            {
                _installedVersion = value;
                // The event fires on every assignment, even when the new value equals the old one.
                OnPropertyChanged("InstalledVersion");
            }
        }

        public string? Source { get; set; }
        public bool RequiresRestart { get; set; }
        public bool Force { get; set; }
        public bool InstallAsFpUser { get; set; }
        public bool LongRunning { get; set; }
        public bool InstallOnTpuOnly { get; set; }
        public string InstallationFilePath { get; set; }
        public string? Checksum { get; set; }
        public bool IgnoreChecksumVerification { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return $"{DisplayName}, Version: {Version}";
        }

        /// <summary>
        /// Example: -mode silent -log "C:\My Logs" splits into [-mode, silent, -log, C:\My Logs]
        /// and gives {mode: silent, log: C:\My Logs}. The token after a name is always taken as its
        /// value, even if it starts with '-', so "-a -b" gives {a: "-b"}. A trailing name gets an
        /// empty value. A repeated name makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<string, string> GetParametersAsNamedValues()
        {
            var result = new Dictionary<string, string>();
            var parameters = SplitParameters(Parameters);
            if (!parameters.Any()) return result;

            for (var i = 0; i < parameters.Count; i++)
            {
                var argument = parameters[i];

                // Only tokens in name positions (0, 2, 4, ...) are checked, so "x -a" fails on its
                // first token.
                if (!argument.StartsWith('-'))
                {
                    throw new ArgumentException("Expected [-] prefix for named parameter " + argument + " for string " + Parameters);
                }

                string? value;
                if (i + 1 < parameters.Count)
                {
                    // We have got another argument, use it as the value
                    value = parameters[i + 1];
                }
                else
                {
                    // Last argument, no value
                    value = string.Empty;
                }

                // remove [-]
                result.Add(argument.Substring(1, argument.Length - 1), value);
                // This skips the value token; together with the loop's own increment, i moves to
                // the next name.
                i++;
            }
            return result;
        }

        /// <summary>
        /// Splits only on spaces; tabs stay part of a token, and runs of spaces produce no empty
        /// tokens. An opening quote does not flush earlier characters: for ab"c d", the characters
        /// ab are kept and the quote closes with "abc d". A closing quote always emits a token, so
        /// "" yields an empty string.
        /// </summary>
        private static List<string> SplitParameters(string? parameterString)
        {
            var result = new List<string>();
            if (string.IsNullOrWhiteSpace(parameterString)) return result;

            var inQuote = false;
            var current = new StringBuilder();
            for (var i = 0; i < parameterString.Length; i++)
            {
                // Process character
                var c = parameterString[i];
                switch (c)
                {
                    case '"':
                        if (inQuote)
                        {
                            result.Add(current.ToString());
                            current = new StringBuilder();
                            inQuote = false;
                        }
                        else
                        {
                            inQuote = true;
                        }
                        break;

                    case ' ':
                        if (inQuote)
                        {
                            current.Append(c);
                        }
                        else if (current.Length > 0)
                        {
                            // Word break
                            result.Add(current.ToString());
                            current = new StringBuilder();
                        }
                        break;

                    default:
                        current.Append(c);
                        break;
                }
            }
            // Flushes the last unquoted word. It also flushes text after an unclosed quote, e.g.
            // "a b becomes a single token "a b" with its space kept.
            if (current.Length > 0) result.Add(current.ToString());
            return result;
        }
    }
}

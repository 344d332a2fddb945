/*
 * Holds one installable component's identifier, display name and version as bindable properties,
 * along with an optional context menu for it.
 */
using MvvmHelpers;
using System;
using System.Windows.Controls;

namespace DRAVEVIO.Robotics.Tpu.Shell
{
    public class InstallComponentViewModel : ObservableObject
    {
        string _displayName;
        Version _version;

        string _id;
        public string Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value); }
        }

        public Version Version
        {
            get { return _version; }
            set { SetProperty(ref _version, value); }
        }

        /// <summary>
        /// Unlike the other properties, this plain auto-property raises no change notification, so
        /// replacing the menu does not update bound views.
        /// </summary>
        public ContextMenu CtxMenu { get; set; }
    }
}

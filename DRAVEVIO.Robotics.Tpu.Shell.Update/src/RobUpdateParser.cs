/*
 * Turns an XML update manifest into a list of UpdateInfo objects. Each "Update" element is read on
 * its own: it needs a type attribute and Id, DisplayName, Version and Path elements, and may have
 * further optional elements and boolean attributes. If an entry is missing a mandatory part or has
 * an unknown type, a warning is logged and only that entry is skipped. The two private helpers
 * throw XmlException when a mandatory node is missing and return null when an optional one is
 * absent.
 */
namespace DRAVEVIO.Robotics.Tpu.Shell.Update
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Linq;
    using Logging.Core;
    using IO = System.IO;

    public static class RobUpdateParser
    {
        public static IList<UpdateInfo> GetUpdateInfoFromXml(XDocument xml)
        {
            ArgumentNullException.ThrowIfNull(xml, nameof(xml));

            var result = new List<UpdateInfo>();
            // Descendants matches Update elements at any depth, not only direct children of the
            // root.
            foreach (var update in xml.Descendants("Update"))
            {
                // The try is inside the loop, so a failure skips only the current entry.
                try
                {
                    var updateTypeString = GetAttribute(update, "type");
                    var id = GetElement(update, "Id");
                    var displayName = GetElement(update, "DisplayName");
                    var version = GetElement(update, "Version");
                    var path = GetElement(update, "Path");
                    var parameters = GetElement(update, "Parameters", false);
                    var installationFilePath = GetElement(update, "InstallationFilePath", false);
                    var checksum = GetElement(update, "Checksum", false);
                    var ignoreChecksumVerification = GetElement(update, "IgnoreChecksumVerification", false);

                    // The parse ignores case, so "Install" and "install" both match. An unknown
                    // name or an empty string throws ArgumentException, which the catch below
                    // handles. A numeric string is also accepted, even if that number is not a
                    // defined member.
                    var updateType = (UpdateType)Enum.Parse(typeof(UpdateType), updateTypeString, true);
                    // A version that cannot be parsed does not reject the entry; it becomes 0.0.
                    // Version.TryParse needs at least major.minor, so "3" or "latest" both give
                    // 0.0.
                    if (!Version.TryParse(version, out var parsedVersion))
                    {
                        parsedVersion = new Version();
                    }

                    // Path separators are normalised to the platform's primary one. On Windows
                    // "tools/app/setup.exe" becomes "tools\app\setup.exe"; where both separators
                    // are '/', the path is unchanged.
                    var updateInfo = new UpdateInfo
                    {
                        Id = id,
                        DisplayName = displayName,
                        Version = parsedVersion,
                        Path = path.Replace(IO.Path.AltDirectorySeparatorChar, IO.Path.DirectorySeparatorChar),
                        UpdateType = updateType,
                        Parameters = parameters,
                        InstallationFilePath = installationFilePath,
                        Checksum = checksum
                    };

                    // Each optional flag keeps its default of false when the attribute is absent
                    // (null) or is not "true" or "false". bool.TryParse ignores case and
                    // surrounding whitespace.
                    var requiresRestartString = GetAttribute(update, "RequiresRestart", false);
                    if (bool.TryParse(requiresRestartString, out var requiresRestart))
                    {
                        updateInfo.RequiresRestart = requiresRestart;
                    }

                    var forceString = GetAttribute(update, "Force", false);
                    if (bool.TryParse(forceString, out var force))
                    {
                        updateInfo.Force = force;
                    }
                    
                    var installAsFpUserString = GetAttribute(update, "InstallAsFpUser", false);
                    if (bool.TryParse(installAsFpUserString, out var installAsFpUser))
                    {
                        updateInfo.InstallAsFpUser = installAsFpUser;
                    }

                    var longRunningString = GetAttribute(update, "LongRunning", false);
                    if (bool.TryParse(longRunningString, out var longRunning))
                    {
                        updateInfo.LongRunning = longRunning;
                    }

                    var installOnTpuOnlyString = GetAttribute(update, "InstallOnTpuOnly", false);
                    if (bool.TryParse(installOnTpuOnlyString, out var installOnTpuOnly))
                    {
                        updateInfo.InstallOnTpuOnly = installOnTpuOnly;
                    }

                    // Unlike the other flags, this value comes from a child element rather than an
                    // attribute.
                    if (bool.TryParse(ignoreChecksumVerification, out var ignoreChecksum))
                    {
                        updateInfo.IgnoreChecksumVerification = ignoreChecksum;
                    }
                    
                    result.Add(updateInfo);
                }
                catch (Exception e)
                {
                    // The exception is not rethrown, so the caller gets only the valid entries and
                    // cannot tell how many were dropped.
                    Log.Warning(e, "Update XML file not valid");
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the first child with exactly this name, with no XML namespace. It returns the
        /// element's text, or an empty string for an empty element. It returns null only when the
        /// element is optional and absent.
        /// </summary>
        static string GetElement(XElement element, string id, bool mandatory = true)
        {
            var result = element.Element(id);
            if (result == null && mandatory) throw new XmlException("Missing element " + id);
            return result?.Value;
        }

        /// <summary>
        /// Works like GetElement but reads an attribute of the element itself. A present but empty
        /// attribute returns an empty string, not null.
        /// </summary>
        static string GetAttribute(XElement element, string id, bool mandatory = true)
        {
            var result = element.Attribute(id);
            if (result == null && mandatory) throw new XmlException("Missing attribute " + id);
            return result?.Value;
        }
    }
}

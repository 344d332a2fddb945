using System.Globalization;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    /// <summary>
    /// A product version as the controller reports it, "Major.Minor.Build[.Patch]", optionally
    /// followed by a "-" or "+" suffix, which is not kept.
    /// </summary>
    public class SemanticVersion
    {
        public SemanticVersion(int major, int minor, int build, int patch)
        {
            Major = major;
            Minor = minor;
            Build = build;
            Patch = patch;
        }

        public int Major { get; }
        public int Minor { get; }
        public int Build { get; }
        public int Patch { get; }

        public static bool TryParse(string value, out SemanticVersion version)
        {
            version = null;
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // Everything from the first '-' or '+' is dropped before splitting on dots, e.g.
            // "1.2.3-beta+7" leaves the parts 1, 2 and 3.
            string[] parts = value.Trim().Split('-', '+')[0].Split('.');
            if (parts.Length < 3 || parts.Length > 4)
                return false;

            var numbers = new int[4];
            for (int i = 0; i < parts.Length; i++)
            {
                // NumberStyles.None accepts only digits, so a sign, an inner space or an empty
                // part such as the one in "1..3" fails the parse.
                if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i]))
                    return false;
            }

            version = new SemanticVersion(numbers[0], numbers[1], numbers[2], numbers[3]);
            return true;
        }

        public override string ToString() => $"{Major}.{Minor}.{Build}.{Patch}";
    }
}

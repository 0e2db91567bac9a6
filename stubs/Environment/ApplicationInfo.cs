// Stand-in for the maker's framework: what the host program tells about itself.
namespace SpExec.Common.Environment
{
    public enum ApplicationLevel
    {
        Professional,
        Consumer,
        Other
    }

    public enum Role
    {
        Author,
        Transcriptionist
    }

    /// <summary>
    /// The level and role of the running program, set by the host.
    /// </summary>
    public class ApplicationInfo
    {
        public static ApplicationInfo I { get; } = new ApplicationInfo();

        public ApplicationLevel Level { get; set; }

        public Role Role { get; set; }
    }
}

namespace Beltezo.IBLL.Archive
{
    /// <summary>The configured-form service (FormCommon); the archive services call it through IFormHelper.</summary>
    public interface IFormCommon
    {
    }
}

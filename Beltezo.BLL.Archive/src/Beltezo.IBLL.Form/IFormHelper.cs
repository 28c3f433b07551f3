namespace Beltezo.IBLL.Form
{
    /// <summary>The configured-form service as the archive services call it (FormCommon implements it).</summary>
    public interface IFormHelper
    {
        void SaveFormInfo(long orgId, long sickId, string formName, string xml, int staffCode, ref long id);

        string GetFormInfo(long orgId, long sickId, long id, string formName, int deptCode, int staffCode);

        string GetFormDefaultInfo(long orgId, long sickId, string formName, int deptCode, int staffCode);
    }
}

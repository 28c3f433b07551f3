/*
 * Contract for an archive editor: load a DataRow with Init, then save, delete or print it.
 */
using System.Data;
using System.Windows;

namespace Beltezo.Solsabex.Client.HealthArchive
{
    /// <summary>
    /// 档案详细操作接口
    /// </summary>
    public interface IArchiveContrl
    {
        void Init(DataRow drArchive);
        int SaveArchive();
        int DeleteArchive();
        void PrintArchive();
    }
}

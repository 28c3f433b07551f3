using System;
using System.Windows;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Client.HealthArchive;

namespace ClientHost
{
    /// <summary>
    /// The shell's part: sign-in sets the login state, then the archive list is shown in a window.
    /// The module's services run in process on the database that BELTEZO_DB names.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            GlobalClass.LoginOrgID = 1;
            GlobalClass.LoginStaffCode = 1001;
            GlobalClass.LoginStaffName = "张医生";
            GlobalClass.UserPurviews.Add("增删改健康档案");
            GlobalClass.UserPurviews.Add("删除居民健康档案");
            new Application().Run(new Window { Title = "居民健康档案", Width = 1024, Height = 700, Content = new SickArchiveList() });
        }
    }
}

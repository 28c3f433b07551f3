using System;
using System.Windows;
using Beltezo.Solsabex.Client.Common;
using Beltezo.Solsabex.Client.HealthArchive;

namespace ClientHost
{
    /// <summary>
    /// The shell's part: sign-in sets the login state, then the screen named on the command line
    /// (SickArchiveList when none is named) is shown in a window, as the shell's menu opens it.
    /// The module's services run in process on the database that BELTEZO_DB names.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            GlobalClass.LoginOrgID = 1;
            GlobalClass.LoginStaffCode = 1001;
            GlobalClass.LoginStaffName = "张医生";
            GlobalClass.UserPurviews.Add("增删改健康档案");
            GlobalClass.UserPurviews.Add("删除居民健康档案");
            new Application().Run(new Window { Title = "居民健康档案", Width = 1024, Height = 700, Content = Screen(args.Length > 0 ? args[0] : "SickArchiveList") });
        }

        /// <summary>The module's top-level screens, by class name.</summary>
        private static object Screen(string name) => name switch
        {
            "SickArchiveList" => new SickArchiveList(),
            "FollowUpList" => new FollowUpList(),
            "FollowUpWarn" => new FollowUpWarn(),
            "HealthCheckList" => new HealthCheckList(),
            "SickProblemRecordList" => new SickProblemRecordList(),
            "SickArchiveRecordUploadLog" => new SickArchiveRecordUploadLog(),
            _ => throw new ArgumentException("Unknown screen " + name + "; one of SickArchiveList, FollowUpList, FollowUpWarn, HealthCheckList, SickProblemRecordList, SickArchiveRecordUploadLog"),
        };
    }
}

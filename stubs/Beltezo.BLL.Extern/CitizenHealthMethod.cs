// Stand-in for the city's citizen-health card platform (Beltezo.BLL.Extern.CitizenHealth.CitizenHealthMethod):
// a registry kept in its own table, zyhygiene.citizen_health_card. A card number is issued to an
// organisation from the sequence CITIZEN_HEALTH_CARD_SEQ, then the citizen it registers next is put on it.
using System;
using System.Data;
using Beltezo.FrameWork.Database;
using Beltezo.IBLL.Extern.CitizenHealth;

namespace Beltezo.BLL.Extern.CitizenHealth
{
    public class CitizenHealthMethod : ICitizenHealthMethod
    {
        private readonly DB _db = new DB();

        public DataTable GetHealthInfoMatch(long orgId, string sickName, string identityCardNo, string ssid, long? registerOrgId,
            DateTime? registerTimeMin, DateTime? registerTimeMax)
        {
            return _db.Select("SELECT SSID, SICK_NAME, IDENTITY_CARD_NO, ORG_ID, REGISTER_TIME FROM zyhygiene.citizen_health_card"
                + " WHERE SICK_NAME = :name AND IDENTITY_CARD_NO = :idno AND (:ssid IS NULL OR SSID = :ssid)"
                + " AND (:org IS NULL OR ORG_ID = :org) AND (:tmin IS NULL OR REGISTER_TIME >= :tmin) AND (:tmax IS NULL OR REGISTER_TIME < :tmax)",
                "name", sickName, "idno", identityCardNo, "ssid", ssid, "org", registerOrgId, "tmin", registerTimeMin, "tmax", registerTimeMax);
        }

        public string GetTSIDBuild(long orgId)
        {
            string ssid = _db.Select<long>("SELECT zyhygiene.CITIZEN_HEALTH_CARD_SEQ.NEXTVAL FROM DUAL").ToString("D10");
            _db.Execute("INSERT INTO zyhygiene.citizen_health_card (SSID, ORG_ID) VALUES (:ssid, :org)", "ssid", ssid, "org", orgId);
            return ssid;
        }

        public string RegisterHealthInfo(long orgId, DataTable sickInfo)
        {
            string name = sickInfo.Rows[0]["SICK_NAME"].To<string>().Trim(), idno = sickInfo.Rows[0]["IDENTITY_CARD_NO"].To<string>().Trim();
            if (GetHealthInfoMatch(orgId, name, idno, null, null, null, null).Rows.Count > 0)
                return "error:" + name + " 已登记";
            string ssid = _db.Select<string>("SELECT MAX(SSID) FROM zyhygiene.citizen_health_card WHERE ORG_ID = :org AND SICK_NAME IS NULL", "org", orgId);
            if (ssid.Length == 0)
                return "error:机构 " + orgId + " 没有未用的卡号";
            _db.Execute("UPDATE zyhygiene.citizen_health_card SET SICK_NAME = :name, IDENTITY_CARD_NO = :idno, REGISTER_TIME = SYSDATE WHERE SSID = :ssid",
                "name", name, "idno", idno, "ssid", ssid);
            return ssid;
        }
    }
}

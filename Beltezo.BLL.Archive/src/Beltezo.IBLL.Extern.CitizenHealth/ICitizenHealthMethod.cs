using System;
using System.Data;

namespace Beltezo.IBLL.Extern.CitizenHealth
{
    /// <summary>The city's citizen-health card platform.</summary>
    public interface ICitizenHealthMethod
    {
        /// <summary>
        /// The registered citizens of that name and identity number (the card number in column ssid),
        /// narrowed by the other arguments that are not null.
        /// </summary>
        DataTable GetHealthInfoMatch(long orgId, string sickName, string identityCardNo, string ssid, long? registerOrgId,
            DateTime? registerTimeMin, DateTime? registerTimeMax);

        /// <summary>A new card number issued to the organisation, for the citizen it registers next.</summary>
        string GetTSIDBuild(long orgId);

        /// <summary>Registers the citizen of a zysick.sick_info_record row on the card issued last; a text holding "error" on failure.</summary>
        string RegisterHealthInfo(long orgId, DataTable sickInfo);
    }
}

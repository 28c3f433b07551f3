using System.Data;

namespace Beltezo.Solsabex.Contract
{
    /// <summary>The patient-registration service the client calls.</summary>
    public interface IServiceSick
    {
        DataSet GetSickInfo(double orgID, double sickID);
    }
}

/*
 * Installs the app parameters' debug logger as the shared logger through which every LogUtils call
 * writes.
 */
using RENRILIO.Data.Sql;
using EGateway = GalbeRia.EGateway;
using SimphonyUtilities.Settings;

namespace CalnoNia
{
    public class InitUtils
    {
        public static void SetAppParams(EGateway.EGatewayAppParams appParams, string alias)
        {
            LogUtils.mLogger = appParams.DebugLogger;
        }
    }
}

// Stand-in for the native online toolkit (TelmerelToolkit): network time and the stored access token.
// There is no time server here: once network_countryAndTime_init has run, the network time is this
// machine's clock. No access token is stored, so there is none to delete.
using System;
using System.Collections;

public sealed class TelmerelToolkit
{
    public enum UbiservicesEnvironment
    {
        UBISERVICES_UAT,
        UBISERVICES_PROD,
    }

    public static readonly TelmerelToolkit instance = new TelmerelToolkit();

    static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    bool m_timeReceived;

    // Seconds since the Unix epoch (UTC), or NaN while no time has been received.
    public double network_time()
    {
        if (!m_timeReceived)
            return double.NaN;
        return (DateTime.UtcNow - s_epoch).TotalSeconds;
    }

    public IEnumerator network_countryAndTime_init()
    {
        m_timeReceived = true;
        yield break;
    }

    public void ubimobileAccessToken_delete(UbiservicesEnvironment environment)
    {
    }
}

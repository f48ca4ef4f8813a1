/*
 * Gets the current UTC time from the NIST daytime service over TCP port 13. It returns false with
 * TimeChecker.customDateTime when the local-server setting is on or any step throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using UnityEngine;

public class NistTime : IGetTime
{
    private const string NIST_URL = "time.nist.gov";

    public (bool getSuccess, DateTime dateTime) GetTime()
    {
        // A build whose server setting points at this machine asks no outside time server.
        if (Statistics.LocalServer)
        {
            return (false, TimeChecker.customDateTime);
        }

        try
        {
            using (var client = new TcpClient(NIST_URL, 13))
            using (var streamReader = new StreamReader(client.GetStream()))
            {
                const string utcDateTimeFormat = "yy-MM-dd HH:mm:ss";
                var response = streamReader.ReadToEnd();
                // Takes the 17 characters starting at index 7 of the reply, which ParseExact then
                // expects in yy-MM-dd HH:mm:ss form.
                var utcDateTimeString = response.Substring(7, 17);
                var utcDateTime = DateTime.ParseExact(utcDateTimeString, utcDateTimeFormat, CultureInfo.InvariantCulture);
                return (true, utcDateTime);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"GetTimeFromNist exception: {e}");
            return (false, TimeChecker.customDateTime);
        }
    }
}

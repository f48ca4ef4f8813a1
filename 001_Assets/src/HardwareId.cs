/*
 * Reads the MachineGuid value under the Cryptography key of HKEY_LOCAL_MACHINE by calling Advapi32
 * directly. GetMachineGuid opens the key and hands the handle to RegQueryValue. It owns that
 * handle and closes it in a finally block. RegQueryValue retries with a larger buffer when the
 * call asks for one, then converts the raw bytes according to the registry type the call reports.
 * The constants at the top supply the root key, the access flags and the type codes.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

public class HardwareId  {

    //Registry constants
    public static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
    public const int KEY_READ = 0x20019;
    public const int KEY_QUERY_VALUE = (0x0001);
    /// <summary>
    /// These are OR-ed into the access mask to choose the 64-bit or 32-bit registry view, whatever
    /// the bitness of the process.
    /// </summary>
    public const int KEY_WOW64_64KEY = 0x0100;
    public const int KEY_WOW64_32KEY = 0x0200;
    public const int REG_NONE = 0;  // No value type
    public const int REG_SZ = 1;  // Unicode nul terminated string
    public const int REG_EXPAND_SZ = 2;  // Unicode nul terminated string
    // (with environment variable references)
    public const int REG_BINARY = 3;  // Free form binary
    public const int REG_DWORD = 4;  // 32-bit number
    public const int REG_DWORD_BIG_ENDIAN = 5;  // 32-bit number
    public const int REG_LINK = 6;  // Symbolic Link (unicode)
    public const int REG_MULTI_SZ = 7;  // Multiple Unicode strings
    public const int REG_RESOURCE_LIST = 8;  // Resource list in the resource map
    public const int REG_FULL_RESOURCE_DESCRIPTOR = 9;  // Resource list in the hardware description
    public const int REG_RESOURCE_REQUIREMENTS_LIST = 10;
    public const int REG_QWORD = 11;  // 64-bit number

    [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyExW", CharSet = CharSet.Unicode)]
    private static extern int RegOpenKeyEx(IntPtr hKey, [In]string lpSubKey, int ulOptions, int samDesired, out IntPtr phkResult);
    [DllImport("Advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode)]
    private static extern int RegQueryValueEx(IntPtr hKey, [In]string lpValueName, IntPtr lpReserved, out int lpType, [Out]byte[] lpData, ref int lpcbData);
    [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
    private extern static Int32 RegCloseKey(IntPtr hKey);

    // Read
    // Get a REG_SZ string value from a registry key
    public static string GetMachineGuid()
    {
        const string location = @"Software\Microsoft\Cryptography";

        IntPtr registryKeyPtr;
        int result;

        // KEY_WOW64_64KEY makes a 32-bit process read the same key as a 64-bit one. Any nonzero
        // status becomes a Win32Exception carrying that code, and no handle is left to close.
        if ((result = RegOpenKeyEx(HKEY_LOCAL_MACHINE, location, 0, KEY_READ | KEY_WOW64_64KEY, out registryKeyPtr)) != 0)
        {
            throw new Win32Exception(result);
        }

        try
        {
            return RegQueryValue(registryKeyPtr, "MachineGuid").ToString();
        }
        finally
        {
            // Runs on success and on exception alike, so the opened handle is released even when
            // the query throws.
            RegCloseKey(registryKeyPtr);
        }
    }
    private static object RegQueryValue(IntPtr key, string value)
    {
        return RegQueryValue(key, value, null);
    }
    /// <summary>
    /// Reads one value into a byte buffer, then returns an object chosen by the reported type. A
    /// status of 2 returns defaultValue, and any other nonzero status throws.
    /// </summary>
    private static object RegQueryValue(IntPtr key, string value, object defaultValue)
    {
        int dataType = 0,
            result;
        int dataBuflen = 65000;
        int lpcbDatalen = dataBuflen;
        byte[] dataBuf = new byte[dataBuflen];
        // lpcbDatalen is both the size passed in and the byte count written back. While the call
        // returns 234, the buffer and its size double, e.g. 65000 then 130000 bytes.
        while ((result = RegQueryValueEx(key, value, IntPtr.Zero, out dataType, dataBuf, ref lpcbDatalen)) == 234)
        {
            dataBuflen *= 2;
            lpcbDatalen = dataBuflen;
            dataBuf = new byte[dataBuflen];
        }

        if (result == 2)
            return defaultValue;

        if (result != 0)
        {
            throw new Win32Exception(result);
        }

        switch (dataType)
        {
            case REG_NONE:
            case REG_BINARY:
                return dataBuf;

            case REG_DWORD:
                // The bytes are assembled little-endian: 0x78,0x56,0x34,0x12 gives 0x12345678.
                return (dataBuf[0] | (dataBuf[1] << 8) | (dataBuf[2] << 16) | (dataBuf[3] << 24));

            case REG_DWORD_BIG_ENDIAN:
                return (dataBuf[3] | (dataBuf[2] << 8) | (dataBuf[1] << 16) | (dataBuf[0] << 24));

            case REG_QWORD:
                // Both halves are uint before widening, so the low half is zero-extended and
                // cannot spill sign bits into the high 32 bits.
                uint lowDword = (uint)(dataBuf[0] | (dataBuf[1] << 8) | (dataBuf[2] << 16) | (dataBuf[3] << 24));
                uint highDword = (uint)(dataBuf[4] | (dataBuf[5] << 8) | (dataBuf[6] << 16) | (dataBuf[7] << 24));
                return (((long)highDword) << 32) | lowDword;

            case REG_SZ:
                // Only the lpcbDatalen bytes actually written are decoded as UTF-16, not the whole
                // buffer.
                return Encoding.Unicode.GetString(dataBuf, 0, lpcbDatalen);

            case REG_EXPAND_SZ:
                return Environment.ExpandEnvironmentVariables(Encoding.Unicode.GetString(dataBuf, 0, lpcbDatalen));

            case REG_MULTI_SZ:
                List<string> rtnVal = new List<string>();
                String rawText = Encoding.Unicode.GetString(dataBuf, 0, lpcbDatalen);
                int pos = 0;
                int nextPos = rawText.IndexOf('\0', pos);

                // Splits at each nul and stops at an empty entry or when no nul is left, so
                // "a\0bc\0\0" yields ["a","bc"].
                while (nextPos > pos)
                {
                    rtnVal.Add(rawText.Substring(pos, nextPos - pos));
                    pos = nextPos + 1;
                    nextPos = rawText.IndexOf('\0', pos);
                }

                return rtnVal.ToArray();
            default:
                throw new NotSupportedException();
        }
    }
}

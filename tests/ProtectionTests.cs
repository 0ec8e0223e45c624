using System;
using System.IO;
using System.Runtime.InteropServices;
using RenneNix;
using Xunit;

public class ProtectionTests {
    static IntPtr Ptr(string s) { return Marshal.StringToHGlobalUni(s); }
    static string Str(IntPtr ptr) { return Marshal.PtrToStringUni(ptr); }

    [Fact]
    public void SerialNumber() {
        string sn = Str(MainClassRenneNix.NCPIsn(10));
        Assert.Equal(10, sn.Length);
        Assert.Equal(0, MainClassRenneNix.NCPIcompareSN(Ptr(sn)));
        Console.WriteLine(AppDomain.CurrentDomain.BaseDirectory + " " + typeof(MainClassRenneNix).Assembly.Location);
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using RenneNix;
using Xunit;
using static ProtectionTests;

/// <summary>
/// Веб-сервис активации (заглушка ActivationService по адресу из настроек) и ping его хоста
/// </summary>
public class WebServiceTests {
    [Fact]
    public void ActivationServiceRefuses() {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        Uri address = new Uri(new ConfigWebService(false).urlWebService);
        IntPtr result = Ptr("");
        Assert.Equal("-1", Str(MainClassRenneNix.GetInfoWebService(Ptr("5000000009"), Ptr("1111-2222-3333-4444"), ref result, 1)));
        Assert.Contains("GetInfoWebService 1", File.ReadAllText(Path.Combine(folder, "Log.xml")));

        Process service = Process.Start(new ProcessStartInfo("mono", "ActivationService.exe " + address.Port) { WorkingDirectory = folder, UseShellExecute = false });
        try {
            for (int i = 0; i < 100; i++) {
                try {
                    new TcpClient(address.Host, address.Port).Close();
                    break;
                } catch (SocketException) {
                    Thread.Sleep(100);
                }
            }
            string file = Path.Combine(folder, "answer.xml");
            result = Ptr(file);
            Assert.Equal("0", Str(MainClassRenneNix.GetInfoWebService(Ptr("5000000009"), Ptr("1111-2222-3333-4444"), ref result, 2)));
            string answer = Str(result);
            Assert.StartsWith("<service><sn>5000000009</sn><reg>1111-2222-3333-4444</reg><act></act><status>0</status>", answer);
            Assert.Equal(answer, File.ReadAllText(file));
            Assert.Equal(1, MainClassRenneNix.PingInternet(IntPtr.Zero));
        } finally {
            service.Kill();
        }
        string config = Path.Combine(folder, "ConfigWebService.xml");
        string text = File.ReadAllText(config);
        File.WriteAllText(config, text.Replace(address.Host, "no-such-host.invalid"));
        try {
            Assert.Equal(0, MainClassRenneNix.PingInternet(IntPtr.Zero));
        } finally {
            File.WriteAllText(config, text);
        }
    }
}

using System;
using System.IO;
using System.Runtime.InteropServices;
using RenneNix;
using Xunit;

/// <summary>
/// Файл защиты и коды через вызовы MainClassRenneNix, как их делает защищаемая программа
/// </summary>
public class ProtectionTests {
    static readonly string Folder = Path.GetDirectoryName(typeof(MainClassRenneNix).Assembly.Location);

    internal static IntPtr Ptr(string s) { return Marshal.StringToHGlobalUni(s); }
    internal static string Str(IntPtr ptr) { return Marshal.PtrToStringUni(ptr); }

    static string NameFile { get { return Str(MainClassRenneNix.GetNameFileProtect()); } }

    public ProtectionTests() {
        MainClassRenneNix.VALREVIADelFileUser();
    }

    /// <summary>
    /// Файл защиты этого компьютера: серийный номер, код регистрации, код активации от поставщика
    /// </summary>
    static string CreateFile(out string sn, string reg = null) {
        sn = Str(MainClassRenneNix.NCPIsn(10));
        reg = reg ?? Str(MainClassRenneNix.NCPIregcode());
        string act = Str(MainClassRenneNix.NCPIactivationSNRegLocal(Ptr(sn), Ptr(reg), 0));
        Assert.Equal(1, MainClassRenneNix.CreateMEM(Ptr(sn), Ptr(reg), Ptr(act), Ptr("1"), Ptr("5")));
        return act;
    }

    [Fact]
    public void SerialNumberHasCheckDigit() {
        string sn = Str(MainClassRenneNix.NCPIsn(12));
        Assert.Matches("^[1-9][0-9]{11}$", sn);
        Assert.Equal(0, MainClassRenneNix.NCPIcompareSN(Ptr(sn)));
        string wrong = sn.Substring(0, 11) + (char)('0' + (sn[11] - '0' + 1) % 10);
        Assert.Equal(1, MainClassRenneNix.NCPIcompareSN(Ptr(wrong)));
        Assert.Equal(1, MainClassRenneNix.NCPIcompareSN(Ptr(sn.Substring(0, 11) + "A")));
    }

    [Fact]
    public void ComputerNumbersComeFromWmi() {
        Assert.Equal("L1dosE800061111", Str(MainClassRenneNix.MotherNumber()));
        Assert.Equal("2EE6-F6C5", Str(MainClassRenneNix.HardNumber()));
        Assert.Equal("ST500DM002-1BD142 2EE6-F6C5", Str(MainClassRenneNix.HardNumberFull()));
        Assert.Equal("4C4C4544-0036-3510-8034-B4C04F4A3532", Str(MainClassRenneNix.Computer_UUID()));
        string machine = Path.Combine(Folder, "Machine.xml");
        File.Move(machine, machine + ".off");
        try {
            Assert.Equal("??", Str(MainClassRenneNix.MotherNumber()));
            Assert.Equal("??", Str(MainClassRenneNix.NCPIregcode()));
        } finally {
            File.Move(machine + ".off", machine);
        }
    }

    [Fact]
    public void RegistrationCodeFollowsBoardSerial() {
        string param = "L1dosE800061111;mb3634;MB:1;Disk:2EE6-F6C5;MAC:50505000;";
        string gen = Str(MainClassRenneNix.NCPIregcodeGen(Ptr(param)));
        Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){3}$", gen);
        Assert.Equal(gen, Str(MainClassRenneNix.NCPIregcodeGen(Ptr(param))));
        Assert.NotEqual(gen, Str(MainClassRenneNix.NCPIregcodeGen(Ptr(param.Replace("mb3634", "mb3635")))));

        string machine = Path.Combine(Folder, "Machine.xml");
        string text = File.ReadAllText(machine);
        string reg = Str(MainClassRenneNix.NCPIregcode());
        try {
            File.WriteAllText(machine, text.Replace("L1dosE800061111", "L1dosE800061112"));
            Assert.NotEqual(reg, Str(MainClassRenneNix.NCPIregcode()));
        } finally {
            File.WriteAllText(machine, text);
        }
        Assert.Equal(reg, Str(MainClassRenneNix.NCPIregcode()));
    }

    [Fact]
    public void ActivationWritesEncryptedFileAndLog() {
        string sn = Str(MainClassRenneNix.NCPIsn(10));
        string act = Str(MainClassRenneNix.NCPIactivation(Ptr(sn)));
        Assert.Equal(act, Str(MainClassRenneNix.NCPIactivationSNRegLocal(Ptr(sn), MainClassRenneNix.NCPIregcode(), 0)));
        Assert.NotEqual(act, Str(MainClassRenneNix.NCPIactivationSNRegLocal(Ptr(sn), Ptr("0000-0000-0000-0000"), 0)));
        Assert.Equal(0, MainClassRenneNix.CheckFile_usermem());
        Assert.DoesNotContain(sn, File.ReadAllText(NameFile));
        Assert.Equal(0, MainClassRenneNix.NCPIactivationResult());
        Assert.Contains(act, File.ReadAllText(Path.Combine(Folder, "Log.xml")));
    }

    [Fact]
    public void CompareFindsTheSerialThatFits() {
        string reg = Str(MainClassRenneNix.NCPIregcode());
        string act = Str(MainClassRenneNix.NCPIactivationSNRegLocal(Ptr("1234567897"), Ptr(reg), 0));
        Assert.Equal(0, MainClassRenneNix.NCPIcompareSNReg(Ptr("1111111116;1234567897"), Ptr(reg), Ptr(act)));
        Assert.Equal(1, MainClassRenneNix.NCPIcompareSNReg(Ptr("1111111116"), Ptr(reg), Ptr(act)));
        Assert.Equal(1, MainClassRenneNix.NCPIcompareSNReg(Ptr("1234567897"), Ptr("0000-0000-0000-0000"), Ptr(act)));
    }

    [Fact]
    public void ProtectionFileIsCreatedOnceAndDeleted() {
        Assert.EndsWith(".lic", NameFile);
        Assert.Equal(1, MainClassRenneNix.CheckFile_usermem());
        string sn;
        string act = CreateFile(out sn);
        Assert.Equal(2, MainClassRenneNix.CreateMEM(Ptr(sn), Ptr("r"), Ptr(act), Ptr("1"), Ptr("5")));
        Assert.Equal(0, MainClassRenneNix.CheckFile_usermem());
        Assert.Equal(0, MainClassRenneNix.CheckFile(Ptr(NameFile)));
        Assert.Equal(1, MainClassRenneNix.CheckFile(Ptr(NameFile + ".none")));
        MainClassRenneNix.VALREVIADelFileUser();
        Assert.Equal(1, MainClassRenneNix.CheckFile_usermem());
    }

    [Fact]
    public void EncryptOnceThenDecrypt() {
        string sn;
        CreateFile(out sn);
        Assert.True(MainClassRenneNix.CryptEncryptFile(1));
        Assert.False(MainClassRenneNix.CryptEncryptFile(1));
        IntPtr mem = IntPtr.Zero;
        Assert.True(MainClassRenneNix.DecryptFileMemoryMessage(ref mem));
        Assert.Contains("<serial>" + sn + "</serial>", Str(mem));
        Assert.True(MainClassRenneNix.CryptEncryptFile(0));
        Assert.Contains("<serial>" + sn + "</serial>", File.ReadAllText(NameFile + ".txt"));
    }

    [Fact]
    public void ReadersTakeEncryptedFile() {
        string sn;
        CreateFile(out sn);
        Assert.True(MainClassRenneNix.CryptEncryptFile(1));
        Assert.Equal(sn, Str(MainClassRenneNix.NCPIgetsn()));
        Assert.Equal(sn, Str(MainClassRenneNix.NCPIgetsn2()));
        Assert.Equal("5", Str(MainClassRenneNix.NCPIgetParamFromName(Ptr("countlicense"))));
        Assert.Equal("1", Str(MainClassRenneNix.NCPIgetParamFromName(Ptr("pay"))));
    }

    [Fact]
    public void ActivationResultOfThisComputer() {
        Assert.Equal(2, MainClassRenneNix.NCPIactivationResult());
        string sn;
        CreateFile(out sn, "0000-0000-0000-0000"); //активация другого компьютера
        Assert.Equal(1, MainClassRenneNix.NCPIactivationResult());
        Assert.Equal("", Str(MainClassRenneNix.NCPIgetsn()));
        Assert.Equal(sn, Str(MainClassRenneNix.NCPIgetsn2()));
        MainClassRenneNix.VALREVIADelFileUser();
        MainClassRenneNix.CreateMEM(Ptr(sn), MainClassRenneNix.NCPIregcode(), Ptr(""), Ptr("1"), Ptr("5"));
        Assert.Equal(3, MainClassRenneNix.NCPIactivationResult());
        Assert.Equal("0", Str(MainClassRenneNix.NCPIgetParamFromName(Ptr("pay"))));
    }

    [Fact]
    public void PayFromProtectionFile() {
        IntPtr localnetwork = IntPtr.Zero, countlicense = IntPtr.Zero, errorfile = IntPtr.Zero;
        Assert.Equal(0, MainClassRenneNix.GetPay(Ptr("1234567897"), ref localnetwork, ref countlicense, ref errorfile));
        Assert.Contains("Нет данных об оплате программы", File.ReadAllText(Str(errorfile)));
        string sn;
        CreateFile(out sn);
        Assert.True(MainClassRenneNix.CryptEncryptFile(1));
        Assert.Equal(1, MainClassRenneNix.GetPay(Ptr(sn), ref localnetwork, ref countlicense, ref errorfile));
        Assert.Equal("1", Str(localnetwork));
        Assert.Equal("5", Str(countlicense));
        Assert.Equal(0, MainClassRenneNix.GetPay(Ptr("1234567897"), ref localnetwork, ref countlicense, ref errorfile));
        Assert.Contains("Программа не оплачена! 1234567897", File.ReadAllText(Str(errorfile)));
    }

    [Fact]
    public void ServiceAndFramework() {
        Assert.Equal(1, MainClassRenneNix.CheckStatusService(IntPtr.Zero));
        Assert.Equal(0, MainClassRenneNix.CheckStatusService(Ptr("Spooler")));
        IntPtr msg = IntPtr.Zero;
        Assert.InRange(MainClassRenneNix.GetFrameworkVersion(ref msg), 1, 3);
        Assert.StartsWith("Программа запущена в .NET Framework ", Str(msg));
        string ver;
        Assert.False(MainClassRenneNix.SeekFramework(out ver));
        Assert.Equal("Framework ?", ver);
    }
}

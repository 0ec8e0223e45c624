using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RenneNix;
using Xunit;
using static ProtectionTests;

/// <summary>
/// База клиентов Lotus Notes (заглушка Domino, файл baseNotes из настроек)
/// </summary>
public class LotusTests : IDisposable {
    const string Serial = "5000000009";
    static readonly string BaseFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "clients.nsf.xml");

    static XElement Item(string name, string value) {
        return new XElement("item", new XAttribute("name", name), value);
    }

    /// <summary>
    /// База с одним комплектом, оплаченным до date
    /// </summary>
    static void WriteBase(DateTime date) {
        new XDocument(new XElement("database",
            new XElement("view", new XAttribute("name", @"Пользователи\Все комплекты по FENRITIA")),
            new XElement("document", new XAttribute("unid", "1"),
                Item("Form", "Комплект"), Item("NomKlutch", Serial), Item("ModelKlutch", "soft"),
                Item("PoslDataObn_1", date.ToString("dd.MM.yyyy HH:mm:ss")), Item("VarPost", "сетевой на 5"),
                Item("KolAktiv", ""), Item("KodAktiv", "")))).Save(BaseFile);
    }

    static string Kit(string name) {
        return XDocument.Load(BaseFile).Root.Elements("document")
            .Where(d => d.Elements("item").Any(i => (string)i.Attribute("name") == "Form" && i.Value == "Комплект"))
            .Single().Elements("item").Single(i => (string)i.Attribute("name") == name).Value;
    }

    public void Dispose() {
        File.Delete(BaseFile);
    }

    [Fact]
    public void PaymentAndLicenceCount() {
        Assert.Equal(-2, MainClassRenneNix.VALREVIALotusBaseOplataSN(Ptr(Serial)));
        WriteBase(DateTime.Now.AddDays(30));
        Assert.Equal(1, MainClassRenneNix.VALREVIALotusBaseOplataSN(Ptr(Serial)));
        Assert.Equal(-4, MainClassRenneNix.VALREVIALotusBaseOplataSN(Ptr("5000000017")));
        Assert.Equal(5, MainClassRenneNix.VALREVIALotusBaseOplataSN(Ptr("Get:VarPost" + Serial)));
        WriteBase(DateTime.Now.AddDays(-1));
        Assert.Equal(0, MainClassRenneNix.VALREVIALotusBaseOplataSN(Ptr(Serial)));
    }

    [Fact]
    public void StoredActivationIsCounted() {
        WriteBase(DateTime.Now.AddDays(30));
        int error;
        Assert.Equal(0, MainClassRenneNix.VALREVIALotusBaseCountActivations(Ptr(Serial), out error));
        Assert.Equal(1, MainClassRenneNix.VALREVIALotusBaseUpdateSN(Ptr(Serial), Ptr("AAAA-BBBB-CCCC-DDDD")));
        Assert.Equal(1, MainClassRenneNix.VALREVIALotusBaseCountActivations(Ptr(Serial), out error));
        Assert.Equal(0, error);
        Assert.Equal("AAAA-BBBB-CCCC-DDDD", Kit("KodAktiv"));
        Assert.Equal("1", Kit("KolAktiv"));
        MainClassRenneNix.VALREVIALotusBaseCountActivations(Ptr("5000000017"), out error);
        Assert.Equal(-4, error);
    }

    [Fact]
    public void VendorActivationCheckedAgainstLotus() {
        WriteBase(DateTime.Now.AddDays(30));
        string reg = "1111-2222-3333-4444", other = "5555-6666-7777-8888";
        string act = Str(MainClassRenneNix.NCPIactivationSNReg(Ptr(Serial), Ptr(reg), 0));
        Assert.Equal(Str(MainClassRenneNix.NCPIactivationSNRegLocal(Ptr(Serial), Ptr(reg), 0)), act);
        Assert.Equal(1, MainClassRenneNix.VALREVIALotusBaseUpdateSN(Ptr(Serial), Ptr(act)));
        Assert.Equal(act, Str(MainClassRenneNix.NCPIactivationSNReg(Ptr(Serial), Ptr(reg), 0)));
        Assert.Equal("-7", Str(MainClassRenneNix.NCPIactivationSNReg(Ptr(Serial), Ptr(other), 0)));

        string newSerial = "5000000017";
        string answer = Str(MainClassRenneNix.NCPIactivationSNReg(Ptr(Serial), Ptr("NEW_SN:" + newSerial + ";REGCODE:" + reg + ";REGCODE_NEW:" + other), 0));
        string newAct = Str(MainClassRenneNix.NCPIactivationSNRegLocal(Ptr(newSerial), Ptr(other), 0));
        Assert.Equal("ACTIVATIONCODE:" + newAct + ";COUNTLICENSE:5", answer);
        Assert.Equal(newSerial, Kit("NomKlutch"));
        Assert.Equal(newAct, Kit("KodAktiv"));
        Assert.Contains(XDocument.Load(BaseFile).Root.Elements("document"), d => d.Elements("item").Any(i => i.Value == "Карточка мониторинга")
            && d.Elements("item").Any(i => (string)i.Attribute("name") == "KodAktiv" && i.Value == act));
        Assert.Equal("2", Str(MainClassRenneNix.NCPIactivationSNReg(Ptr(newSerial), Ptr("GET_COUNTACTIVATIONS"), 0)));
    }
}

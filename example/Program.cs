// Пример вызывающей программы: вызовы RenneNix.dll со строками UTF-16 по указателям
using System;
using System.Runtime.InteropServices;
using RenneNix;

class Program {
    static IntPtr Ptr(string s) { return Marshal.StringToHGlobalUni(s); }
    static string Str(IntPtr ptr) { return Marshal.PtrToStringUni(ptr); }

    static void Main() {
        MainClassRenneNix.VALREVIADelFileUser();
        Console.WriteLine("NCPIactivationResult (нет файла защиты): " + MainClassRenneNix.NCPIactivationResult());

        string sn = Str(MainClassRenneNix.NCPIsn(10));
        string reg = Str(MainClassRenneNix.NCPIregcode());
        string act = Str(MainClassRenneNix.NCPIactivationSNRegLocal(Ptr(sn), Ptr(reg), 0)); //как у поставщика
        Console.WriteLine("Серийный номер: " + sn);
        Console.WriteLine("Код регистрации: " + reg);
        Console.WriteLine("Код активации: " + act);

        Console.WriteLine("CreateMEM: " + MainClassRenneNix.CreateMEM(Ptr(sn), Ptr(reg), Ptr(act), Ptr("1"), Ptr("5")));
        Console.WriteLine("CryptEncryptFile(1): " + MainClassRenneNix.CryptEncryptFile(1));
        Console.WriteLine("NCPIactivationResult: " + MainClassRenneNix.NCPIactivationResult());
        Console.WriteLine("NCPIgetsn: " + Str(MainClassRenneNix.NCPIgetsn()));

        IntPtr localnetwork = IntPtr.Zero, countlicense = IntPtr.Zero, errorfile = IntPtr.Zero;
        int pay = MainClassRenneNix.GetPay(Ptr(sn), ref localnetwork, ref countlicense, ref errorfile);
        Console.WriteLine("GetPay: " + pay + ", localnetwork: " + Str(localnetwork) + ", countlicense: " + Str(countlicense));
    }
}

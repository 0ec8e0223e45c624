namespace RenneNix {
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Генератор кодов защиты: серийный номер, код регистрации, код активации, файл защиты
    /// </summary>
    public class NCPIgenerator : NCPImessages, INCPIgenerator {

        /// <summary>
        /// Файл защиты
        /// </summary>
        public static readonly string NameFileProtect = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usermem.lic");

        /// <summary>
        /// Встроенный ключ DES файла защиты
        /// </summary>
        internal const string KeyFileProtect = "Rn#Nx14k";

        /// <summary>
        /// Встроенный секрет кода активации
        /// </summary>
        private const string SecretActivation = "RenneNix:VALREVIA";

        private static readonly string FolderLog = Path.GetDirectoryName(typeof(NCPIgenerator).Assembly.Location);
        private static readonly string FileLogTXT = Path.Combine(FolderLog, "Log.txt");
        private static readonly string FileLogXML = Path.Combine(FolderLog, "Log.xml");

        /// <summary>
        /// Услуги веб-сервиса по id_service
        /// </summary>
        private static readonly string[] WebServices = { "GetPay", "GetActivation", "GetRegistration" };

        /// <summary>
        /// Вести журнал (из настроек)
        /// </summary>
        public bool Log { get; set; }

        public NCPIgenerator() {
            this.Log = new ConfigWebService(true).log;
        }

        /// <summary>
        /// Версия .NET Framework
        /// </summary>
        public string verframework { get { return new FrameworkVersion().GetVersion(); } }

        /// <summary>
        /// .NET Framework найден
        /// </summary>
        public bool framework { get { return verframework != "-1"; } }

        /// <summary>
        /// Доступность хоста веб-сервиса активации
        /// </summary>
        /// <returns>1 - ответ получен, 0 - нет ответа</returns>
        public static int PingInternet() {
            string host = new Uri(new ConfigWebService(false).urlWebService).Host;
            try {
                return new Ping().Send(host, 3000).Status == IPStatus.Success ? 1 : 0;
            } catch (PingException) {
                return 0;
            } catch (SocketException) {
                return 0;
            }
        }

        /// <summary>
        /// Запись ошибки в текстовый журнал
        /// </summary>
        public void ErrorsWrite(string method, string message) {
            LogTXT(method + ": " + message);
        }

        /// <summary>
        /// Шифровать файл защиты на месте или расшифровать его в память
        /// </summary>
        /// <param name="ptr">Расшифрованные данные</param>
        /// <param name="encrypt">true - шифровать, false - расшифровать</param>
        /// <returns>Успешность</returns>
        public bool CryptEncryptFileMemory(ref IntPtr ptr, bool encrypt) {
            if (File.Exists(NameFileProtect) && IsPlain(File.ReadAllText(NameFileProtect)) != encrypt) {
                ErrorsWrite(MethodBase.GetCurrentMethod().Name, GetMessage(encrypt ? 2020 : 2022));
                return false;
            }
            CryptoFile cryptoFile = new CryptoFile();
            if (encrypt) {
                return cryptoFile.EncryptFileMemory(NameFileProtect, KeyFileProtect);
            }
            return cryptoFile.DecryptFileMemory(NameFileProtect, KeyFileProtect, ref ptr);
        }

        /// <summary>
        /// Содержимое файла защиты не зашифровано
        /// </summary>
        private static bool IsPlain(string text) {
            return text.TrimStart('\uFEFF').StartsWith("<?xml");
        }

        /// <summary>
        /// Чтение файла защиты, открытого или зашифрованного; null если файла нет
        /// </summary>
        private keys ReadKeys() {
            if (!File.Exists(NameFileProtect)) { return null; }
            string text = File.ReadAllText(NameFileProtect);
            if (!IsPlain(text)) {
                IntPtr ptr = IntPtr.Zero;
                if (!new CryptoFile().DecryptFileMemory(NameFileProtect, KeyFileProtect, ref ptr)) {
                    throw new InvalidDataException(GetMessage(2015));
                }
                text = Marshal.PtrToStringUni(ptr);
                Marshal.FreeHGlobal(ptr);
            }
            using (StringReader reader = new StringReader(text)) {
                return (keys)new XmlSerializer(typeof(keys)).Deserialize(reader);
            }
        }

        public string GetSerialFromMEM(bool allprograms = false) {
            keys file = ReadKeys();
            if (file == null || (!allprograms && NCPIactivationResult() != 0)) { return ""; }
            return file.serial;
        }

        public int NCPIactivationResult() {
            keys file = ReadKeys();
            if (file == null) { return 2; }
            if (String.IsNullOrEmpty(file.activationcode)) { return 3; }
            return file.activationcode == NCPIactivationSNReg(file.serial, NCPIregcode()) ? 0 : 1;
        }

        /// <summary>
        /// Серийный номер из snlen цифр, последняя - контрольная
        /// </summary>
        public string NCPIsn(int snlen = 10) {
            try {
                Random random = new Random(Guid.NewGuid().GetHashCode());
                StringBuilder sn = new StringBuilder().Append(random.Next(1, 10));
                while (sn.Length < snlen - 1) {
                    sn.Append(random.Next(10));
                }
                return sn.Append(CheckDigit(sn.ToString())).ToString();
            } catch (Exception ex) {
                ErrorsWrite(MethodBase.GetCurrentMethod().Name, GetMessage(2003) + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Контрольная цифра по алгоритму Луна
        /// </summary>
        private static int CheckDigit(string digits) {
            int sum = 0;
            for (int i = 0; i < digits.Length; i++) {
                int d = digits[digits.Length - 1 - i] - '0';
                if (i % 2 == 0) {
                    d = d * 2 > 9 ? d * 2 - 9 : d * 2;
                }
                sum += d;
            }
            return (10 - sum % 10) % 10;
        }

        public int NCPIcompareSN(string sn) {
            if (sn.Length > 1 && sn.All(c => c >= '0' && c <= '9') && CheckDigit(sn.Substring(0, sn.Length - 1)) == sn[sn.Length - 1] - '0') {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Виртуальный компьютер: 1 - да, 0 - нет
        /// </summary>
        public int CheckVirtualComputer() {
            string model = WMI.GetValue("Win32_ComputerSystem", "Manufacturer") + " " + WMI.GetValue("Win32_ComputerSystem", "Model");
            return Regex.IsMatch(model, "virtual|vmware|qemu|xen|kvm", RegexOptions.IgnoreCase) ? 1 : 0;
        }

        public string MotherNumber() {
            return WMI.GetValue("Win32_BaseBoard", "SerialNumber");
        }

        public string HardNumber() {
            return WMI.GetValue("Win32_DiskDrive", "SerialNumber", "Index = 0");
        }

        public string HardNumberFull() {
            return WMI.GetValue("Win32_DiskDrive", "Model", "Index = 0") + " " + HardNumber();
        }

        public string Computer_UUID() {
            return WMI.GetValue("Win32_ComputerSystemProduct", "UUID");
        }

        public string MacNumber() {
            return WMI.GetValue("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled = True");
        }

        /// <summary>
        /// Код регистрации этого компьютера по плате, диску и MAC (full - ещё UUID и полный номер диска)
        /// </summary>
        public string NCPIregcode(bool full = false) {
            string param = MotherNumber() + ";Disk:" + HardNumber() + ";MAC:" + MacNumber().Replace(":", "") + ";";
            if (full) {
                param += "UUID:" + Computer_UUID() + ";DiskFull:" + HardNumberFull() + ";";
            }
            return NCPIregcodeGen(param);
        }

        public string NCPIregcodeGen(string param) {
            return GetHash(param);
        }

        public string NCPIactivation(string sn, bool wf) {
            return NCPIactivationSNReg(sn, NCPIregcode(), wf ? 1 : 0);
        }

        /// <summary>
        /// Код активации по серийному номеру и коду регистрации; wf = 1 - записать и зашифровать файл защиты
        /// </summary>
        public string NCPIactivationSNReg(string sn, string regcode, int wf = 0) {
            string activation = GetHash(sn + ";" + regcode + ";" + SecretActivation);
            if (wf == 1 && CreateMEM(sn, activation, regcode, "0", "0") == 1) {
                IntPtr ptr = IntPtr.Zero;
                CryptEncryptFileMemory(ref ptr, true);
            }
            return activation;
        }

        /// <summary>
        /// Хеш строки: 0 - группы HEX через дефис, 1 - вторые HEX цифры байтов
        /// </summary>
        public string GetHash(string s, Byte method = 0) {
            byte[] hash = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(s));
            string hex = BitConverter.ToString(hash).Replace("-", "");
            if (method == 1) {
                return new string(hex.Where((c, i) => i % 2 == 1).ToArray());
            }
            return hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4);
        }

        /// <summary>
        /// Сравнение: 0 - код активации подходит одному из серийных номеров (через ;), 1 - нет
        /// </summary>
        public int NCPIcompareSNReg(string sn, string regcode, string activation) {
            return sn.Split(';').Any(s => s.Trim() != "" && NCPIactivationSNReg(s.Trim(), regcode) == activation) ? 0 : 1;
        }

        public int CheckFile_usermem() {
            return CheckFile(NameFileProtect);
        }

        /// <summary>
        /// Наличие файла: 0 - есть, 1 - нет
        /// </summary>
        public int CheckFile(string filename) {
            return File.Exists(filename) ? 0 : 1;
        }

        /// <summary>
        /// Создание файла защиты: 1 - создан, 2 - не записан
        /// </summary>
        public int CreateMEM(string sn, string activation, string regcode, string localnetwork, string countlicense, int countactivations = -1) {
            FileUserMEM fileUser = new FileUserMEM();
            fileUser.List.Add("serial", sn);
            fileUser.List.Add("regcode", regcode);
            fileUser.List.Add("activationcode", activation);
            fileUser.List.Add("pay", activation == NCPIactivationSNReg(sn, regcode) ? "1" : "0");
            fileUser.List.Add("localnetwork", localnetwork);
            fileUser.List.Add("countlicense", countlicense);
            fileUser.List.Add("countactivations", countactivations.ToString());
            int status = fileUser.CreateFileUserMEM();
            StatusCreateFileUser(status == 1 ? 1 : 0);
            return status;
        }

        public bool ReadFileAll(out string sn, out string activation, out string regcode) {
            keys file = ReadKeys();
            sn = file == null ? "" : file.serial;
            activation = file == null ? "" : file.activationcode;
            regcode = file == null ? "" : file.regcode;
            return file != null;
        }

        /// <summary>
        /// Значение параметра файла защиты по имени
        /// </summary>
        public string GetParamFromMEM(string name_param) {
            keys file = ReadKeys();
            PropertyInfo param = typeof(keys).GetProperty(name_param);
            if (file == null || param == null) { return ""; }
            return (string)param.GetValue(file, null) ?? "";
        }

        public void StatusCreateFileUser(int fstatus = 0) {
            LogTXT((fstatus == 1 ? "Файл защиты создан: " : GetMessage(2013)) + NameFileProtect);
        }

        public void DelFileUser() {
            File.Delete(NameFileProtect);
        }

        public string GetActivation() {
            return NCPIactivationSNReg(GetSerialFromMEM(true), NCPIregcode());
        }

        public string GetRegistration() {
            return NCPIregcode();
        }

        /// <summary>
        /// Строка с датой в Log.txt рядом с DLL
        /// </summary>
        public void LogTXT(string s) {
            try {
                File.AppendAllText(FileLogTXT, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + s + Environment.NewLine, Encoding.UTF8);
            } catch {
            }
        }

        /// <summary>
        /// Запись в Log.xml рядом с DLL; big_xml - с номерами этого компьютера
        /// </summary>
        public void LogXML(string sn, string reg, string act, string error = "", bool big_xml = false) {
            try {
                XDocument log = File.Exists(FileLogXML) ? XDocument.Load(FileLogXML) : new XDocument(new XElement("log"));
                XElement record = new XElement("record", new XAttribute("date", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")),
                    new XElement("sn", sn), new XElement("reg", reg), new XElement("act", act), new XElement("error", error));
                if (big_xml) {
                    record.Add(new XElement("mother", MotherNumber()), new XElement("hard", HardNumberFull()),
                        new XElement("mac", MacNumber()), new XElement("uuid", Computer_UUID()));
                }
                log.Root.Add(record);
                log.Save(FileLogXML);
            } catch (Exception ex) {
                LogTXT(GetMessage(2018) + ex.Message);
            }
        }

        /// <summary>
        /// XML обмена с веб-сервисом
        /// </summary>
        public string ServiceXML(string sn, string reg, string act, string status, string error) {
            return new XElement("service", new XElement("sn", sn), new XElement("reg", reg), new XElement("act", act),
                new XElement("status", status), new XElement("error", error)).ToString(SaveOptions.DisableFormatting);
        }

        public string GetKeyXML(string str, string element) {
            try {
                XElement key = XElement.Parse(str).DescendantsAndSelf(element).FirstOrDefault();
                return key == null ? "" : key.Value;
            } catch {
                return "";
            }
        }

        /// <summary>
        /// Оплата серийного номера по файлу защиты
        /// </summary>
        /// <returns>1 - оплачен, 0 - не оплачен, -1 - ошибка</returns>
        public int GetPay(string sn, ref string localnetwork, ref string countlicense, ref string errorfile) {
            try {
                keys file = ReadKeys();
                if (file != null && file.serial == sn && file.pay == "1") {
                    localnetwork = file.localnetwork;
                    countlicense = file.countlicense;
                    return 1;
                }
                ErrorsWrite(MethodBase.GetCurrentMethod().Name, GetMessage(file == null ? 2012 : 2002) + " " + sn);
                errorfile = FileLogTXT;
                return 0;
            } catch (Exception ex) {
                ErrorsWrite(MethodBase.GetCurrentMethod().Name, GetMessage(2024) + ex.Message);
                errorfile = FileLogTXT;
                return -1;
            }
        }

        /// <summary>
        /// Запрос к веб-сервису активации: 1 - GetPay, 2 - GetActivation, 3 - GetRegistration
        /// </summary>
        /// <param name="result">на входе - файл для ответа (если задан), на выходе - ответ</param>
        /// <returns>Статус ответа, "-1" - нет ответа</returns>
        public string GetInfoWebService(string sn, string regcode, ref string result, int id_service) {
            try {
                WebClient client = new WebClient();
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                string answer = client.UploadString(new ConfigWebService(false).urlWebService.TrimEnd('/') + "/" + WebServices[id_service - 1], ServiceXML(sn, regcode, "", "", ""));
                if (!String.IsNullOrEmpty(result)) {
                    File.WriteAllText(result, answer, Encoding.UTF8);
                }
                result = answer;
                return GetKeyXML(answer, "status");
            } catch (Exception ex) {
                LogXML(sn, regcode, "", "GetInfoWebService " + id_service + ": " + ex.Message);
                return "-1";
            }
        }
    }
}

using System;

namespace RenneNix
{
        /// <summary>
        /// Параметры файла защиты
        /// </summary>
        public class keys
        {
            public string serial { get; set; }
            public string regcode { get; set; }
            public string activationcode { get; set; }
            public string pay { get; set; }
            public string localnetwork { get; set; }
            public string countlicense { get; set; }
            public string countactivations { get; set; }
            public string algoritm { get; set; }
            public string rezerv1 { get; set; }
            public string rezerv2 { get; set; }
            public string rezerv3 { get; set; }

            public keys()
            {
            }
        }

        /// <summary>
        /// Определение схемы файла защиты
        /// </summary>
        public interface ICryptoFile
        {
            bool EncryptFileMemory(string FileMEM, string sKey);
            bool DecryptFileMemory(string FileMEM, string sKey, ref IntPtr PtrStrMEM);
        }

        /// <summary>
        /// Определение методов генератора кодов защиты
        /// </summary>
        public interface INCPIgenerator
        {
            string GetSerialFromMEM(bool allprograms = false);
            int NCPIactivationResult();
            string NCPIsn(int snlen = 10); //код идентификации
            int CheckVirtualComputer();
            string MotherNumber(); //серийный номер материнской платы
            string HardNumber(); //серийный номер физического диска
            string HardNumberFull();
            string Computer_UUID();
            string MacNumber(); //MAC-адрес первого сетевого устройства с IPEnabled == true       
            string NCPIregcode(bool full = false); //регистрационный код - основной метод
            string NCPIregcodeGen(string param); //регистрационный код на основе параметров
            string NCPIactivation(string sn, bool wf); //код активации - основной метод, можно запускать накамнуне продажи только
            string NCPIactivationSNReg(string sn, string regcode, int wf = 0); //генерация кода активации по серийному номеру и регистрационному коду
            string GetHash(string s, Byte method = 0); //метод получения значения любой строки, 0 - с точки разделения. 1 - второе значение HEX цифры
            int NCPIcompareSN(string sn);
            int NCPIcompareSNReg(string sn, string regcode, string activation);
            int CheckFile_usermem();
            int CheckFile(string filename);
            int CreateMEM(string sn, string activation, string regcode, string localnetwork, string countlicense, int countactivations = -1);
            bool ReadFileAll(out string sn, out string activation, out string regcode);
            string GetParamFromMEM(string name_param);
            void StatusCreateFileUser(int fstatus = 0); //если упешно, то fstatus=1, если неудачно то fstatus=0
            void DelFileUser(); //удаление файла пользователя
            string GetActivation(); //получить код активации по заданному серийному номеру
            string GetRegistration(); //получить код регистрации        
            void LogTXT(string s); //запись данных в лог-файл
            void LogXML(string sn, string reg, string act, string error = "", bool big_xml = false); //запись данных в XML-файл            
            string ServiceXML(string sn, string reg, string act, string status, string error);
            int GetPay(string sn, ref string localnetwork, ref string countlicense, ref string errorfile);
            string GetInfoWebService(string sn, string regcode, ref string result, int id_service);
            string GetKeyXML(string str, string element); //вырезать элемент из строки формата XML
        }
}

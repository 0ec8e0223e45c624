using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Management;
using System.Reflection;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace RenneNix
{
    public class MainClassRenneNix : Numbers
    {
        static NCPIgenerator generator = new NCPIgenerator();
        
        public MainClassRenneNix()
        {
        }

        /// <summary>
        /// Проверка статуса запущенного служебного процесса на компьютере
        /// </summary>
        /// <param name="name_service"></param>
        /// <returns>
        /// -1 - ошибка
        /// 0 - не запущен
        /// 1 - запущен
        /// </returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int CheckStatusService(IntPtr name_service)
        {
            int ret = 0;
            string service_names = Marshal.PtrToStringUni(name_service);
            try
            {
                if (String.IsNullOrEmpty(service_names))
                {
                    //если название службы не задано, проверяем службу Winmgmt
                    ret = WMI.CheckStatusService("Winmgmt");
                    service_names = "Winmgmt";
                }
                else
                {
                    ret = WMI.CheckStatusService(service_names);
                }
            }
            catch (Exception ex)
            {
                generator.LogXML("CheckStatusService: " + service_names, "", "", "Ошибка: " + ex.ToString());
                return -1;
            }
            return ret;
        }
        /// <summary>
        /// ping для проверки доступности Интернета для этого компьютера
        /// </summary>
        /// <param name="pointerStr"></param>
        /// <returns>
        /// 0 - Нет ответа
        /// 1 - Ответ получен
        /// -1 - Ошибка
        /// </returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int PingInternet(IntPtr pointerStr)
        {
            int ret = 0; //значение по умолчанию
            try
            {
                if (NCPIgenerator.PingInternet() == 1)
                {
                    ret = 1; //Интернет доступен
                }
            }
            catch
            {
                return -1;
            }
            return ret;
        }
        /// <summary>
        /// получение имени файла защиты
        /// </summary>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr GetNameFileProtect()
        {
            return Marshal.StringToHGlobalUni(NCPIgenerator.NameFileProtect);
        }
        /// <summary>
        /// Уточнение расшифровки файла защиты встроенным ключом и сохранением результата в память
        /// </summary>
        /// <param name="PtrStrMEM">Расшифрованные данные</param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static bool DecryptFileMemoryMessage(ref IntPtr PtrStrMEM)
        {
            bool fstatus = false;
            try
            {
                CryptoFile cryptoFile = new CryptoFile();
                fstatus = cryptoFile.DecryptFileMemory(NCPIgenerator.NameFileProtect, NCPIgenerator.KeyFileProtect, ref PtrStrMEM);
            }
            catch (Exception ex)
            {
                generator.ErrorsWrite(MethodBase.GetCurrentMethod().Name, "Чтение содержимого из зашифрованного файла " + NCPIgenerator.NameFileProtect + " " + ex.Message);
                fstatus = false;
            }
            return fstatus;
        }
        /// <summary>
        /// Шифование и расшифровка файла защиты
        /// </summary>
        /// <param name="param">0 - расшифровка файла в текст, 1 - шифрование в файл</param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static bool CryptEncryptFile(int param)
        {
            bool fstatus = false;
            IntPtr ptrMEM = Marshal.StringToHGlobalUni("");
            string filename_txt = NCPIgenerator.NameFileProtect + ".txt";
            try
            {
                if (param == 1) //защита
                {
                    fstatus = generator.CryptEncryptFileMemory(ref ptrMEM, true); //шифрование из памяти (обязательно) и сохранение под именем NCPIgenerator.NameFileProtect
                }
                else if (param == 0) //расшифровка
                {
                    fstatus = generator.CryptEncryptFileMemory(ref ptrMEM, false); //расшифровка и извлечение в память
                    try
                    {
                        TrasformString memstr = new TrasformString(ptrMEM); //сохраняем массив символов в строку
                        string str = memstr.Get();

                        if (File.Exists(filename_txt)) { File.Delete(filename_txt); }
                        StreamWriter sw = new StreamWriter(filename_txt, true, UTF8Encoding.UTF8); //если режим сохранения в текст - записываем в файл с именем NCPIgenerator.NameFileProtect + ".txt"
                        sw.Write(str);
                        sw.Close();
                    }
                    catch
                    {
                        generator.ErrorsWrite(MethodBase.GetCurrentMethod().Name, "Ошибка создания расшифрованного файла: " + filename_txt);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = param == 1 ? "Ошибка шифрования файла: " + NCPIgenerator.NameFileProtect : "Ошибка расшифровки файла: " + filename_txt;
                generator.ErrorsWrite(MethodBase.GetCurrentMethod().Name, msg + " " + ex.Message);
                fstatus = false;
            }
            return fstatus;
        }

        /// <summary>
        /// Проверка наличия правильной версии .NET Framework 4.0
        /// </summary>
        /// <param name="pointer_message"></param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int GetFrameworkVersion(ref IntPtr pointer_message)
        {
            int ret = 0; //значение по умоляанию
            string title = "Программная защита LANMERIX";
            string msg = ""; //Сообщение по умолчанию

            try
            {

                if (Environment.Version.Major == 2)
                {
                    ret = 1;
                    msg = "2";
                }
                else if (Environment.Version.Major == 4 && Environment.Version.Revision > 269) //maj=4, revision=17929, build: 30319
                {
                    ret = 2;
                    msg = "4.0";
                }
                else if (Environment.Version.Major == 4 && Environment.Version.Revision > 17000)
                {
                    ret = 3;
                    msg = "4.5";
                }
                msg = "Программа запущена в .NET Framework " + msg;
                pointer_message = Marshal.StringToHGlobalUni(msg);
            }
            catch
            {
                ret = -1;
                MessageBox.Show("Не найден .NET Framework", title);
            }
            return ret;
        }

        /// <summary>
        /// Генерация серийного номера на заданное количество символов
        /// </summary>
        /// <param name="snlen">Длина номера в символах</param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr NCPIsn(int snlen=10)
        {
            try
            {
                pointerStrSerialnumber = Marshal.StringToHGlobalUni(generator.NCPIsn(snlen));
            }
            catch //нет исключения спец. символы в строке системной ошибки для dll
            {
                pointerStrSerialnumber = Marshal.StringToHGlobalUni("?");
            }
            return pointerStrSerialnumber;
        }
        /// <summary>
        /// получения UUID компьютера
        /// </summary>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr Computer_UUID()
        {
            IntPtr ret = Marshal.StringToHGlobalUni(String.Empty);
            try
            {
                ret = Marshal.StringToHGlobalUni(generator.Computer_UUID());
            }
            catch
            {
                ret = Marshal.StringToHGlobalUni("??");
            }
            return ret;
        }
        /// <summary>
        /// получения серийного номера материнской платы
        /// </summary>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr MotherNumber()
        {
            IntPtr ret = Marshal.StringToHGlobalUni(String.Empty);
            try
            {
                ret = Marshal.StringToHGlobalUni(generator.MotherNumber());
            }
            catch
            {
                ret = Marshal.StringToHGlobalUni("??");
            }
            return ret;
        }
        /// <summary>
        /// получения серийного номера первого физического диска
        /// </summary>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr HardNumber()
        {
            IntPtr ret = Marshal.StringToHGlobalUni(String.Empty);
            try
            {
                ret = Marshal.StringToHGlobalUni(generator.HardNumber());
            }
            catch
            {
                ret = Marshal.StringToHGlobalUni("??");
            }
            return ret;
        }

        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr HardNumberFull()
        {
            IntPtr ret = Marshal.StringToHGlobalUni(String.Empty);
            try
            {
                ret = Marshal.StringToHGlobalUni(generator.HardNumberFull());
            }
            catch
            {
                ret = Marshal.StringToHGlobalUni("??");
            }
            return ret;
        }
        /// <summary>
        /// Регистрационный код
        /// </summary>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr NCPIregcode()
        {
            try
            {
                pointerStrRegistrationcode = Marshal.StringToHGlobalUni(generator.NCPIregcode());
            }
            catch
            {
                pointerStrRegistrationcode = Marshal.StringToHGlobalUni("??");
            }
            return pointerStrRegistrationcode;
        }
        /// <summary>
        /// регистрационный код на основе параметров
        /// </summary>
        /// <param name="pointerParam">
        /// параметры платы, диска, компьютера в csv формате
        /// пример: L1dosE800061111;mb3634;MB:1;
        /// пример: L1dosE800061111;mb3634;MB:1;Disk:2EE6–F6C5;MAC:50505000;
        /// пример: L1dosE800061111;mb3634;MB:1;Disk:2EE6–F6C5;MAC:1234567890;VOLUME:FA263F9
        /// </param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr NCPIregcodeGen(IntPtr pointerParam)
        {
            IntPtr ret = Marshal.StringToHGlobalUni(String.Empty);
            string inputstr = Marshal.PtrToStringUni(pointerParam);
            try
            {
                ret = Marshal.StringToHGlobalUni(generator.NCPIregcodeGen(inputstr));
            }
            catch
            {
                ret = Marshal.StringToHGlobalUni("??");
            }
            return ret;
        }
        /// <summary>
        /// Генерация кода активации по серийному номеру
        /// </summary>
        /// <param name="pointerStr"></param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr NCPIactivation(IntPtr pointerStr)
        {
            try
            {
                TrasformString objstr = new TrasformString(pointerStr);
                serialnumber = objstr.Get();

                registrationcode = generator.NCPIregcode();
                activationcode = generator.NCPIactivation(serialnumber,true);
                pointerStrActivationcode = Marshal.StringToHGlobalUni(activationcode); //передаем результат в глобальную строку    
                if (generator.Log) { generator.LogXML(serialnumber, registrationcode, activationcode); } //записать строку лога при необходимости                
            }
            catch
            {
                pointerStrActivationcode = Marshal.StringToHGlobalUni("?");
            }
            return pointerStrActivationcode;
        }
        /// <summary>
        /// Автономная генерация кода активации по регистрационному коду
        /// </summary>
        /// <param name="pointerStr"></param>
        /// <param name="pointerStrReg"></param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr NCPIactivationSNRegLocal(IntPtr pointerStr, IntPtr pointerStrReg, int wf = 0)
        {
            try
            {
                TrasformString objstr = new TrasformString(pointerStr);
                serialnumber = objstr.Get();
                TrasformString objstrreg = new TrasformString(pointerStrReg);
                registrationcode = objstrreg.Get();
                activationcode = generator.NCPIactivationSNReg(serialnumber, registrationcode, wf);
                pointerStrActivationcode = Marshal.StringToHGlobalUni(activationcode); //передаем результат в глобальную строку                    
            }
            catch
            {
                pointerStrActivationcode = Marshal.StringToHGlobalUni("?");
            }
            return pointerStrActivationcode;
        }
        /// <summary>
        /// Генерация кода активации по регистрационному коду с проверкой соответствия серийному номеру
        /// </summary>
        /// <param name="pointerStr"></param>
        /// <param name="pointerStrReg"></param>
        /// <param name="wf">если следует записать в файл CryptFile.CryptForFile()</param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr NCPIactivationSNReg(IntPtr pointerStr, IntPtr pointerStrReg, int wf = 0)
        {
            try
            {
                TrasformString objstr = new TrasformString(pointerStr);
                string sn = objstr.Get();
                TrasformString objstrreg = new TrasformString(pointerStrReg);
                registrationcode = objstrreg.Get();

                if (registrationcode.Contains("NEW_SN")) //меняем серийный номер на новый, если есть в строке признак новго серийного номера
                {
                    int statuscon = 0;
                    string old_serial = String.Empty;
                    string regcode = String.Empty;
                    LotusNotes lotusdata = new LotusNotes();
                    int Error = lotusdata.UpdateSerialNumber(sn, registrationcode);
                    if (Error == 1) //изменение удачное и может присутствовать новый код активации
                    {
                        string[] str = registrationcode.Split(';');
                        old_serial = str[0].Replace("NEW_SN:", "").Trim();
                        regcode = str[1].Replace("REGCODE:", "").Trim();
                        activationcode = lotusdata.ReadBaseLotus_GetCodeactivationBYSerial(old_serial, out statuscon); //получить код активации по серийному                            
                        if (!String.IsNullOrEmpty(activationcode))
                        {
                            pointerStrActivationcode = Marshal.StringToHGlobalUni(activationcode); //передаем результат в глобальную строку     
                            generator.LogXML(old_serial, regcode, "", "Код активации из Lotus для замененного серийного номера: " + activationcode);
                        }
                    }
                    else //изменение неудачное, нет нового кода активации
                    {
                        activationcode = Error.ToString().Trim();
                    }

                    string countlicense = lotusdata.ReadBaseLotus_GetVarPostBYSerial(old_serial, out statuscon); //получить количество лицензий по серийному     
                    activationcode = "ACTIVATIONCODE:" + activationcode + ";COUNTLICENSE:" + countlicense;
                }
                //если на входе регистрационный код = GET_COUNTACTIVATIONS - получить количество активаций
                else if (registrationcode == "GET_COUNTACTIVATIONS") 
                {
                    int countActivations = 0;
                    int status = 0;
                    LotusNotes lotusdata = new LotusNotes();
                    countActivations = lotusdata.ReadBaseLotus_CountActivations(sn, out status); //получить количество активаций по серийному     
                    activationcode = countActivations.ToString().Trim();
                }
                else
                {
                    //если отправлен код регистрации
                    activationcode = generator.NCPIactivationSNReg(sn, registrationcode, wf);
                    LotusNotes lotusdata = new LotusNotes();
                    int Error = 0;
                    string oldactivationcode = lotusdata.ReadBaseLotus_GetCodeactivationBYSerial(sn, out Error);
                    if (!String.IsNullOrEmpty(oldactivationcode))
                    {
                        if (oldactivationcode != activationcode)
                        {
                            generator.LogXML(sn, registrationcode, "", "Попытка активации уже активированного номера с другого компьютера. Код активации сгенерирован: " + activationcode + ". Код активации в Lotus: " + oldactivationcode);
                            activationcode = "-7"; //код активации не подходит на другом компьютере
                        }
                        else
                        {
                            generator.LogXML(sn, registrationcode, activationcode, "Код активации сгенерирован повторно, совпал с кодом активации в Lotus");
                        }
                    }
                    else
                    {
                        generator.LogXML(sn, registrationcode, activationcode, "Код активации сгенерирован как новый");
                    }
                }
                pointerStrActivationcode = Marshal.StringToHGlobalUni(activationcode); //передаем результат в глобальную строку     
            }
            catch
            {
                pointerStrActivationcode = Marshal.StringToHGlobalUni("?");
            }
            return pointerStrActivationcode;
        }
        /// <summary>
        /// Получение информации из WebService, дублирует функции из dll но сетевые: GetPay, GetActivation, GetRegistration,
        /// </summary>
        /// <param name="pointerStrSN"></param>
        /// <param name="pointerStrReg"></param>
        /// <param name="pointerStrResult">путь к файлу</param>
        /// <param name="id_service"></param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr GetInfoWebService(IntPtr pointerStrSN, IntPtr pointerStrReg, ref IntPtr pointerStrResult, int id_service)
        {
            string tmpstr = "";
            IntPtr ret;
            try
            {
                TrasformString objstr = new TrasformString(pointerStrSN);
                serialnumber = objstr.Get();
                TrasformString objstrreg = new TrasformString(pointerStrReg);
                registrationcode = objstrreg.Get();
                tmpstr = Marshal.PtrToStringUni(pointerStrResult);

                ret = Marshal.StringToHGlobalUni(generator.GetInfoWebService(serialnumber, registrationcode, ref tmpstr, id_service));
                pointerStrResult = Marshal.StringToHGlobalUni(tmpstr);
            }
            catch
            {
                ret = Marshal.StringToHGlobalUni("-1");
            }
            return ret;
        }
        /// <summary>
        /// Сравнение типа номера. Если указан неправильно давать ответ.
        /// </summary>
        /// <param name="pointerStr"></param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int NCPIcompareSN(IntPtr pointerStr)
        {
            int ret = 0; //по умолчанию
            try
            {
                TrasformString objstr = new TrasformString(pointerStr);
                serialnumber = objstr.Get();
                ret = generator.NCPIcompareSN(serialnumber);
            }
            catch
            {
                ret = -1;
                generator.ErrorsWrite(MethodBase.GetCurrentMethod().Name, ". Ошибка вызова метода.");
            }
            return ret;
        }
        /// <summary>
        /// Автономное сравнение кодов регистрации и активации с множеством серийных номеров. Если указан неправильно данные давать ответ.
        /// </summary>
        /// <param name="pointerStr"></param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int NCPIcompareSNReg(IntPtr pointerStr, IntPtr pointerStrReg, IntPtr pointerStrAct)
        {
            int ret = 0;
            try
            {
                TrasformString objstr = new TrasformString(pointerStr);
                serialnumber = objstr.Get();
                TrasformString objstrreg = new TrasformString(pointerStrReg);
                string registrationcode = objstrreg.Get();
                TrasformString objstract = new TrasformString(pointerStrAct);
                activationcode = objstract.Get();
                ret = generator.NCPIcompareSNReg(serialnumber, registrationcode, activationcode);
            }
            catch
            {
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Получение серийного номера из памяти
        /// </summary>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr NCPIgetsn2()
        {
            try
            {
                pointerStrSerialnumber = Marshal.StringToHGlobalUni(generator.GetSerialFromMEM(true));
            }
            catch
            {
                pointerStrSerialnumber = Marshal.StringToHGlobalUni("-1");
            }
            return pointerStrSerialnumber;
        }
        /// <summary>
        /// Получение серийного номера из памяти
        /// </summary>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr NCPIgetsn()
        {
            try
            {
                pointerStrSerialnumber = Marshal.StringToHGlobalUni(generator.GetSerialFromMEM());
            }
            catch
            {
                pointerStrSerialnumber = Marshal.StringToHGlobalUni("?");
            }
            return pointerStrSerialnumber;
        }
        /// <summary>
        /// Получение значения заданного параметра по его имени
        /// </summary>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static IntPtr NCPIgetParamFromName(IntPtr pointerStrParam)
        {
            IntPtr ret;
            try
            {
                TrasformString objstr = new TrasformString(pointerStrParam);
                string param_name = objstr.Get();
                ret = Marshal.StringToHGlobalUni(generator.GetParamFromMEM(param_name));
            }
            catch
            {
                ret = Marshal.StringToHGlobalUni("?");
            }
            return ret;
        }
        /// <summary>
        /// Проверка кода активации тек. компьютера по файлу
        /// </summary>
        /// <returns>
        /// 0 - Код активации совпал
        /// 1 - Несовпадение кода активации из файла и настоящего
        /// -1 - Ошибка
        /// 2 - Регистрация не найдена
        /// 3 - Код активации не заполнен
        /// </returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int NCPIactivationResult()
        {
            int ret = 0;
            try
            {
                ret = generator.NCPIactivationResult();
            }
            catch
            {
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Удаление защитного файла
        /// </summary>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static void VALREVIADelFileUser()
        {
            try
            {
                generator.DelFileUser();
            }
            catch (Exception ex)
            {
                generator.LogXML("Ошибка удаления файла", "", "", ex.ToString());
            }
        }
        /// <summary>
        /// Получение данных об оплате
        /// </summary>
        /// <param name="pointerStrSN"></param>
        /// <param name="pointerStrlocalnetwork"></param>
        /// <param name="pointerStrcountlicense"></param>
        /// <param name="errorfile">выходной параметр для передачи имени файла с ошибкой на ноуде</param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int GetPay(IntPtr pointerStrSN, ref IntPtr pointerStrlocalnetwork, ref IntPtr pointerStrcountlicense, ref IntPtr errorfile)
        {
            int ret = 0;
            string localnetwork = "0";
            string countlicense = "0";
            string filenamelog = "";
            try
            {
                TrasformString objstr = new TrasformString(pointerStrSN); //сохраняем массив символов в строку
                serialnumber = objstr.Get();
                ret = generator.GetPay(serialnumber, ref localnetwork, ref countlicense, ref filenamelog);
                pointerStrlocalnetwork = Marshal.StringToHGlobalUni(localnetwork);
                pointerStrcountlicense = Marshal.StringToHGlobalUni(countlicense);
                errorfile = Marshal.StringToHGlobalUni(filenamelog);                
            }
            catch
            {
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Наличие файла в памяти
        /// </summary>
        /// <returns>
        /// 0 - файл существует
        /// 1 - ошибка
        /// </returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int CheckFile_usermem()
        {
            int ret = 0;
            try
            {
               ret = generator.CheckFile_usermem();
            }
            catch
            {
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Наличие файла на диске по переданному имени
        /// </summary>
        /// <param name="pointerStrNameFile"></param>
        /// <returns>
        /// 0 - файл существует
        /// 1 - ошибка
        /// </returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int CheckFile(IntPtr pointerStrNameFile)
        {
            int ret = 0;
            try
            {
                TrasformString objstr = new TrasformString(pointerStrNameFile); //сохраняем массив символов в строку
                string nameFile = objstr.Get();
                ret = generator.CheckFile(nameFile);
            }
            catch
            {
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Создание файла в памяти по параметрам
        /// </summary>
        /// <param name="pointerStr"></param>
        /// <param name="pointerStrReg"></param>
        /// <param name="pointerStrAct"></param>
        /// <param name="pointerStrLocalnetwork"></param>
        /// <param name="pointerStrCountlicense"></param>
        /// <returns>
        /// -1 - ошибка
        /// 1 - файл успешно создан
        /// 2 - ошибка записи
        /// </returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int CreateMEM(IntPtr pointerStr, IntPtr pointerStrReg, IntPtr pointerStrAct, IntPtr pointerStrLocalnetwork, IntPtr pointerStrCountlicense, int countactivations = -1)
        {
            int ret = 0;
            try
            {
                TrasformString objstr = new TrasformString(pointerStr); //сохраняем массив символов в строку
                serialnumber = objstr.Get();
                TrasformString objstr_reg = new TrasformString(pointerStrReg); //сохраняем массив символов в строку
                registrationcode = objstr_reg.Get();
                TrasformString objstr_ac = new TrasformString(pointerStrAct); //сохраняем массив символов в строку
                activationcode = objstr_ac.Get();
                TrasformString objstr_ln = new TrasformString(pointerStrLocalnetwork); //сохраняем массив символов в строку
                string localnetwork = objstr_ln.Get();
                TrasformString objstr_cl = new TrasformString(pointerStrCountlicense); //сохраняем массив символов в строку
                string countlicense = objstr_cl.Get();
                ret = generator.CreateMEM(serialnumber, activationcode, registrationcode, localnetwork, countlicense, countactivations);
            }
            catch
            {
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// Платежные данные по серии номера в Lotus
        /// </summary>
        /// <param name="pointerStrSN"></param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int VALREVIALotusBaseOplataSN(IntPtr pointerStrSN)
        {
            int ret = 0;
            try
            {
                LotusNotes lotusdata = new LotusNotes();
                TrasformString objstr = new TrasformString(pointerStrSN); //сохраняем массив символов в строку
                serialnumber = objstr.Get();
                //если есть в серийном номере строка Get:VarPost только тогда вернуть по серийному номеру сумму за лицензию
                if (serialnumber.Contains("Get:VarPost")) 
                {
                    int status = 0;
                    serialnumber = Regex.Replace(serialnumber, @"[^\d]+", ""); //вырезал все нечисловые символы
                    if (int.TryParse(lotusdata.ReadBaseLotus_GetVarPostBYSerial(serialnumber, out status), out ret) == false)
                    {
                        ret = status;
                    }
                    return ret;
                }
                ret = lotusdata.ReadBaseLotus_klientOplata(serialnumber);
            }
            catch (Exception ex)
            {
                generator.LogXML(serialnumber, "", "", ex.ToString());
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Обновление записи в Lotus по серийному номеру кодом активации тек. компьютера и текущей установки
        /// </summary>
        /// <param name="pointerStrSN"></param>
        /// <param name="pointerStrAct"></param>
        /// <returns>
        /// -1 - Ошибка
        /// 0 - Запись обновлена
        /// 1 - Запись успешно добавлена новой
        /// 2 - Код активации не совпадает, что прислали
        /// 3 - Код активации есть, но совпал с контрольным - ничего не меняем в актуальной записи
        /// 4 - На эту дату в Платеже уже ечть дополнительная запись активации
        /// </returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int VALREVIALotusBaseUpdateSN(IntPtr pointerStrSN, IntPtr pointerStrAct)
        {
            int ret = 0;
            try
            {
                LotusNotes lotusdata = new LotusNotes();
                TrasformString objstr = new TrasformString(pointerStrSN); //сохраняем массив символов в строку
                serialnumber = objstr.Get();
                TrasformString objstr_act = new TrasformString(pointerStrAct); //сохраняем массив символов в строку
                activationcode = objstr_act.Get();
                ret = lotusdata.UpdateSerialNumber(serialnumber, activationcode);
            }
            catch (Exception ex)
            {
                generator.LogXML(serialnumber, "", "", ex.ToString());
                ret = -1;
            }
            return ret;
        }
        /// <summary>
        /// Получение количества активаций по серийному номеру в Lotus
        /// </summary>
        /// <param name="pointerStrSN"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static int VALREVIALotusBaseCountActivations(IntPtr pointerStrSN, out int error)
        {
            string sn = "";
            int ret = 0;
            error = 0;
            try
            {
                LotusNotes lotusdata = new LotusNotes();
                TrasformString objstr = new TrasformString(pointerStrSN); //сохраняем массив символов в строку
                sn = objstr.Get();                
                ret = lotusdata.ReadBaseLotus_CountActivations(sn, out error);
            }
            catch (Exception ex)
            {
                generator.LogXML(sn, "", "", ex.ToString());
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// Проверка наличия нужной версии .NET
        /// </summary>
        /// <param name="verframework"></param>
        /// <returns></returns>
        [global::System.Reflection.Obfuscation(Feature = "DllExport")]
        public static bool SeekFramework(out string verframework)
        {
            bool fstatus = false;
            if (generator.framework == false)
            {
                fstatus = false;
                verframework = "Framework ?";
                return fstatus;                
            }
            else
            {
                fstatus = true;
                verframework = generator.verframework;
            }
            return fstatus;
        }
    }
    /// <summary>
    /// Класс для сбора тестовых параметров и создания файла строкового представления этих параетров
    /// </summary>
    internal class FileUserMEM : keys
    {
        /// <summary>
        /// путь к файлу на текущем компьютере
        /// вести расчет всегда только на текущем хосте
        /// </summary>
        string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, NCPIgenerator.NameFileProtect);

        public Dictionary<string, string> List = new Dictionary<string, string>(); //список переменных и их значений
        private string GetValueKey(string key)
        {
            string val = "";
            if (List.TryGetValue(key, out val))
            {
                return val;
            }
            else
            {
                val = "";
                return val;
            }
        }
        //создает файл с именем NCPIgenerator.NameFileProtect на основании заполненного списка List
        public int CreateFileUserMEM()
        {
            //если файла нет - создать его
            if (!File.Exists(file))
            {
                //запись параметров в файл
                keys lstfile = new keys();
                lstfile.serial = GetValueKey("serial");
                lstfile.regcode = GetValueKey("regcode");
                lstfile.activationcode = GetValueKey("activationcode");
                lstfile.pay = GetValueKey("pay");
                lstfile.localnetwork = GetValueKey("localnetwork");
                lstfile.countlicense = GetValueKey("countlicense");
                lstfile.countactivations = GetValueKey("countactivations");
                lstfile.algoritm = GetValueKey("algoritm");
                lstfile.rezerv1 = GetValueKey("rezerv1");
                lstfile.rezerv2 = GetValueKey("rezerv2");
                lstfile.rezerv3 = GetValueKey("rezerv3");

                using (Stream stream = new FileStream(file, FileMode.Create))
                {
                    var serializer = new XmlSerializer(typeof(keys));
                    serializer.Serialize(stream, lstfile);
                }
                return 1; //файл создан
            }
            return 2; //файл существует
        }
    }
}

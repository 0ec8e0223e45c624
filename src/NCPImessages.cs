/*
 * Holds a table of numbered Russian messages for users and logs, which other classes inherit, and
 * looks messages up by number. The table is filled in the constructor, so each instance of a
 * derived class such as CryptoFile or LotusNotes builds its own copy when constructed. Ids fall
 * into bands: single digits for the activation program, the 2000s for general errors, the 3000s
 * for database lookup results, and the 4000s for the Notes database.
 */
namespace RenneNix {
    using System.Collections.Generic;

     /// <summary>
     /// Used as a base class, so derived classes call GetMessage with ids from this table.
     /// </summary>
     public class NCPImessages {

         /// <summary>
         /// Keyed by message id. The field is protected, so derived classes can read or extend the
         /// table directly.
         /// </summary>
         protected Dictionary<int, string> List = new Dictionary<int, string>();

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so repeating an id in Messages makes every
        /// derived constructor throw.
        /// </summary>
        public NCPImessages(){ Messages(); }

        /// <summary>
        /// Get all messages
        /// </summary>
        private void Messages() {
            //Windom program
            List.Add(1, "Код активации правильный ");
            List.Add(2, "Код активации не совпадает ");
            List.Add(3, "Программа активирована!");
            List.Add(4, "Комплект оплачен. Серийный номер правильный!");
            List.Add(5, "Комплект не оплачен. Проверьте серийный номер!");
            List.Add(6, "");
            List.Add(7, "Ошибка проверки активации программы: ");

            //Errors
            List.Add(2000, "Ошибка");
            List.Add(2001, "На вашем компьютере не установлен Framework");
            List.Add(2002, "Программа не оплачена!");
            List.Add(2003, "Ошибка генерации SN: ");
            List.Add(2004, "Ошибка получения данных MotherBoard: ");
            List.Add(2005, "Ошибка получения данных HDD: ");
            List.Add(2006, "Ошибка получения данных MAC: ");
            List.Add(2007, "Ошибка генерации кода регистрации: ");
            List.Add(2008, "Ошибка генерации кода активации: ");
            List.Add(2009, "Ошибка шифрования: ");
            List.Add(2010, "Ошибка проверки кода активации ");
            List.Add(2011, "Доступ к каталогу запрещен. Обратитесь к системному администратору.");
            List.Add(2012, "Нет данных об оплате программы");
            List.Add(2013, "Ошибка создания файла: "); 
            List.Add(2014, "Ошибка файла защиты: ");
            List.Add(2015, "Ошибка чтения файла защиты");
            List.Add(2016, "Ошибка CryptEncryptFile: ");
            List.Add(2017, "Ошибка создания файла Log.txt: ");
            List.Add(2018, "Ошибка создания файла log: ");
            List.Add(2019, "Файл не найден: ");
            List.Add(2020, "Файл уже был зашифрован раньше");
            List.Add(2021, "Ошибка Encrypt: ");
            List.Add(2022, "Файл уже был расшифрован раньше");
            List.Add(2023, "Ошибка Decrypt: ");
            List.Add(2024, "Ошибка проверки оплаты: ");
            List.Add(2025, "Ошибка проверки наличия файлов в: ");

            List.Add(3000, "Серийный номер найден, нет оплаты");
            List.Add(3001, "Серийный номер найден, оплачен");
            List.Add(3002, "Таблица клиентов не найдена в БД");
            List.Add(3003, "БД не найдена или ошибочный ini-файл БД");
            List.Add(3004, "Ошибка работы igl_bd.dll");
            List.Add(3005, "Серийный номер не найден в базе");
            //lotus notes
            List.Add(4000, "Ошибка доступа к базе Lotus Notes. Сервер: ");
            List.Add(4001, "Нет данных в базе Lotus Notes. Сервер: ");
            List.Add(4002, "Информация для серийного номера удалена");
            List.Add(4003, "Сохранен код активации на сервере Lotus Notes Domino: ");
            List.Add(4004, "Ошибка сохранения данных в Lotus Notes: ");
            List.Add(4005, "Серийный номер не найден в Lotus Notes: ");
        }

        /// <summary>
        /// Получаем сообщение по имени
        /// </summary>
        /// <param name="idmessage">Ид-ор сообщения</param>
        /// <returns>Замещенное сообщение</returns>
        public string GetMessage(int idmessage) {
            string messages = "";
            try {
                // For an unknown id, TryGetValue sets messages to null, so the method returns null
                // rather than an empty string. Callers that concatenate, as in GetMessage(2019) +
                // FileMEM, still get the other operand, because string concatenation treats null
                // as empty.
                if (this.List.TryGetValue(idmessage, out messages)) {
                    return messages;
                }
            } catch {
                messages = "";
            }
            return messages;
        }
    }
}

/*
 * Looks up kit documents in a Notes database by serial number and reads or updates their
 * paid-until date, activation count, activation code and usage type. Every public method follows
 * the same path: initialize a NotesSession with the configured password, open the database,
 * require one named view, then run a formula search on form, NomKlutch and ModelKlutch and work on
 * the first hit. Server, database and password are loaded once in the constructor and shared by
 * all calls. Outcomes are reported as negative codes, either returned or set through an out
 * parameter.
 */
namespace RenneNix {
    using Domino;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Обработка данных базы Lotus Notes Domino
    /// </summary>
    public class LotusNotes : NCPImessages {

        /// <summary>
        /// Server, database name and session password are set once from ConfigWebService in the
        /// constructor and read by every lookup.
        /// </summary>
        private string serverNotes { get; set; }
        private string baseNotes { get; set; }
        private string passwordNotes { get; set; }

        public LotusNotes() {
            ConfigWebService config = new ConfigWebService(false);
            this.serverNotes = config.serverNotes;
            this.baseNotes = config.baseNotes;
            this.passwordNotes = config.passwordNotes;
        }

        /// <summary>
        /// Экранирование текста для формулы поиска Lotus Notes
        /// </summary>
        /// <param name="value">Текст</param>
        /// <returns>Экранированный текст</returns>
        private static string EscapeFormulaText(string value) {
            // Null becomes an empty string, so the search then looks for an empty NomKlutch
            // instead of throwing.
            if (value == null) { return string.Empty; }
            // Backslashes must be doubled before quotes are escaped, or the backslash added before
            // each quote would be doubled as well. For example, a"b\c becomes a\"b\\c, which stays
            // inside its quoted formula literal.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Get client info from bd Lotus Notes
        /// </summary>
        /// <param name="sn">Serial number</param>
        /// <returns> sn info client (if exist sucess)</returns>
        public int ReadBaseLotus_klientOplata(string sn) {
            // Result codes: 1 means paid through a date not yet passed; 0 means expired or an
            // unreadable date; -1 an unexpected error; -2 a session or database failure; -3 a
            // missing view; -4 an empty serial, no match, or a model other than soft.
            int res = 0;

            if (String.IsNullOrEmpty(sn)) { return -4; }

            NotesSession notesSession;

            NCPIgenerator generator;
            NotesDatabase db;
            int tryn;
            try {
                notesSession = new NotesSession();
                generator = new NCPIgenerator();
                //получаем пароль
                try {
                    // A failed Initialize is logged with message 4000 and reported as -2, the same
                    // code as an unreachable database.
                    notesSession.Initialize(this.passwordNotes);
                } catch (Exception e) {
                    notesSession = null;
                    generator.LogXML(sn, "", "", GetMessage(4000) + this.serverNotes + ". База: " + this.baseNotes + ". " + e.ToString(), false);
                    return -2;
                }

                //Получить доступ к базе
                db = null;
                // The database open is tried up to three times with no pause between attempts,
                // stopping at the first non-null database.
                for (tryn = 0; tryn < 3; tryn++) {
                    db = notesSession.GetDatabase(this.serverNotes, this.baseNotes, false);
                    if (db != null) { break; }
                }
                if (db == null) {
                    notesSession = null;
                    generator.LogXML(sn, "", "", GetMessage(4001) + this.serverNotes + ". База: " + this.baseNotes, false);
                    return -2;
                }
                // Only the view's existence is checked; the search itself runs over the whole
                // database.
                if (db.GetView("Пользователи\\Все комплекты по FENRITIA") == null) {
                    notesSession = null;
                    generator.LogXML(sn, "", "", "Комплект не найден: " + sn, false);
                    return -3;
                }
                // From here on, sn holds the quoted and escaped form, so later log entries show it
                // with quotes.
                sn = "\"" + EscapeFormulaText(sn) + "\"";
                // All three conditions must match: the form, the exact serial, and model soft.
                String sql = "Form = \"Комплект\"" + " & NomKlutch = " + sn + " & ModelKlutch = \"soft\"";

                // A maximum of 0 means no limit on matches. Only the first matching document is
                // used, even when several share a serial number.
                NotesDocumentCollection result = db.Search(sql, null, 0);
                NotesDocument doc = result.GetFirstDocument();
            
                // The count is checked before doc is touched, because doc has nothing to read when
                // the search matched nothing.
                if (result.Count < 1) {
                    notesSession = null;
                    generator.LogXML(sn, "", "", GetMessage(4005) + sn + ". Сервер: " + this.serverNotes + ". База: " + this.baseNotes, false);
                    return -4;
                }

                //Для теста устанавливаемМы обязательный стиль установки на клиента.
                if (((object[])doc.GetItemValue("ModelKlutch"))[0].ToString().Trim() != "soft") { 
                    // GetItemValue yields an array of item values; only the first value is
                    // compared, after trimming. A mismatch returns -4 without a log entry.
                    return -4; 
                }

                // The culture change stays on the calling thread after the method returns. The
                // date parse below uses InvariantCulture, so it does not depend on this setting.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");

                // The patterns cover dot-separated day, month and year with one- or two-digit day
                // and month, a two- or four-digit year, and an optional time. TryParseExact tries
                // each pattern in turn.
                var formats = new string[] { 
                    "dd.MM.yyyy H:mm:ss", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm", "dd.MM.yyyy",
                    "dd.M.yyyy", "d.M.yyyy", "d.MM.yyyy",
                    "dd.MM.yy", "dd.M.yy", "d.M.yy", "d.MM.yy" };

                //Срок оплаты
                DateTime timeOpl;
                // The first value of the PoslDataObn_1 item is taken as the paid-until date.
                if (DateTime.TryParseExact(((object[])doc.GetItemValue("PoslDataObn_1"))[0].ToString(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out timeOpl)) { 


                    // A date without a time parses to midnight, so a paid-until day stored as
                    // dd.MM.yyyy already counts as expired during that same day.
                    if (DateTime.Now <= timeOpl) {
                        res = 1; //Если все ок
                        string CodeActiv = ((object[])doc.GetItemValue("KodAktiv"))[0].ToString();
                    } else {
                        res = 0; // Акция закончилась
                    }
                } else { 
                    res = 0; // Акция закончилась
                }

                
                db = null;
                doc = null;
                notesSession = null;

            } catch (Exception e) {
                // Any exception, including a missing item that makes the index fail, ends as -1
                // and is logged with message 2000.
                res = -1;
                NCPIgenerator generatorErr = new NCPIgenerator();
                generatorErr.LogXML(sn, "", "", GetMessage(2000) + ": " + e.ToString(), false);
            }

            return res;
        }

        /// <summary>
        /// Update sn activationcode
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="ActivationCode"></param>
        /// <returns></returns>
        public int UpdateSerialNumber(string sn, string ActivationCode) {
            // Result codes: 1 saved; 0 not saved; -1 exception; -2 no database; -3 missing view;
            // -4 serial not found; -7 serial already activated with a different code.
            int res = 0;
            NCPIgenerator generator = new NCPIgenerator();
            NotesSession notesSession;
            NotesDatabase db;
            int tryn;
            try {
                // Unlike the read methods, a failed Initialize is not caught separately, so it
                // ends as -1 in the outer catch.
                notesSession = new NotesSession();

                //получаем пароль
                notesSession.Initialize(this.passwordNotes);

                //Получить доступ к базе
                db = null;
                for (tryn = 0; tryn < 3; tryn++) {
                    db = notesSession.GetDatabase(this.serverNotes, this.baseNotes, false);
                    if (db != null) { break; }
                }
                if (db == null) {
                    return -2;
                }
                if (db.GetView("Пользователи\\Все комплекты по FENRITIA") == null) {
                    return -3;
                }

                string sql = "Form = \"Комплект\"" + " & NomKlutch = \"" + EscapeFormulaText(sn) + "\"" + " & ModelKlutch = \"soft\"";
                NotesDocumentCollection result = db.Search(sql, null, 0);
                NotesDocument doc = result.GetFirstDocument();
                // One timestamp is used for every date item written by this call, so the kit and
                // its monitoring cards carry the same time.
                DateTime dateLocale = DateTime.Now;
                int NumberActivation = 0;
                if (result.Count > 0) {
                    
                    //Запись в базу информации о количестве активаций и кода активации
                    string DataBaseNumber = ((object[])doc.GetItemValue("KolAktiv"))[0].ToString();
                    // The stored count goes up by one. An empty value or "0" gives 1, "2" gives 3,
                    // and a non-numeric value restarts at 1.
                    if (string.IsNullOrEmpty(DataBaseNumber)) { DataBaseNumber = "0"; }
                    if (Int32.TryParse(DataBaseNumber, out NumberActivation)) {
                        NumberActivation += 1;
                    } else {
                        NumberActivation = 1;
                    }
        
                    DataBaseNumber = NumberActivation.ToString();
                    //сохранение
                    //запись в базу содержимого
                    string verAct = ((object[])doc.GetItemValue("KodAktiv"))[0].ToString();

                    // A code containing NEW_SN is a key replacement request of the form
                    // NEW_SN:x;REGCODE:y;REGCODE_NEW:z. With fewer than three parts, the array
                    // indexing throws and the call returns -1.
                    if (ActivationCode.Contains("NEW_SN")) {
                        //замена ключа защиты
                        string[] array = ActivationCode.Split(';');
                        string new_sn = array[0].Replace("NEW_SN:", "").Trim();
                        string regcode = array[1].Replace("REGCODE:", "").Trim();
                        string regcode_new = array[2].Replace("REGCODE_NEW:", "").Trim();

                        // The expected old code is regenerated from the old serial and
                        // registration code and compared with the stored code. ActivationCode is
                        // replaced by the code generated for the new serial.
                        string actCodeNew = generator.NCPIactivationSNReg(sn, regcode, 0);
                        ActivationCode = generator.NCPIactivationSNReg(new_sn, regcode_new, 0);

                        // This check applies only when the kit was activated before (count now
                        // above 1) and a code is stored. A first activation, or an empty KodAktiv,
                        // always proceeds.
                        if ((NumberActivation > 1) && (verAct != actCodeNew) && (!string.IsNullOrEmpty(verAct))) {
                            notesSession = null;
                            db = null;
                            doc = null;
                            generator.LogXML(sn, "", "", "Серийный номер был активирован раньше другим кодом!", false);
                            return -7;
                        }

                        //Сохранение карточки мониторинга
                        NotesDocument monitoringDocument = db.CreateDocument();

                        //Копирование данных комплекта в карточку мониторинга
                        doc.CopyAllItems(monitoringDocument, true);
                        // The copy keeps every item of the kit as it was before the replacement
                        // and is saved as a separate monitoring card.
                        monitoringDocument.ReplaceItemValue("Form", "Карточка мониторинга");
                        monitoringDocument.Save(true, false, false);
                        monitoringDocument = null;
                        //Замена на другой код
                        doc.ReplaceItemValue("ModelKlutch", "soft");
                        // Both serial fields move to the new serial, so a search by the old serial
                        // no longer finds this kit.
                        doc.ReplaceItemValue("NomKlutch_1", new_sn);
                        doc.ReplaceItemValue("NomKlutch", new_sn);
                        doc.ReplaceItemValue("DatAktiv", dateLocale);
                        doc.ReplaceItemValue("KolAktiv", DataBaseNumber);

                        // KodAktiv is rewritten only when it differs, leaving an unchanged code as
                        // it is.
                        if (verAct != ActivationCode) {
                            doc.ReplaceItemValue("KodAktiv", ActivationCode);
                        }

                        

                        // If the kit save fails, res stays 0 and no second card or log entry is
                        // written.
                        if (doc.Save(true, false, false)) {
                            //"NomKlutch" Серийный номер ключа защит
                            string shortNameAbon = string.Empty;
                            string KodKlient = string.Empty;
                            string versionSoft = string.Empty;
                            // Each item read is guarded separately, so a missing item only leaves
                            // that field empty in the card.
                            try {
                                shortNameAbon = ((object[])doc.GetItemValue("ShotName"))[0].ToString();
                            } catch {  }
                            try {
                                KodKlient = ((object[])doc.GetItemValue("KodKlient"))[0].ToString();
                            } catch {  }
                            try {
                                versionSoft = ((object[])doc.GetItemValue("ModelKlutch"))[0].ToString();
                            } catch {}

                            //Сохранение карточки мониторинга
                            NotesDocument monitoringDocumentNew = db.CreateDocument();
                            try
                            {
                                monitoringDocumentNew.ReplaceItemValue("Form", "Карточка мониторинга");
                                monitoringDocumentNew.ReplaceItemValue("ShotName", shortNameAbon);
                                monitoringDocumentNew.ReplaceItemValue("KodKlient", KodKlient);
                                monitoringDocumentNew.ReplaceItemValue("NomKlutch", new_sn);
                                monitoringDocumentNew.ReplaceItemValue("Sense", "Замена ключа защиты: " + versionSoft);
                                monitoringDocumentNew.ReplaceItemValue("Mon", "да");
                                monitoringDocumentNew.ReplaceItemValue("Dat", dateLocale);
                                monitoringDocumentNew.ReplaceItemValue("Data", dateLocale);
                                monitoringDocumentNew.ReplaceItemValue("Ispoln", "Программа NCPIactivatorManager");
                                monitoringDocumentNew.ReplaceItemValue("Inf", "Старый ключ: " + sn + " Новый ключ: " + new_sn + "." + System.Environment.NewLine + "Старый код активации: " + verAct + "." + System.Environment.NewLine + "Новый код активации: " + ActivationCode + "." + System.Environment.NewLine + "Код регистрации: " + regcode_new);
                                monitoringDocumentNew.ReplaceItemValue("Data_1", dateLocale);
                                monitoringDocumentNew.ReplaceItemValue("Data_2", dateLocale);
                                // MakeResponse links the new card to the kit document as its
                                // response.
                                monitoringDocumentNew.MakeResponse(doc);

                                if (monitoringDocumentNew.Save(true, false, false))
                                {
                                    res = 1;
                                }
                                else
                                {
                                    res = 0;
                                }
                            } catch {
                                // A failure while filling or saving the card is only logged. The
                                // kit has already been saved with the new serial, yet res stays 0.
                                generator.LogXML(sn, "", "", "Ошибка сохранения мониторинга. Замена серийного номера: " + sn + ". Новый серийный номер: " + new_sn + ". Код регистрации: " + regcode + ". Код активации: " + ActivationCode, false);
                            }
                            monitoringDocumentNew = null;
                            // This is logged whenever the kit save succeeded, whether or not the
                            // card was saved.
                            generator.LogXML(sn, "", "", "Замена серийного номера: " + sn + ". Новый серийный номер: " + new_sn + ". Код регистрации: " + regcode + ". Код активации: " + ActivationCode, false);
                        }
                    } else {
                        //Регистрация новой версии
                        
                        if ((NumberActivation > 1) && (verAct != ActivationCode) && (!string.IsNullOrEmpty(verAct))) {
                            // In the normal branch, the incoming code is compared directly with
                            // the stored code.
                            generator.LogXML(sn, "", "", "Серийный номер был активирован раньше другим кодом!", false);
                            return -7;
                        }

                        doc.ReplaceItemValue("DatAktiv", dateLocale);
                        doc.ReplaceItemValue("KolAktiv", DataBaseNumber);
                        if (verAct != ActivationCode) {
                            doc.ReplaceItemValue("KodAktiv", ActivationCode); //Сохранение полученного кода активации
                        }
                        if (doc.Save(true, false, false)) {
                            res = 1;
                        } else {
                            res = 0;
                        }
                        // This is logged with message 4003 whether or not the save succeeded.
                        generator.LogXML(sn, "", "", GetMessage(4003) + ActivationCode, false);
                    }
                } else {
                    // No kit matched the serial.
                    res = -4;
                }
                db = null;
                doc = null;
                notesSession = null;
            } catch (Exception e) {
                res = -1;
                generator.LogXML(sn, "", "", GetMessage(4004) + e.ToString(), false);
            }

            return res;
        }

        /// <summary>
        /// Get count activations sn 
        /// </summary>
        /// <param name="sn">Serial number</param>
        /// <param name="error">Ошибка активации: 0-Все ОК, -1 Программные ошибки, -2 - Нет соединения с сервером, -3- База не найдена</param>
        /// <returns></returns>
        public int ReadBaseLotus_CountActivations(string sn, out int error) {
            // Returns the stored activation count. error is set to 0, -1 (session or unexpected
            // failure), -2, -3 or -4 (no match). An empty serial returns 0 with error 0.
            int result = 0;
            error = 0;

            if (String.IsNullOrEmpty(sn)) { return result; }

            NotesSession notesSession;
            NotesDatabase db;
            int tryn;
            try {
                notesSession = new NotesSession();
                //получаем пароль
                try {
                    notesSession.Initialize(passwordNotes);
                } catch {
                    notesSession = null;
                    error = -1;
                    return result;
                }

                //Получить доступ к базе
                db = null;
                for (tryn = 0; tryn < 3; tryn++) {
                    db = notesSession.GetDatabase(this.serverNotes, this.baseNotes, false);
                    if (db != null) { break; }
                }
                if (db == null) {
                    notesSession = null;
                    error = -2;
                    return result;
                }
                if (db.GetView("Пользователи\\Все комплекты по FENRITIA") == null) {
                    notesSession = null;
                    error = -3;
                    return result;
                }
                sn = "\"" + EscapeFormulaText(sn) + "\"";
                String sql = "Form = \"Комплект\"" + " & NomKlutch = " + sn + " & ModelKlutch = \"soft\"";
                NotesDocumentCollection lresult = db.Search(sql, null, 0);
                NotesDocument doc = lresult.GetFirstDocument();

                if (lresult.Count < 1) {
                    notesSession = null;
                    error = -4;
                    return result;
                }

                //Для теста устанавливаемМы обязательный стиль установки на клиента.
                if (((object[])doc.GetItemValue("ModelKlutch"))[0].ToString().Trim() != "soft") {
                    return -4;
                }

                // An empty count is read as 0. A non-numeric count also ends as 0, because
                // TryParse sets result to 0 on failure.
                string resultCount = ((object[])doc.GetItemValue("KolAktiv"))[0].ToString();
                if (string.IsNullOrEmpty(resultCount)) { resultCount = "0"; }
                int.TryParse(resultCount, out result);

                db = null;
                doc = null;
                notesSession = null;
            } catch {
                error = -1;
            }
            return result;
        }

        /// <summary>
        /// Get code activation by serial number
        /// </summary>
        /// <param name="sn">serial number</param>
        /// <param name="error"></param>
        /// <returns></returns>
        public string ReadBaseLotus_GetCodeactivationBYSerial(string sn, out int error) {
            // Returns the stored KodAktiv text, or an empty string when the serial is empty,
            // nothing matched or a step failed. The reason goes into error, using the same codes
            // as ReadBaseLotus_CountActivations.
            string result = "";
            error = 0;

            if (String.IsNullOrEmpty(sn)) { return result; }

            NotesSession notesSession;
            NotesDatabase db;
            int tryn;
            try {
                notesSession = new NotesSession();
                //получаем пароль
                try {
                    notesSession.Initialize(passwordNotes);
                } catch {
                    notesSession = null;
                    error = -1;
                    return result;
                }

                //Получить доступ к базе
                db = null;
                for (tryn = 0; tryn < 3; tryn++) {
                    db = notesSession.GetDatabase(this.serverNotes, this.baseNotes, false);
                    if (db != null) { break; }
                }
                if (db == null) {
                    notesSession = null;
                    error = -2;
                    return result;
                }
                if (db.GetView("Пользователи\\Все комплекты по FENRITIA") == null) {
                    notesSession = null;
                    error = -3;
                    return result;
                }
                sn = "\"" + EscapeFormulaText(sn) + "\"";
                String sql = "Form = \"Комплект\"" + " & NomKlutch = " + sn + " & ModelKlutch = \"soft\"";
                NotesDocumentCollection lresult = db.Search(sql, null, 0);
                NotesDocument doc = lresult.GetFirstDocument();

                if (lresult.Count < 1) {
                    notesSession = null;
                    error = -4;
                    return result;
                }

                //Для теста устанавливаемМы обязательный стиль установки на клиента.
                if (((object[])doc.GetItemValue("ModelKlutch"))[0].ToString().Trim() != "soft") {
                    return result;
                }

                // Only the first value of the KodAktiv item is returned.
                result = ((object[])doc.GetItemValue("KodAktiv"))[0].ToString();

                db = null;
                doc = null;
                notesSession = null;
            } catch {
                error = -1;
            }

            return result;
        }

        /// <summary>
        /// Get info about type of use program by sn
        /// </summary>
        /// <param name="sn">serial number</param>
        /// <param name="error"></param>
        /// <returns></returns>
        public string ReadBaseLotus_GetVarPostBYSerial(string sn, out int error) {
            // The default "0" is returned when the serial is empty, a step fails, or the usage
            // text names neither type.
            string result = "0";
            error = 0;

            if (String.IsNullOrEmpty(sn)) { return result; }

            NotesSession notesSession;
            NotesDatabase db;
            int tryn;
            try {
                notesSession = new NotesSession();
                //получаем пароль
                try {
                    notesSession.Initialize(passwordNotes);
                } catch {
                    notesSession = null;
                    error = -1;
                    return result;
                }

                //Получить доступ к базе
                db = null;
                for (tryn = 0; tryn < 3; tryn++) {
                    db = notesSession.GetDatabase(this.serverNotes, this.baseNotes, false);
                    if (db != null) { break; }
                }
                if (db == null) {
                    notesSession = null;
                    error = -2;
                    return result;
                }
                if (db.GetView("Пользователи\\Все комплекты по FENRITIA") == null) {
                    notesSession = null;
                    error = -3;
                    return result;
                }
                sn = "\"" + EscapeFormulaText(sn) + "\"";
                String sql = "Form = \"Комплект\"" + " & NomKlutch = " + sn + " & ModelKlutch = \"soft\"";
                NotesDocumentCollection lresult = db.Search(sql, null, 0);
                NotesDocument doc = lresult.GetFirstDocument();

                if (lresult.Count < 1) {
                    notesSession = null;
                    error = -4;
                    return result;
                }

                //Для теста устанавливаемМы обязательный стиль установки на клиента.
                if (((object[])doc.GetItemValue("ModelKlutch"))[0].ToString().Trim() != "soft") {
                    return result;
                }

                string resultString = ((object[])doc.GetItemValue("VarPost"))[0].ToString();
                // "локальный" is tested first, so text containing both words gives "1".
                if (resultString.Contains("локальный")) {
                    result = "1";
                } else if (resultString.Contains("сетевой")) {
                    // Every run of non-digits is removed and the remaining digits are joined. For
                    // example, "сетевой 5" gives "5", while text with no digits gives an empty
                    // string.
                    result = Regex.Replace(resultString, @"[^\d]+", "");
                    // The "сетевой свыше" form adds one, so "сетевой свыше 10" gives "11". When
                    // the digits do not parse, the stripped text is returned unchanged.
                    if (resultString.Contains("сетевой свыше")) {
                        int value = 0;
                        if (int.TryParse(result, out value)) {
                            value += 1;
                            result = value.ToString();
                        }
                    }
                }

                db = null;
                doc = null;
                notesSession = null;
            } catch {
                error = -1;
            }

            return result;
        }
    }
}

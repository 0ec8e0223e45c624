// Заглушка (stand-in) Lotus Notes Domino: не настоящий Interop.Domino.
// База - XML-файл с видами и документами, элементы хранятся текстом:
// <database><view name="..."/><document unid="..."><item name="Form">Комплект</item></document></database>
namespace Domino {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    /// <summary>
    /// Сеанс Notes
    /// </summary>
    public class NotesSession {
        /// <summary>
        /// Вход: заглушка не проверяет пароль
        /// </summary>
        public void Initialize(string password) {
        }

        /// <summary>
        /// Открыть базу: файл XML по имени базы (относительно каталога программы), null если его нет
        /// </summary>
        public NotesDatabase GetDatabase(string server, string dbfile, bool createOnFail) {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dbfile ?? "");
            if (!File.Exists(path)) { return null; }
            return new NotesDatabase(path);
        }
    }

    /// <summary>
    /// База Notes в XML-файле
    /// </summary>
    public class NotesDatabase {
        private readonly string path;
        internal readonly XDocument xml;

        internal NotesDatabase(string path) {
            this.path = path;
            this.xml = XDocument.Load(path);
        }

        internal void Write() {
            xml.Save(path);
        }

        public NotesView GetView(string name) {
            return xml.Root.Elements("view").Any(v => (string)v.Attribute("name") == name) ? new NotesView() : null;
        }

        public NotesDocument CreateDocument() {
            return new NotesDocument(this, new XElement("document", new XAttribute("unid", Guid.NewGuid().ToString("N").ToUpper())));
        }

        /// <summary>
        /// Поиск по формуле вида Item = "value" &amp; Item = "value"
        /// </summary>
        public NotesDocumentCollection Search(string formula, object since, int maxDocs) {
            var terms = Regex.Matches(formula, @"(\w+)\s*=\s*""((?:[^""\\]|\\.)*)""(?:\s*&\s*|\s*$)").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(m.Groups[1].Value, Regex.Replace(m.Groups[2].Value, @"\\(.)", "$1"))).ToList();
            var docs = xml.Root.Elements("document").Select(e => new NotesDocument(this, e))
                .Where(d => terms.All(t => d.Text(t.Key) == t.Value));
            return new NotesDocumentCollection(docs.ToList());
        }
    }

    /// <summary>
    /// Вид базы
    /// </summary>
    public class NotesView {
    }

    /// <summary>
    /// Набор найденных документов
    /// </summary>
    public class NotesDocumentCollection {
        private readonly List<NotesDocument> docs;

        internal NotesDocumentCollection(List<NotesDocument> docs) {
            this.docs = docs;
        }

        public int Count { get { return docs.Count; } }

        public NotesDocument GetFirstDocument() {
            return docs.FirstOrDefault();
        }
    }

    /// <summary>
    /// Документ базы
    /// </summary>
    public class NotesDocument {
        private readonly NotesDatabase db;
        private readonly XElement element;

        internal NotesDocument(NotesDatabase db, XElement element) {
            this.db = db;
            this.element = element;
        }

        internal string Text(string name) {
            XElement item = element.Elements("item").FirstOrDefault(i => (string)i.Attribute("name") == name);
            return item == null ? "" : item.Value;
        }

        /// <summary>
        /// Значение элемента: object[] из одного текста, пустой текст для отсутствующего элемента
        /// </summary>
        public object GetItemValue(string name) {
            return new object[] { Text(name) };
        }

        /// <summary>
        /// Заменить элемент; дата хранится текстом dd.MM.yyyy HH:mm:ss
        /// </summary>
        public object ReplaceItemValue(string name, object value) {
            string text = value is DateTime ? ((DateTime)value).ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            XElement item = element.Elements("item").FirstOrDefault(i => (string)i.Attribute("name") == name);
            if (item == null) {
                element.Add(new XElement("item", new XAttribute("name", name), text));
            } else {
                item.Value = text;
            }
            return value;
        }

        public void CopyAllItems(NotesDocument target, bool replace) {
            foreach (XElement item in element.Elements("item")) {
                if (replace || target.Text((string)item.Attribute("name")) == "") {
                    target.ReplaceItemValue((string)item.Attribute("name"), item.Value);
                }
            }
        }

        /// <summary>
        /// Сделать документ ответом на другой ($REF - его unid)
        /// </summary>
        public void MakeResponse(NotesDocument parent) {
            ReplaceItemValue("$REF", (string)parent.element.Attribute("unid"));
        }

        public bool Save(bool force, bool createResponse, bool markRead) {
            if (element.Parent == null) { db.xml.Root.Add(element); }
            db.Write();
            return true;
        }
    }
}

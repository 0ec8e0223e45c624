namespace RenneNix {
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Настройки: база Lotus Notes, адрес веб-сервиса активации, журнал
    /// </summary>
    public class ConfigWebService {

        /// <summary>
        /// Файл настроек рядом с DLL
        /// </summary>
        private static readonly string FileConfig = Path.Combine(Path.GetDirectoryName(typeof(ConfigWebService).Assembly.Location), "ConfigWebService.xml");

        public string serverNotes { get; set; }
        public string baseNotes { get; set; }
        public string passwordNotes { get; set; }
        public string urlWebService { get; set; }
        public bool log { get; set; }

        /// <summary>
        /// Чтение настроек
        /// </summary>
        /// <param name="create">Создать файл настроек, если его нет</param>
        public ConfigWebService(bool create) {
            this.serverNotes = this.baseNotes = this.passwordNotes = this.urlWebService = "";
            if (File.Exists(FileConfig)) {
                XElement root = XDocument.Load(FileConfig).Root;
                this.serverNotes = (string)root.Element("serverNotes") ?? "";
                this.baseNotes = (string)root.Element("baseNotes") ?? "";
                this.passwordNotes = (string)root.Element("passwordNotes") ?? "";
                this.urlWebService = (string)root.Element("urlWebService") ?? "";
                this.log = (string)root.Element("log") == "1";
            } else if (create) {
                new XDocument(new XElement("ConfigWebService",
                    new XElement("serverNotes", this.serverNotes),
                    new XElement("baseNotes", this.baseNotes),
                    new XElement("passwordNotes", this.passwordNotes),
                    new XElement("urlWebService", this.urlWebService),
                    new XElement("log", this.log ? "1" : "0"))).Save(FileConfig);
            }
        }
    }
}

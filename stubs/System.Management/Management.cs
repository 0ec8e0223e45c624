// Заглушка (stand-in) WMI: не настоящий System.Management, который в Mono не реализован.
// Запрос SELECT ... FROM класс [WHERE свойство = значение] читает объекты класса из файла Machine.xml
// рядом со сборкой: один элемент на объект, атрибуты - его свойства.
namespace System.Management {
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    /// <summary>
    /// Поиск объектов WMI
    /// </summary>
    public class ManagementObjectSearcher {
        private readonly string query;

        public ManagementObjectSearcher(string queryString) {
            this.query = queryString;
        }

        public ManagementObjectCollection Get() {
            Match m = Regex.Match(query, @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) { throw new ArgumentException("Invalid query: " + query); }
            string file = Path.Combine(Path.GetDirectoryName(typeof(ManagementObjectSearcher).Assembly.Location), "Machine.xml");
            var objects = XDocument.Load(file).Root.Elements(m.Groups[1].Value)
                .Where(e => !m.Groups[2].Success || string.Equals((string)e.Attribute(m.Groups[2].Value), m.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
                .Select(e => new ManagementObject(e));
            return new ManagementObjectCollection(objects.ToList());
        }
    }

    /// <summary>
    /// Найденные объекты WMI
    /// </summary>
    public class ManagementObjectCollection : IEnumerable<ManagementObject> {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects) {
            this.objects = objects;
        }

        public IEnumerator<ManagementObject> GetEnumerator() {
            return objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Объект WMI: свойства - атрибуты элемента, null для отсутствующего
    /// </summary>
    public class ManagementObject {
        private readonly XElement element;

        internal ManagementObject(XElement element) {
            this.element = element;
        }

        public object this[string propertyName] {
            get { return (string)element.Attribute(propertyName); }
        }
    }
}

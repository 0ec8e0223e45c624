namespace RenneNix {
    using System.Management;

    /// <summary>
    /// Запросы WMI
    /// </summary>
    public class WMI {

        /// <summary>
        /// Состояние службы Windows
        /// </summary>
        /// <param name="name">Имя службы</param>
        /// <returns>1 - запущена, 0 - не запущена</returns>
        public static int CheckStatusService(string name) {
            return GetValue("Win32_Service", "State", "Name = '" + name + "'") == "Running" ? 1 : 0;
        }

        /// <summary>
        /// Значение свойства первого объекта класса WMI, пустая строка если его нет
        /// </summary>
        internal static string GetValue(string className, string property, string where = "") {
            string query = "SELECT " + property + " FROM " + className + (where == "" ? "" : " WHERE " + where);
            foreach (ManagementObject obj in new ManagementObjectSearcher(query).Get()) {
                if (obj[property] != null) { return obj[property].ToString().Trim(); }
            }
            return "";
        }
    }
}

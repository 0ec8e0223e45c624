// Заглушка (stand-in) веб-сервиса активации: сервер лицензий, который всегда отказывает.
// Запуск: mono ActivationService.exe ПОРТ - слушает http://127.0.0.1:ПОРТ/ и на любой запрос
// отвечает XML вида ServiceXML с присланными серийным номером и кодом регистрации,
// без кода активации и со статусом 0: никогда не выдает код и не говорит "оплачено".
namespace RenneNix {
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Xml.Linq;

    class ActivationService {
        static void Main(string[] args) {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("ActivationService: http://127.0.0.1:" + args[0] + "/");
            while (true) {
                HttpListenerContext context = listener.GetContext();
                string sn = "", reg = "";
                try {
                    XElement request = XElement.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
                    sn = (string)request.Element("sn") ?? "";
                    reg = (string)request.Element("reg") ?? "";
                } catch {
                }
                string answer = new XElement("service", new XElement("sn", sn), new XElement("reg", reg), new XElement("act", ""),
                    new XElement("status", "0"), new XElement("error", "Отказ: " + context.Request.Url.AbsolutePath)).ToString(SaveOptions.DisableFormatting);
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}

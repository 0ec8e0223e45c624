using System;
using System.Text;
using System.Runtime.InteropServices;

namespace RenneNix
{
    public class TrasformString
    {
        private readonly IntPtr _pointer;

        public TrasformString(IntPtr pointer)
        {
            _pointer = pointer;
        }

        /// <summary>
        /// Считывает из глобальной памяти строку для дальнейшей обработки как строки
        /// </summary>
        /// <returns></returns>
        public string Get()
        {
            int n = 0;
            while (true)
            {
                if (Marshal.ReadByte(_pointer, n) == 0)  //2 - for LE LE
                {
                    break;
                }
                n += 2;
            }
            byte[] bytes = new byte[n];
            for (int i = 0; i < n; i++)
            {
                bytes[i] = Marshal.ReadByte(_pointer, i);
            }
            return Encoding.Unicode.GetString(bytes);
        }
        /// <summary>
        /// сохраняет строку в глобальную память
        /// </summary>
        /// <param name="value"></param>
        public void Set(string value)
        {
            try
            {
                byte[] bytes = Encoding.Unicode.GetBytes(value);
                for (int i = 0; i < bytes.Length; i++)
                {
                    Marshal.WriteByte(_pointer, i, bytes[i]);
                }
                Marshal.WriteByte(_pointer, bytes.Length, 0);
            }
            catch (Exception exp)
            {
                System.Windows.Forms.MessageBox.Show(exp.ToString());
            }
        }
    }
}

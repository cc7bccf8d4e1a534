/*
 * Reads and writes an INI file through the kernel32 profile-string functions, always on the
 * FilePath given to the constructor, which creates the file holding "[INFO]" if it does not exist.
 * The typed readers go through ReadString and return the caller's default when the text will not
 * convert. Key and section listings come back as zero-separated byte buffers that
 * GetStringsFromBuffer splits. The finalizer asks the API to flush its cache for the file.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

namespace App.Utilities
{
    public class IniFile
    {
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath); //声明写INI文件的API函数

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, byte[] retVal, int size, string filePath); //声明读INI文件的API函数

        /// <summary>
        /// Set only when writing the initial "[INFO]" fails. A failure to open the file is outside
        /// the try and throws from the constructor.
        /// </summary>
        public Exception WriteError;//定义异常时刷新读出错误值
        public string FilePath;//定义文件路径
        public IniFile(string inipath)
        {
            if (!System.IO.File.Exists(inipath))//判断上述程序初始化路径内是否存在文件，如果没有进行如下操作，防止报错
            {
                // Encoding.Default is the system ANSI code page.
                System.IO.StreamWriter write = new System.IO.StreamWriter(inipath, false, System.Text.Encoding.Default);
                //System.Text.Encoding.Default支持中文写入
                try
                {
                    write.Write("[INFO]");
                    write.Close();
                }
                catch (Exception e)
                {
                    WriteError = e;
                }
            }
            this.FilePath = inipath;//赋值 
        }

        public bool WriteString(string section, string key, string Value)
        {
            // Returns the API's success flag. The section and key are created if they do not exist
            // yet.
            return WritePrivateProfileString(section, key, Value, this.FilePath);//true / false
        }

        public string ReadString(string section, string key, string Value)
        {
            // The API returns the number of characters copied, not counting the terminating zero.
            // GetUpperBound(0) passes 65534, leaving one byte spare. A missing key yields the
            // default Value text.
            byte[] buffer = new byte[65535];//缓存为65535;
            int bufferlens = GetPrivateProfileString(section, key, Value, buffer, buffer.GetUpperBound(0), FilePath);//长度

            // No CharSet is declared on the imports, so strings are marshalled as ANSI and the
            // buffer holds ANSI bytes, decoded here with the default code page.
            string s = Encoding.GetEncoding(0).GetString(buffer, 0, bufferlens);//0支持读取字母数字等
            return s.Trim();
        }

        public string ReadString(string section, string key)
        {
            return ReadString(section, key, "");
        }

        /// <summary>
        /// 读整型数据
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public int ReadInt(string section, string key, int Value)
        {
            // The default goes to the API as text, so a missing key returns it unchanged. Text
            // such as "12a" or "" makes Convert throw FormatException, and the default is
            // returned.
            string intvalue = ReadString(section, key, Convert.ToString(Value));
            try
            {
                return Convert.ToInt32(intvalue);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return Value;
            }

        }
        /// <summary>
        /// 写整型数据
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="Value"></param>
        public void WriteInt(string section, string key, int Value)
        {
            WriteString(section, key, Value.ToString());
        }

        /// <summary>
        /// 读BOOL型数据
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public bool ReadBool(string section, string key, bool Value)
        {
            try
            {
                // Convert.ToBoolean accepts "True" or "false" in any letter case. "1" throws
                // FormatException, so the default is returned.
                string boolvalue = ReadString(section, key, Convert.ToString(Value));
                return Convert.ToBoolean(boolvalue);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return Value;
            }
        }

        /// <summary>
        /// 写BOOL型数据
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="Value"></param>
        public void WriteBool(string section, string key, bool Value)
        {
            WriteString(section, key, Convert.ToString(Value));
        }

        /// <summary>
        /// 读取节下的所有键名
        /// </summary>
        /// <param name="section"></param>
        /// <param name="values"></param>
        public void ReadKeys(string section, StringCollection values)
        {
            byte[] buffers = new byte[16384];
            // A null key asks for every key name in the section as zero-terminated strings.
            // GetUpperBound(0) passes 16383 as the buffer size.
            int bufferlens = GetPrivateProfileString(section, null, null, buffers, buffers.GetUpperBound(0), FilePath);
            GetStringsFromBuffer(buffers, bufferlens, values);
        }


        /// <summary>
        /// Splits the buffer at each zero byte, so "ab\0cd\0" with bufflen 6 gives ["ab", "cd"].
        /// Bytes after the last zero within bufflen are dropped. The collection is cleared first,
        /// so a zero length leaves it empty.
        /// </summary>
        private void GetStringsFromBuffer(byte[] buffer, int bufflen, StringCollection values)
        {
            values.Clear();
            if (bufflen != 0)
            {
                int start = 0;
                for (int i = 0; i < bufflen; i++)
                {
                    if ((buffer[i] == 0) && ((i - start) > 0))
                    {
                        string s = System.Text.Encoding.GetEncoding(0).GetString(buffer, start, i - start);
                        values.Add(s);
                        start = i + 1;
                    }
                }
            }
        }
        public void ReadSections(StringCollection value)
        {
            byte[] buffers = new byte[65535];//化为65535
            // A null section asks for the names of every section in the file.
            int bufferlens = GetPrivateProfileString(null, null, null, buffers, buffers.GetUpperBound(0), FilePath);
            GetStringsFromBuffer(buffers, bufferlens, value);
        }
        /// <summary>
        /// 读取节下的所有键值
        /// </summary>
        /// <param name="section"></param>
        /// <param name="values"></param>
        public void ReadSectionValues(string section, NameValueCollection values)
        {
            StringCollection keys = new StringCollection();
            ReadKeys(section, keys);
            values.Clear();
            // One extra API read per key after the listing; each key's value is read through
            // ReadString with "" as the default.
            foreach (string key in keys)
            {
                values.Add(key, ReadString(section, key, ""));
            }

        }
        /// <summary>
        /// 删除节
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public bool DeleteSection(string section)
        {
            // A null key removes the whole section and its keys.
            return WritePrivateProfileString(section, null, null, this.FilePath);
        }

        public void DeleteKey(string section, string key)
        {
            // A null value removes only this key.
            WritePrivateProfileString(section, key, null, this.FilePath);
        }

        public void FlushCache()
        {
            // Passing null for all three arguments makes the API write its cached copy of the file
            // to disk.
            WritePrivateProfileString(null, null, null, this.FilePath);
        }

        public bool KeyExists(string section, string Key)
        {
            StringCollection Strings = new StringCollection();
            ReadKeys(section, Strings);
            // Matches with a case-sensitive comparison against the names returned by ReadKeys.
            return Strings.IndexOf(Key) > -1;
        }


        /// <summary>
        /// Runs on the finalizer thread at a time the garbage collector picks, not when the object
        /// goes out of use.
        /// </summary>
        ~IniFile()
        {
            FlushCache();
        }
    }
}

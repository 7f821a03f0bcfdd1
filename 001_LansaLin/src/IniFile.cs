/*
 * Reads and writes INI settings through the Win32 kernel32 profile functions. Every typed getter
 * reads the raw text through GetString and returns the caller's default when that text is blank or
 * doesn't parse. WriteString reads the stored value first and only calls the API when the value
 * differs. GetKeyValuesInSection reads a whole section as one buffer of zero-terminated
 * "key=value" entries and splits it into a dictionary.
 */
using System;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;  // for dllimport
using System.Collections.Generic;

namespace LansaLin {
  // ini形式の設定ファイルを扱うクラス

  // C# による iniFile 読み書きクラス
  // 使用例 : string path=@"c:\persist\Test.ini";
  //      IniFile test = new IniFile(path);
  //      test.Write("Section1", "Key1", "らど value1");
  //      test.Write("Section1", "Key2", "20");
  //      test.Write("Section2", "Key1", "value2");
  //      test.Write("Section2", "Key2", "25");
  //      var str1 = test.ReadString("Section1", "Key1");
  //      var str2 = test.ReadString("Section1", "Key2");
  public class IniFile
  {
    // iniファイルのパスを指定する
    // パス部分がフォルダ名のみの場合は.\をフォルダ名の直前に付加
    // そうでない場合、相対パスを指定すると、開始当初は失敗する
    // 例： IniFile("config.ini")はフォルダがカレントディレクトリであれば通るが、WindowsのOS上ではシステムディレクトリのsystem32がカレントディレクトリとなるので失敗する
    public IniFile(string FilePath)
    {
      this.myFilePath = FilePath;
      // A name with no directory separator gets ".\" in front, because the Win32 profile functions
      // look in the Windows directory for a bare file name.
      if (this.myFilePath.IndexOf(System.IO.Path.DirectorySeparatorChar) < 0)
        this.myFilePath = ".\\" + this.myFilePath;
    }

    public string   GetString(string section, string key)
    {
      try {
        StringBuilder retVal = new StringBuilder(2000); // 2000Charはiniの1行分のデータを保存する場所とのこと
        // The default is an empty string, so a missing key and a key with an empty value both come
        // back as "". Text longer than the buffer is truncated by the API. The returned character
        // count isn't used.
        int result = GetPrivateProfileString(section, key, "", retVal, retVal.Capacity, myFilePath);
        string    str = retVal.ToString();
        return str;
      }
      catch (Exception) {
        return string.Empty;
      }
    }

    public string   GetString(string section, string key, string DefValue)
    {
      try {
        StringBuilder   retVal = new StringBuilder(2000); // 2000Charはiniの1行分のデータを保存する場所とのこと
        // When the key is absent, the API copies DefValue into the buffer, so the caller's default
        // comes back without an exception.
        int   result = GetPrivateProfileString(section, key, DefValue, retVal, retVal.Capacity, myFilePath);
        string    str = retVal.ToString();
        return str;
      }
      catch (Exception) {
        return DefValue;
      }
    }

    public int   GetInt(string section, string key, int DefaultValue)
    {
      // A missing key, blank text, text that isn't an integer, or a number that overflows an int
      // all produce DefaultValue. For example, "0x10" and "3000000000" both fall back. int.Parse
      // in its default style accepts surrounding whitespace.
      string    str = GetString(section, key);
      try {
        string trimed = str;
        if (StringLib.IsNullOrWhiteSpace(trimed))
          return DefaultValue;
        return int.Parse(trimed);
      } catch (Exception) {
        return DefaultValue;
      }
    }
    public uint   GetUint(string section, string key, uint DefaultValue)
    {
      string    str = GetString(section, key);
      try {
        string trimed = str;
        if (StringLib.IsNullOrWhiteSpace(trimed))
          return DefaultValue;
        // A negative value such as "-1" causes an OverflowException here, so it also yields
        // DefaultValue.
        return uint.Parse(trimed);
      } catch (Exception) {
        return DefaultValue;
      }
    }

    public bool   GetBoolInt(string section, string key, bool DefaultValue)
    {
      string    str = GetString(section, key);
      try {
        string trimed = str;
        if (StringLib.IsNullOrWhiteSpace(trimed))
          return DefaultValue;
        // Any non-zero integer, including "-1", counts as true. Words such as "true" don't parse,
        // so they yield DefaultValue.
        return int.Parse(trimed) != 0;
      } catch (Exception) {
        return DefaultValue;
      }
    }

    /// <summary>
    /// Reads the keys KeyPrefix+offset, KeyPrefix+offset+1 and so on, stopping at the first key
    /// that is missing or empty. With the prefix "Item" and offset 0, reading Item0 and Item1 and
    /// then a gap at Item2 returns two values, even if Item3 exists.
    /// </summary>
    public string[]   GetStringArrayExact(string section, string KeyPrefix, int offset = 0)
    {
      LinkedList<string>   myList = new LinkedList<string>();
      for (int i = offset; true; ++i) {
        string    str = GetString(section, KeyPrefix + i);
        if (string.IsNullOrEmpty(str))
          return myList.ToArray();
        myList.AddLast(str);
      }
    } // GetStringArrayExact

    // ini などへの書込みは、書込みを省略できないか確認してみよう（ターゲットが不要なディスクアクセスを抑性できる）
    public void   WriteString(string section, string key, string value)
    {
      try {
        // The current value is read with an empty default, so writing "" to a missing key counts
        // as unchanged and is skipped. All exceptions, from the read or the write, are ignored.
        string   prev = GetString(section, key, string.Empty);
        if (!StringLib.StrEquals(prev, value))
          WritePrivateProfileString(section, key, value, myFilePath);
      }
      catch {
      }
    } // WriteString

    // 指定セクションのキー一覧を取得
    // 指定セクションが存在しない場合、空の Dictionary を返す
    public Dictionary<string, string>   GetKeyValuesInSection(string section)
    {
      Dictionary<string, string> keyValues = new Dictionary<string, string>();
      /// The default buffer length.
      const uint capacity = 65536;

      // The API fills this buffer with zero-terminated entries and ends them with one more zero.
      // The result counts the characters copied, without that final zero. DllImport marshals as
      // ANSI by default, so the bytes are decoded with Encoding.Default.
      byte[] buffer = new byte[capacity];
      uint result = GetPrivateProfileSection(section, buffer, capacity, myFilePath);

      // Each pass scans forward to the next zero byte and decodes the entry before it. The loop's
      // i++ then steps past that zero. Example: "a=1\0b\0\0" with a result of 6 yields ("a","1")
      // and then ("b","").
      for (uint i = 0; i < result; i++) {
        uint keyStart = i;
        while (buffer[i] != 0) {
          i++;
        }
        string    str = Encoding.Default.GetString(buffer, (int)keyStart, (int)(i - keyStart));
        // The split happens at the first '=', so a value may contain '=' itself.
        int separatorIndex = str.IndexOf('=');

        if (separatorIndex == -1) {
          // Dictionary.Add throws ArgumentException on a duplicate key, and nothing in this method
          // catches it.
          keyValues.Add(str, "");
        }
        else {
          keyValues.Add(str.Substring(0, separatorIndex), str.Substring(separatorIndex + 1));
        }
      }

      return keyValues;
    } // GetKeyValuesInSection

    #region Private Method
    [DllImport("kernel32.dll")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    [DllImport("kernel32.dll")]
    private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

    [DllImport("kernel32.dll")]
    private static extern uint GetPrivateProfileSection(string lpAppName, byte[] lpReturnedString, uint nSize, string lpFileName);
    #endregion
    private string    myFilePath;
  } // class Inifile
} // namespace

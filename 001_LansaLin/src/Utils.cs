/*
 * Shared plumbing that turns values into big-endian binary messages and back, logs to a file, and
 * hands out numbers and ids. PutBuffer queues typed values and flattens them in one pass,
 * optionally behind a 1-byte token id and a 4-byte length. GetBuffer walks the same layout with a
 * moving offset and skips those 5 bytes by default, and BitFields packs attribute-marked fields
 * into either buffer. The log class D does nothing until OpenLogFile succeeds; after that, lines
 * go through a queue thread to the file until CloseLogFile flushes and stops it. Utils supplies
 * the byte-order, zlib, timing and path helpers that the rest call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace LansaLin
{
    /// <summary>
    /// Picks Malgun Gothic under its English or Korean family name when it is installed, and
    /// otherwise the generic sans-serif family, so every Create call shares one family.
    /// </summary>
    static class DefaultUiFont
    {
        private static readonly FontFamily Family = Array.Find(FontFamily.Families, family => family.Name == "Malgun Gothic" || family.Name == "맑은 고딕")
                                                 ?? FontFamily.GenericSansSerif;

        internal static readonly Font Regular = Create(); // .NET Font은 FontFamily를 정리하지 않음

        static DefaultUiFont()
        {
            // The shared Regular font is disposed at process exit and not by its users, so callers
            // must not dispose DefaultUiFont.Regular themselves.
            AppDomain.CurrentDomain.ProcessExit += (a, b) => Regular.Dispose();
        }

        /// <summary>
        /// Sizes are in points with a fixed GDI character set; each call makes a new Font that the
        /// caller owns and should dispose.
        /// </summary>
        internal static Font Create(float size = 9.75f, FontStyle style = FontStyle.Regular)
        {
            return new Font(Family, size, style, GraphicsUnit.Point, 0x81);
        }
    }

    /// <summary>
    /// Packs and unpacks fields marked with BitFieldLengthAttribute as one continuous bit stream,
    /// most significant bit first, so a field can start in the middle of a byte.
    /// </summary>
    static class BitFields
    {
        /// <summary>
        /// MASKS[n] has its low n bits set for n from 0 to 64: MASKS[3] is 7 and MASKS[64] is all
        /// ones. A bit length above 64 indexes past the table and throws.
        /// </summary>
        private static readonly ulong[] MASKS = new ulong[65];
        static BitFields()
        {
            MASKS[0] = 0;
            for (int i = 1; i < MASKS.Length; i++)
            {
                MASKS[i] = (MASKS[i - 1] << 1) | 1;
            }
        }

        /// <summary>
        /// Packs value into a zeroed array of exactly length bytes and appends it as raw bytes.
        /// Bits not covered by any field stay zero, and fields needing more than length * 8 bits
        /// throw IndexOutOfRangeException.
        /// </summary>
        public static void PutIntoBuffer<T>(T value, PutBuffer buf, int length)
        {
            byte[] a = new byte[length];
            ToByteArray(value, a);
            buf.PutRawBytes(a);
        }

        /// <summary>
        /// Walks every instance field, public or not, in the order reflection returns them, and
        /// writes only fields that carry exactly one length attribute. Each value is converted to
        /// ulong, masked to its bit length and emitted top bit first; i is the byte index and j the
        /// bit within it, counted from the high bit. Example: a 3-bit field holding 5 followed by a
        /// 5-bit field holding 1 gives the bits 101 00001, so byte 0 becomes 0xA1.
        /// </summary>
        private static void ToByteArray<T>(T value, byte[] bytes)
        {
            int i = 0;
            int j = 0;
            Type entryType = value.GetType();
            foreach (var r in entryType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                object[] objs = r.GetCustomAttributes(typeof(BitFieldLengthAttribute), false);
                if (objs.Length != 1)
                {
                    continue;
                }

                int bitLen = ((BitFieldLengthAttribute)objs[0]).Length;
                object valueObj = r.GetValue(value);
                ulong rv;
                // A value that Convert.ToUInt64 rejects, such as a negative number, is logged and
                // packed as zero rather than aborting the whole structure.
                try
                {
                    rv = Convert.ToUInt64(valueObj);
                }
                catch (Exception e)
                {
                    D.Dump(D.LEVEL.ERROR, e);
                    rv = 0;
                }

                // Masking drops high bits that do not fit, so 9 in a 3-bit field is packed as 1.
                ulong mask = MASKS[bitLen];
                rv &= mask;
                for (int k = 0; k < bitLen; k++)
                {
                    byte b = (byte)((rv >> ((bitLen - 1) - k)) & 1);
                    // OR is enough here because the array starts zeroed and each bit position is
                    // written only once.
                    bytes[i] |= (byte)(b << (7 - j));
                    j++;
                    if (j == 8)
                    {
                        i++;
                        j = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Marks a field for BitFields with its width in bits, from 0 to 64, one attribute per
        /// field; a width of 0 packs nothing.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
        public sealed class BitFieldLengthAttribute : Attribute
        {
            private int length;
            public BitFieldLengthAttribute(int length)
            {
                this.length = length;
            }

            public int Length
            {
                get
                {
                    return length;
                }
            }
        }

        /// <summary>
        /// Consumes exactly length bytes from buf, advancing its offset, and unpacks them into the
        /// marked fields of value.
        /// </summary>
        public static void GetFromBuffer<T>(T value, GetBuffer buf, int length)
        {
            byte[] a = buf.Get(length);
            FromByteArray(value, a);
        }

        /// <summary>
        /// Mirror of ToByteArray: reads each marked field's bits top bit first into rv, then
        /// converts rv to the type of the value the field currently holds and stores it. The field
        /// must hold a non-null value, because its runtime type picks the conversion. Fields must
        /// be visited in the same order as when packing, or the bits will not line up.
        /// </summary>
        public static void FromByteArray<T>(T value, byte[] bytes)
        {
            int i = 0;
            int j = 0;
            Type entryType = value.GetType();
            foreach (var r in entryType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                object[] objs = r.GetCustomAttributes(typeof(BitFieldLengthAttribute), false);
                if (objs.Length != 1)
                {
                    continue;
                }

                int bitLen = ((BitFieldLengthAttribute)objs[0]).Length;
                ulong rv = 0;
                for (int k = 0; k < bitLen; k++)
                {
                    byte b = (byte)((bytes[i] >> ((7 - j))) & 1);
                    rv = (rv << 1) | b;
                    j++;
                    if (j == 8)
                    {
                        i++;
                        j = 0;
                    }
                }

                object valueObj = r.GetValue(value);
                Type tFrom = valueObj.GetType();
                object rvObj;
                if (tFrom.IsEnum)
                {
                    rvObj = Enum.ToObject(tFrom, rv); // value에 이미 Enum이 들어있기 때문에 GetType()으로는 Enum 타입에 접근할 수 없음
                }
                else
                {
                    // ChangeType throws OverflowException when rv does not fit the target type,
                    // for example 8 bits of 0xFF into an sbyte.
                    rvObj = System.Convert.ChangeType(rv, tFrom);
                }
                r.SetValue(value, rvObj);
            }
        }
    }

    /// <summary>
    /// Leveled log whose public calls filter and format messages. Text reaches the file only
    /// through the queue thread that OpenLogFile starts, fed by _WriteLog and written by
    /// _WriteLogCallback.
    /// </summary>
    static class D
    {
        /// <summary>
        /// Higher values are more severe, and filters compare whole values, so a level passes when
        /// it is at or above the threshold. Severities sit in the top byte. DO_NOT_CONSOLE_WRITE
        /// and SKIP are low-bit flags ORed onto a severity. ORing _DO_NOT_USE_TOP onto a message,
        /// as OpenLogFile does, makes it outrank any threshold.
        /// </summary>
        public enum LEVEL : uint
        {
            _DO_NOT_USE_TOP         = 0xFF000000,
            EMERG                   = 0x09000000,
            ALERT                   = 0x08000000,
            CRITICAL                = 0x07000000,
            ERROR                   = 0x06000000,
            WARNING                 = 0x05000000,
            NOTICE                  = 0x04000000,
            INFO                    = 0x03000000,
            DEBUG                   = 0x02000000,
            NO_FILE                 = 0x01000000,
            PARANOIA                = 0x00800000,
            DO_NOT_CONSOLE_WRITE    = 0x00000001,
            SKIP                    = 0x00000002,
        }
        private const LEVEL DEFAULT_LOG_LEVEL = LEVEL.INFO;
        /// <summary>
        /// Write and Dump drop anything below this level; Assert and NeverHere ignore it.
        /// </summary>
        public static LEVEL LogLevel = LEVEL.INFO;
        /// <summary>
        /// When set, this replaces the relative .\log\ folder as the prefix of generated log file
        /// names. It is concatenated directly, so it needs its own trailing separator.
        /// </summary>
        public static string CUSTOM_LOG_DIR_PREFIX = null;
        /// <summary>
        /// OpenLogFile tries the base name and then the suffixes _1 to _999 before giving up.
        /// </summary>
        private const int MAX_LOG_FILENAME_NUMBER = 1000;
        /// <summary>
        /// The writer is flushed after this many queued lines, or sooner when the queue thread
        /// calls back with null while lines are pending.
        /// </summary>
        private const int MAX_NO_FLUSH_COUNT = 10;
        private const int MAX_NO_FLUSH_WAIT = 2000;
        private static TextWriter myWriter = null;
        private static EventQueueThread<string> myEventQueueThread = null;
        private static DateTime myLastWrittenDay = DateTime.MinValue;
        /// <summary>
        /// Serializes opening and closing; Write and the queue callback read myWriter without
        /// taking this lock.
        /// </summary>
        private static readonly object LOCK_OBJ = new object();
        /// <summary>
        /// Counts lines written since the last flush; only _WriteLogCallback touches it.
        /// </summary>
        private static int myNoFlushCount = 0;

        /// <summary>
        /// Opens the log unless one is already open, in which case it only records NEVER_HERE. A
        /// failure is swallowed and leaves logging off with the writer and thread disposed.
        /// Failures include finding no usable file name within MAX_LOG_FILENAME_NUMBER tries and a
        /// DNS error while building the banner.
        /// </summary>
        public static void OpenLogFile(string Filename, bool LogAppend)
        {
            lock (LOCK_OBJ)
            {
                if (myWriter != null)
                {
                    NeverHere();
                    return;
                }

                try
                {
                    myLastWrittenDay = DateTime.MinValue;

                    Utils.MakeDirPath(Filename);

                    for (int i = 0; i < MAX_LOG_FILENAME_NUMBER; i++)
                    {
                        Stream stream = null;
                        TextWriter writer = null;
                        try
                        {
                            string filename = Filename;
                            if (i != 0)
                            {
                                filename = filename + "_" + i.ToString();
                            }
                            // With LogAppend the file is appended to and created if missing.
                            // Without it, CreateNew fails on an existing file and the loop moves
                            // to the next suffix: if log.txt exists, log.txt_1 is tried.
                            // FileShare.Read lets others read the file while it is being written.
                            stream = File.Open(filename, LogAppend ? FileMode.Append : FileMode.CreateNew, FileAccess.Write, FileShare.Read);
                            writer = new StreamWriter(stream, Encoding.UTF8);
                            myWriter = writer;
                        }
                        catch
                        {
                            // A failed attempt releases whatever it opened before the next name is
                            // tried.
                            Utils.SafeDispose(ref writer);
                            Utils.SafeDispose(ref stream);
                        }
                        if (myWriter != null)
                        {
                            break;
                        }
                    }
                    if (myWriter == null)
                    {
                        // Jumps to the outer catch, which leaves logging disabled.
                        throw new Exception();
                    }

                    // Lines are handed to this thread and written in _WriteLogCallback.
                    myEventQueueThread = new EventQueueThread<string>(_WriteLogCallback, 1, null, MAX_NO_FLUSH_WAIT, "LogWriteThread");

                    string version = string.Empty;
                    version = Application.ProductVersion;
                    string ip = string.Empty;
                    // Only IPv4 addresses are kept, joined with spaces, for the start banner.
                    foreach (var addr in Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(o => o.AddressFamily == AddressFamily.InterNetwork)) // retrieving all IPs of current host
                    {
                        ip += addr.ToString() + " ";
                    }
                    // The banner ORs in _DO_NOT_USE_TOP so it clears the DEBUG floor in _WriteLog;
                    // that path never consults LogLevel.
                    _WriteLog(LEVEL._DO_NOT_USE_TOP | LEVEL.DO_NOT_CONSOLE_WRITE, "[#START] " + AppDomain.CurrentDomain.FriendlyName + "\r\n" +
                        "\tVERSION  " + version.ToString() + "\r\n" +
                        "\tIP       " + ip + "\r\n" +
                        "\tPID      " + Process.GetCurrentProcess().Id.ToString() + "\r\n" +
                        "\tTIME     " + Utils.GetNowString(true) + "\r\n");
                }
                catch
                {
                    Utils.SafeDispose(ref myWriter);
                    Utils.SafeDispose(ref myEventQueueThread);
                }
            }
        }

        /// <summary>
        /// Flushes, stops the queue thread within Timeout, then flushes again so anything written
        /// during the stop reaches the file before it closes. Does nothing when no log is open.
        /// </summary>
        public static void CloseLogFile(int Timeout)
        {
            lock (LOCK_OBJ)
            {
                if (myWriter == null)
                {
                    return;
                }

                myWriter.Flush();
                myEventQueueThread.Stop(Timeout);
                myWriter.Flush();
                myWriter.Close();
                myWriter = null;

                Utils.SafeDispose(ref myEventQueueThread);
            }
        }

        /// <summary>
        /// Returns early, before any formatting, when no log is open, the level is below LogLevel,
        /// or the body is null or empty. The body is passed on with no header.
        /// </summary>
        public static void Write(LEVEL Level, string LogBody)
        {
            if (myWriter == null)
            {
                return;
            }
            if (Level < LogLevel)
            {
                return;
            }
            if (string.IsNullOrEmpty(LogBody))
            {
                return;
            }
            _Write(Level, null, LogBody);
        }

        public static void Write(LEVEL Level, string LogHeader, string LogBody)
        {
            if (myWriter == null)
            {
                return;
            }
            if (Level < LogLevel)
            {
                return;
            }
            if (string.IsNullOrEmpty(LogBody))
            {
                return;
            }
            _Write(Level, LogHeader, LogBody);
        }

        /// <summary>
        /// Puts each element on its own indented line as index - "value", with null shown unquoted
        /// as null. A null or empty array still logs a one-line note.
        /// </summary>
        public static void Write(LEVEL Level, string LogHeader, string[] arr)
        {
            if (myWriter == null)
            {
                return;
            }
            if (Level < LogLevel)
            {
                return;
            }
            if (Utils.IsArrayEmpty(arr))
            {
                _Write(Level, LogHeader, "StringArray is null or empty");
                return;
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < arr.Length; i++)
            {
                sb.Append("   " + i.ToString() + " - " + (arr[i] == null ? "null" : "\"" + arr[i] + "\"") + "\r\n");
            }
            _Write(Level, LogHeader, sb.ToString());
        }

        /// <summary>
        /// Frame 1 + SkipFrames is the caller of Dump, or a frame further up when a wrapper passes
        /// SkipFrames. The entry therefore shows where the exception was caught as well as where it
        /// was thrown. A null exception is logged as the text null.
        /// </summary>
        public static void Dump(LEVEL Level, Exception e, string Header = null, int SkipFrames = 0)
        {
            if (myWriter == null)
            {
                return;
            }
            if (Level < LogLevel)
            {
                return;
            }
            StackTrace t = new StackTrace(new StackFrame(1 + SkipFrames, true));
            _WriteHeader(Level, "EXCEPTION_DUMP", Header, "CATCHED AT\r\n" + t.ToString() + "OCCURED AT\r\n" + (e == null ? "null" : e.ToString()));
        }

        /// <summary>
        /// Only a false value logs, at CRITICAL and whatever LogLevel is. The entry holds the
        /// failing call site with file details, followed by the full stack above Assert.
        /// </summary>
        public static void Assert(bool value, string Header = null)
        {
            if (value)
            {
                return;
            }

            if (myWriter == null)
            {
                return;
            }

            StackTrace t1 = new StackTrace(new StackFrame(1, true));
            StackTrace t2 = new StackTrace(1);
            string str = t1.ToString() + t2.ToString();
            _WriteHeader(LEVEL.CRITICAL, "ASSERT", Header, str);
        }

        /// <summary>
        /// Marks a branch that should be unreachable. Unlike Assert it has no condition, so it logs
        /// every time a log is open.
        /// </summary>
        public static void NeverHere(string Header = null)
        {
            if (myWriter == null)
            {
                return;
            }

            StackTrace t1 = new StackTrace(new StackFrame(1, true));
            StackTrace t2 = new StackTrace(1);
            string str = t1.ToString() + t2.ToString();
            _WriteHeader(LEVEL.CRITICAL, "NEVER_HERE", Header, str);
        }

        private static void _WriteHeader(LEVEL Level, string HeaderText, string HeaderData, string LogBody)
        {
            string strThd = Thread.CurrentThread.Name;

            StringBuilder sbHeader = new StringBuilder();
            bool bUseBar = false;
            if ((string.IsNullOrEmpty(strThd) == false) || (string.IsNullOrEmpty(HeaderData) == false))
            {
                sbHeader.Append(HeaderText + " (");
                bUseBar = true;
            }
            else
            {
                sbHeader.Append(HeaderText);
            }
            if (string.IsNullOrEmpty(HeaderData) == false)
            {
                sbHeader.Append("@STR:");
                sbHeader.Append(HeaderData);
            }
            if (string.IsNullOrEmpty(strThd) == false)
            {
                sbHeader.Append("@T:");
                sbHeader.Append(strThd);
            }
            if (bUseBar)
            {
                sbHeader.Append(")");
            }

            _Write(Level, sbHeader.ToString(), LogBody);
        }

        private static void _Write(LEVEL Level, string FullHeader, string LogBody)
        {

        }

        /// <summary>
        /// Queues one string for the writer thread. It stays silent when no log is open, when the
        /// level is below DEBUG, or when queuing throws, so logging never raises into the caller
        /// from here.
        /// </summary>
        private static void _WriteLog(LEVEL Level, string str)
        {
            try
            {
                if (myEventQueueThread == null)
                {
                    return;
                }

                if (Level < LEVEL.DEBUG)
                {
                    return;
                }
                myEventQueueThread.Enqueue(str);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called with each queued line. A real line is written and counted, and the writer is
        /// flushed every MAX_NO_FLUSH_COUNT lines. A null line flushes only if something is
        /// pending. Errors are swallowed and not passed on to the queue thread.
        /// </summary>
        private static void _WriteLogCallback(string str, int remain)
        {
            try
            {
                if (myWriter == null)
                {
                    return;
                }
                if (str == null)
                {
                    if (myNoFlushCount > 0)
                    {
                        myWriter.Flush();
                        myNoFlushCount = 0;
                    }
                    return;
                }
                myWriter.Write(str);
                myNoFlushCount++;
                if (myNoFlushCount >= MAX_NO_FLUSH_COUNT)
                {
                    myWriter.Flush();
                    myNoFlushCount = 0;
                }
            }
            catch
            {
            }
        }

        public static string GetDefaultLogFilename()
        {
            return MakeLogFilename(null, true);
        }

        public static string GetFixedLogFilename(string str)
        {
            return MakeLogFilename(str, false);
        }

        public static string GetTimedLogFilename(string str)
        {
            return MakeLogFilename(str, true);
        }

        /// <summary>
        /// Joins the prefix, the exe name after StringLib.ReplaceRightString with ".exe", " v" and
        /// the product version, then " " + str when str is given. When AddDateTime is set it adds
        /// local time to the second with Korean unit labels, and it ends with .log. With no custom
        /// prefix, str net and no time, the name sits under .\log\ and ends in " v" + version + "
        /// net.log".
        /// </summary>
        private static string MakeLogFilename(string str, bool AddDateTime)
        {
            string LOG_DIR_PREFIX = ".\\log\\";
            string strDownDir = (CUSTOM_LOG_DIR_PREFIX != null ? CUSTOM_LOG_DIR_PREFIX : LOG_DIR_PREFIX);

            strDownDir += StringLib.ReplaceRightString(Utils.GetExeName(), ".exe", "", false);
    
            string version = string.Empty;
            version = Application.ProductVersion;
            strDownDir += " v" + version;
            strDownDir += string.IsNullOrEmpty(str) ? "" : " " + str;
            strDownDir += AddDateTime ? DateTime.Now.ToString(" yyyy년 MM월 dd일 HH시 mm분 ss초") : "";
            strDownDir += ".log";
            return strDownDir;
        }
    }

    /// <summary>
    /// Dispose runs FreeRessources at most once, whether it is called directly or from the
    /// finalizer; subclasses put their cleanup there.
    /// </summary>
    abstract class DisposableClass : IDisposable
    {
        private bool myIsDisposed;

        protected abstract void FreeRessources();

        /// <summary>
        /// Synchronized locks on the instance, so concurrent Dispose calls run one after another
        /// and cannot both pass the flag check.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Dispose()
        {
            if (myIsDisposed)
            {
                return;
            }
            myIsDisposed = true;

            try
            {
                // Exceptions from cleanup are logged and not rethrown, and the object still counts
                // as disposed.
                FreeRessources();
            }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.CRITICAL, e);
            }

            // Cleanup has run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// If Dispose was never called, cleanup runs on the finalizer thread, so FreeRessources
        /// should not rely on other managed objects still being usable there.
        /// </summary>
        ~DisposableClass()
        {
            Dispose();
        }

        protected DisposableClass() { }

        public bool IsDisposed => myIsDisposed;
    }

    /// <summary>
    /// 16-bit front for NumGenerator32 limited to min..max; results fit a ushort because the inner
    /// range does.
    /// </summary>
    internal class NumGenerator16
    {
        NumGenerator32 my32;

        public NumGenerator16(ushort min = 0, ushort max = 65535) //  0 ~ 65535 
        {
            my32 = new NumGenerator32(min, max);
        }

        public void Restart()
        {
            my32.Restart();
        }

        public void SetAsUsed(ushort val)
        {
            my32.SetAsUsed(val);
        }

        public ushort NewNumber()
        {
            uint v = my32.NewNumber();
            return (ushort)v;
        }

        public void Remove(ushort num)
        {
            my32.Remove(num);
        }
    }

    /// <summary>
    /// Hands out numbers from min..max that are not currently marked used, scanning forward
    /// cyclically from a cursor; Remove returns a number to the pool. The public calls that touch
    /// the used set or the cursor lock LOCK_OBJ.
    /// </summary>
    internal sealed class NumGenerator32
    {
        protected readonly object LOCK_OBJ = new object();
        private HashSet<uint> myExist;
        private uint myNext;
        private readonly uint myMin;
        private readonly uint myMax;
        /// <summary>
        /// Kept as ulong because the full uint range holds 2^32 numbers, one more than a uint can
        /// store.
        /// </summary>
        private readonly ulong myCount;

        public NumGenerator32(uint min = 0, uint max = 4294967295u) //  0 ~ 4294967295 
        {
            myMin = min;
            myMax = max;
            myCount = (ulong)myMax - myMin + 1;
            myNext = myMin;

            myExist = new HashSet<uint>();
        }

        /// <summary>
        /// Moves the cursor a few steps past the used number that opens the widest free run, so new
        /// numbers land away from those in use. The wrap-around gap is measured by appending the
        /// smallest used number plus myCount. Example: range 0..99 with 10, 20 and 70 used gives
        /// gaps 9, 49 and 39. The widest follows 20, and NEXT_COUNT_4_RESTART is 100 / 20 + 1 = 6,
        /// so the cursor ends at 26. With nothing used, the cursor resets to min without advancing.
        /// </summary>
        public void Restart()
        {
            lock (LOCK_OBJ)
            {
                if (myExist.Count == 0)
                {
                    myNext = myMin;
                    return;
                }
                if (myExist.Count == 1)
                {
                    myNext = myExist.First();
                }
                else
                {
                    var arr = myExist.ToArray();
                    Array.Sort(arr);
                    LinkedList<ulong> tmp = new LinkedList<ulong>();
                    foreach (var a in arr)
                    {
                        tmp.AddLast(a);
                    }
                    tmp.AddLast(arr[0] + myCount);
                    ulong pos = ulong.MaxValue;
                    ulong posVal = 0;

                    var node = tmp.First;
                    while (node.Next != null)
                    {
                        ulong diff = node.Next.Value - node.Value - 1;
                        if (diff > posVal)
                        {
                            pos = node.Value;
                            posVal = diff;
                        }
                        node = node.Next;
                    }
                    // pos stays unset only when every gap is zero, which means every number in the
                    // range is used; the cursor is then left where it was.
                    D.Assert(pos != ulong.MaxValue);
                    if (pos == ulong.MaxValue)
                    {
                        return;
                    }

                    myNext = (uint)pos;
                }

                for (ulong i = 0; i < NEXT_COUNT_4_RESTART; i++)
                {
                    MoveNext();
                }
            }
        }

        /// <summary>
        /// Out-of-range values throw before the lock is taken; marking a number that is already
        /// used changes nothing.
        /// </summary>
        public void SetAsUsed(uint val)
        {
            if ((val < myMin) || (val > myMax))
            {
                throw new ArgumentOutOfRangeException(nameof(val));
            }

            lock (LOCK_OBJ)
            {
                myExist.Add(val);
            }
        }

        public uint NewNumber()
        {
            uint rv;

            lock (LOCK_OBJ)
            {
                uint init = myNext;
                // Skips used numbers. Getting back to the starting point means the whole cycle is
                // taken, and NUM_GEN_FULL is thrown.
                while (myExist.Contains(myNext))
                {
                    MoveNext();
                    if (myNext == init)
                    {
                        throw new LansaLinException(LANSALIN_ERROR_CODE.NUM_GEN_FULL);
                    }
                }
                rv = myNext;
                bool AddResult = myExist.Add(rv);
                if (!AddResult)
                {
                    D.NeverHere();
                }
                // Advancing past the issued number keeps the next call from checking it again
                // first.
                MoveNext();
            }

            return rv;
        }

        /// <summary>
        /// Steps the cursor by one and returns it to myMin once it reaches myMax.
        /// </summary>
        void MoveNext()
        {
            myNext++;
            if (myNext >= myMax)
            {
                myNext = myMin;
            }
        }

        /// <summary>
        /// Removing a number that is not in use does nothing.
        /// </summary>
        public void Remove(uint num)
        {
            lock (LOCK_OBJ)
            {
                myExist.Remove(num);
            }
        }

        // (myCount / 20) + 1, but MAX is 10
        uint NEXT_COUNT_4_RESTART
        {
            get
            {
                uint rv = (uint)(myCount / 20) + 1;
                if (rv > 10)
                {
                    return 10;
                }
                return rv;
            }
        }
    }

    /// <summary>
    /// Builds ids as Time2HumanReadable(local time) * 100000 plus a counter that restarts at each
    /// new 10 ms tick.
    /// </summary>
    internal sealed class TimedNumGenerator
    {
        private const uint COUNTER_4_SECOND_LIMIT = 100000u;
        private uint myCounter4Second;
        private DateTime myLastTime;
        private readonly object LOCK_OBJ = new object();
        private static readonly ulong[] HundredPower = new ulong[] { 1, 100, 10000, 1000000, 100000000, 10000000000, 1000000000000 };
        // yy MM dd HH mm ss ms(2)
        //     1 100 10000 1000000 100000000 10000000000 1000000000000

        public TimedNumGenerator()
        {
            myCounter4Second = 0;
            myLastTime = DateTime.MinValue;
        }

        public ulong NewNumber()
        {
            lock (LOCK_OBJ)
            {
                DateTime dt = DateTime.Now;
                // Same 10 ms tick as the last id, so the counter is bumped. Once 100000 ids have
                // been used in one tick, it sleeps in 10 ms steps until the clock moves on and
                // restarts the counter, so the counter never spills into the time digits.
                if (Time2HumanReadable(dt) == Time2HumanReadable(myLastTime))
                {
                    myCounter4Second++;
                    if (myCounter4Second >= COUNTER_4_SECOND_LIMIT)
                    {
                        while (Time2HumanReadable(DateTime.Now) == Time2HumanReadable(myLastTime))
                        {
                            Thread.Sleep(10);
                        }

                        myLastTime = DateTime.Now;
                        myCounter4Second = 0;
                    }
                }
                else
                {
                    myLastTime = dt;
                    myCounter4Second = 0;
                }

                ulong sec = Time2HumanReadable(myLastTime);
                ulong rv = sec * COUNTER_4_SECOND_LIMIT + myCounter4Second;
                return rv;
            }
        }

        /// <summary>
        /// Writes local time as decimal digits yyMMddHHmmss followed by hundredths of a second, two
        /// digits per field. The time 13:45:07.890 contributes 13*10^6 + 45*10^4 + 7*100 + 89 =
        /// 13450789 to the low digits. The largest value is below 10^14, so multiplying by 100000
        /// stays below the ulong limit.
        /// </summary>
        private static ulong Time2HumanReadable(DateTime dt)
        {
            return  (uint)(dt.Year % 100) * HundredPower[6] +
                    (uint)(dt.Month)      * HundredPower[5] +
                    (uint)(dt.Day)        * HundredPower[4] +
                    (uint)(dt.Hour)       * HundredPower[3] +
                    (uint)(dt.Minute)     * HundredPower[2] +
                    (uint)(dt.Second)     * HundredPower[1] +
                    (uint)(dt.Millisecond / 10) * HundredPower[0];
        }
    }

    /// <summary>
    /// Cursor over a LinkedList that starts out null; call Init or InitAsFirst before Next or
    /// Value, which dereference the current node.
    /// </summary>
    class ListListAutoNode<T>
    {
        LinkedList<T> myList;
        LinkedListNode<T> myNode;

        public ListListAutoNode(LinkedList<T> list)
        {
            myList = list;
            myNode = null;
        }

        /// <summary>
        /// A null target, or one no longer in any list, restarts at the first node. Otherwise the
        /// cursor sits on target, or on the node after it when next is true, which is null if
        /// target is last.
        /// </summary>
        public void Init(LinkedListNode<T> target, bool next)
        {
            if (target == null)
            {
                myNode = myList.First;
                return;
            }
            if (target.List == null)
            {
                myNode = myList.First;
                return;
            }
            if (next)
            {
                myNode = target.Next;
                return;
            }
            myNode = target;
        }

        public void InitAsFirst()
        {
            myNode = myList.First;
        }

        /// <summary>
        /// At the last node it returns false and stays put instead of moving to null, so a loop can
        /// stop without losing its position.
        /// </summary>
        public bool Next()
        {
            if (myNode.Next == null)
            {
                return false;
            }
            myNode = myNode.Next;
            return true;
        }

        public bool IsNull => (myNode == null);

        public LinkedListNode<T> Node => myNode;

        public T Value => myNode.Value;
    }

    /// <summary>
    /// Collects typed values in order and keeps their total encoded size in myLength. ToByteArray
    /// or ToRawByteArray flattens them big-endian in one pass, and the buffer can be reused after
    /// Clear.
    /// </summary>
    class PutBuffer
    {
        enum ItemType : int
        {
            IT_I8 = 0,
            IT_I16,
            IT_I32,
            IT_I64,
            IT_STR16,
            IT_RAWBYTES,
        }
        struct PutBufferQueue
        {
            public ItemType type;
            public int IntVal;
            public byte[] BytesVal;
        }
        LinkedList<PutBufferQueue> myQueue;
        /// <summary>
        /// Payload bytes so far, not counting the 5-byte token header.
        /// </summary>
        int myLength;

        public PutBuffer()
        {
            myQueue = new LinkedList<PutBufferQueue>();
            Clear();
        }

        public bool IsEmpty => (myLength == 0);

        public void Clear()
        {
            myQueue.Clear();
            myLength = 0;
        }

        public void PutBool(bool b)
        {
            PutByte(b ? ((byte)1) : ((byte)0));
        }

        public void PutByte(byte b)
        {
            PutBufferQueue tmp = new PutBufferQueue();
            tmp.type = ItemType.IT_I8;
            tmp.IntVal = b;
            myQueue.AddLast(tmp);
            myLength += 1;
        }

        public void Put16(short v)
        {
            PutBufferQueue tmp = new PutBufferQueue();
            tmp.type = ItemType.IT_I16;
            tmp.IntVal = v;
            myQueue.AddLast(tmp);
            myLength += 2;
        }

        public void Put16(ushort v)
        {
            Put16((short)v);
        }

        public void Put32(int v)
        {
            PutBufferQueue tmp = new PutBufferQueue();
            tmp.type = ItemType.IT_I32;
            tmp.IntVal = v;
            myQueue.AddLast(tmp);
            myLength += 4;
        }

        public void Put32(uint v)
        {
            Put32((int)v);
        }

        /// <summary>
        /// Encoded at once to 8 big-endian bytes and queued as raw bytes; a queued IntVal is only
        /// 32 bits wide.
        /// </summary>
        public void Put64(long v)
        {
            byte[] b = new byte[8];
            Utils.PutInt64(b, 0, v);
            PutRawBytes(b);
        }

        public void Put64(ulong v)
        {
            Put64((long)v);
        }

        /// <summary>
        /// ToBinary keeps the DateTime's Kind together with its ticks, and GetDateTime reverses it
        /// with FromBinary.
        /// </summary>
        public void PutDateTime(DateTime dt)
        {
            long tmp = dt.ToBinary();
            Put64(tmp);
        }

        /// <summary>
        /// The item is a 16-bit big-endian length followed by the bytes, which GetStr16 or
        /// GetBytes16 read back.
        /// </summary>
        public void PutStr16(byte[] bytes)
        {
            PutBufferQueue tmp = new PutBufferQueue();
            tmp.type = ItemType.IT_STR16;
            tmp.BytesVal = bytes;
            myQueue.AddLast(tmp);
            myLength += 2 + tmp.BytesVal.Length;
        }

        /// <summary>
        /// A null string is sent as an empty one, which GetStr16 reads back as string.Empty.
        /// </summary>
        public void PutStr16(string str)
        {
            if (str == null)
            {
                str = string.Empty;
            }
            byte[] bytes = StringLib.StrToBytes(str);
            PutStr16(bytes);
        }

        /// <summary>
        /// Layout: one byte of address length (4 for IPv4, 16 for IPv6), the address bytes, then a
        /// 2-byte big-endian port, so an IPv4 endpoint takes 7 bytes.
        /// </summary>
        public void PutIPEndPoint(IPEndPoint ep)
        {
            byte[] addrBytes = ep.Address.GetAddressBytes();
            byte[] bytes = new byte[1 + addrBytes.Length + 2];
            bytes[0] = (byte)addrBytes.Length;
            Array.Copy(addrBytes, 0, bytes, 1, addrBytes.Length);
            Utils.PutInt16(bytes, 1 + addrBytes.Length, (ushort)(ep.Port));
            PutRawBytes(bytes);
        }

        public void PutRawBytes(byte[] bytes)
        {
            PutBufferQueue tmp = new PutBufferQueue();
            tmp.type = ItemType.IT_RAWBYTES;
            tmp.BytesVal = bytes;
            myQueue.AddLast(tmp);
            myLength += tmp.BytesVal.Length;
        }

        /// <summary>
        /// Writes the enum at the width of its underlying type, matching GetEnum. Enums backed by
        /// any other type, such as long, only log NEVER_HERE and add nothing.
        /// </summary>
        public void PutEnum(System.Enum e)
        {
            switch (Type.GetTypeCode(e.GetType()))
            {
                case TypeCode.UInt32:
                    Put32(Convert.ToUInt32(e));
                    break;
                case TypeCode.Int32:
                    Put32(Convert.ToInt32(e));
                    break;
                case TypeCode.UInt16:
                    Put16(Convert.ToUInt16(e));
                    break;
                case TypeCode.Int16:
                    Put16(Convert.ToInt16(e));
                    break;
                case TypeCode.Byte:
                    PutByte(Convert.ToByte(e));
                    break;
                default:
                    D.NeverHere();
                    break;
            }
        }

        /// <summary>
        /// Framed form: a 1-byte token id, a 4-byte big-endian payload length, then the payload.
        /// UNKNOWN is rejected because _ToByteArray takes it as the signal for no header.
        /// PutByte(7) then Put16(1) with a token gives [id, 0,0,0,3, 7, 0,1].
        /// </summary>
        public byte[] ToByteArray(TOKEN_ID TokId)
        {
            if (TokId == TOKEN_ID.UNKNOWN)
            {
                D.NeverHere();
                return null;
            }
            return _ToByteArray(TokId);
        }

        /// <summary>
        /// Payload only, without the 5-byte header; read it with the GetBuffer constructor given an
        /// offset of 0.
        /// </summary>
        public byte[] ToRawByteArray()
        {
            return _ToByteArray(TOKEN_ID.UNKNOWN);
        }

        private byte[] _ToByteArray(TOKEN_ID TokId)
        {
            byte[] bytes;
            int offset;

            if (TokId == TOKEN_ID.UNKNOWN)
            {
                bytes = new byte[myLength];
                offset = 0;
            }
            else
            {
                bytes = new byte[5 + myLength];
                bytes[0] = (byte)TokId;
                Utils.PutInt32(bytes, 1, myLength);
                offset = 5;
            }

            // Offsets advance by each item's size exactly as myLength added them up, so the array
            // is filled to the end. An unknown item type logs and yields null.
            foreach (PutBufferQueue r in myQueue)
            {
                switch (r.type)
                {
                    case ItemType.IT_I8:
                        bytes[offset] = (byte)r.IntVal;
                        offset += 1;
                        break;

                    case ItemType.IT_I16:
                        Utils.PutInt16(bytes, offset, (short)r.IntVal);
                        offset += 2;
                        break;

                    case ItemType.IT_I32:
                        Utils.PutInt32(bytes, offset, r.IntVal);
                        offset += 4;
                        break;

                    case ItemType.IT_I64:
                        Utils.PutInt64(bytes, offset, (long)r.IntVal);
                        offset += 8;
                        break;

                    case ItemType.IT_STR16:
                        Utils.PutInt16(bytes, offset, (short)(r.BytesVal.Length));
                        Array.Copy(r.BytesVal, 0, bytes, offset + 2, r.BytesVal.Length);
                        offset += 2 + r.BytesVal.Length;
                        break;

                    case ItemType.IT_RAWBYTES:
                        Array.Copy(r.BytesVal, 0, bytes, offset, r.BytesVal.Length);
                        offset += r.BytesVal.Length;
                        break;

                    default:
                        D.NeverHere();
                        return null;
                }
            }

            return bytes;
        }
    }

    /// <summary>
    /// Reads values back in the order they were written, advancing myOffset. Reading past the end
    /// throws from the array access or copy.
    /// </summary>
    class GetBuffer
    {
        byte[] myBytes;
        int myOffset;

        public int Remaining => myBytes.Length - myOffset;

        /// <summary>
        /// Starts at offset 5 to skip the token id and length header that PutBuffer.ToByteArray
        /// writes.
        /// </summary>
        public GetBuffer(byte[] src)
        {
            myBytes = src;
            myOffset = 5;
        }

        public GetBuffer(byte[] src, int offset)
        {
            myBytes = src;
            myOffset = offset;
        }

        public bool GetBool()
        {
            byte b = GetByte();
            return (b != 0);
        }

        public byte GetByte()
        {
            byte rv = myBytes[myOffset];
            myOffset++;
            return rv;
        }

        public short Get16()
        {
            short rv = Utils.Int16(myBytes, myOffset);
            myOffset += 2;
            return rv;
        }

        public ushort Get16u()
        {
            return (ushort)Get16();
        }

        public int Get32()
        {
            int rv = Utils.Int32(myBytes, myOffset);
            myOffset += 4;
            return rv;
        }

        public uint Get32u()
        {
            return (uint)Get32();
        }

        public uint[] Get32uArray(int count)
        {
            uint[] arr = new uint[count];
            for (int i = 0; i < count; i++)
            {
                arr[i] = Get32u();
            }
            return arr;
        }

        public long Get64()
        {
            long rv = Utils.Int64(myBytes, myOffset);
            myOffset += 8;
            return rv;
        }

        public ulong Get64u()
        {
            return (ulong)Get64();
        }

        public DateTime GetDateTime()
        {
            long tmp = Get64();
            DateTime rv = DateTime.FromBinary(tmp);
            return rv;
        }

        public byte[] Get(int len)
        {
            byte[] rv = new byte[len];
            Array.Copy(myBytes, myOffset, rv, 0, len);
            myOffset += len;
            return rv;
        }

        /// <summary>
        /// A zero length yields null, not an empty array.
        /// </summary>
        public byte[] GetBytes16()
        {
            int tmp = Get16();
            if (tmp == 0)
            {
                return null;
            }
            byte[] rv = Get(tmp);
            return rv;
        }

        /// <summary>
        /// Decodes the length bytes in place with StringLib.BytesToStr; a zero length gives
        /// string.Empty.
        /// </summary>
        public string GetStr16()
        {
            int tmp = Get16();
            string rv;
            if (tmp == 0)
            {
                rv = string.Empty;
            }
            else
            {
                rv = StringLib.BytesToStr(myBytes, myOffset, tmp);
            }
            myOffset += tmp;
            return rv;
        }

        /// <summary>
        /// Reverses PutIPEndPoint: the address length byte decides whether the IPAddress is built
        /// from 4 or 16 bytes.
        /// </summary>
        public IPEndPoint GetIPEndPoint()
        {
            int addrlen = myBytes[myOffset];
            byte[] addr = new byte[addrlen];
            Array.Copy(myBytes, myOffset + 1, addr, 0, addrlen);
            int port = Utils.Int16u(myBytes, myOffset + 1 + addrlen);
            myOffset += 1 + addrlen + 2;
            IPEndPoint rv = new IPEndPoint(new IPAddress(addr), port);
            return rv;
        }

        /// <summary>
        /// Reads the width of T's underlying type, as PutEnum wrote it. Other types log NEVER_HERE,
        /// consume nothing and return default(T).
        /// </summary>
        public T GetEnum<T>()
        {
            Type TargetType = typeof(T);
            switch (Type.GetTypeCode(TargetType))
            {
                case TypeCode.UInt32:
                    return (T)Enum.ToObject(TargetType, Get32u());
                case TypeCode.Int32:
                    return (T)Enum.ToObject(TargetType, Get32());
                case TypeCode.UInt16:
                    return (T)Enum.ToObject(TargetType, Get16u());
                case TypeCode.Int16:
                    return (T)Enum.ToObject(TargetType, Get16());
                case TypeCode.Byte:
                    return (T)Enum.ToObject(TargetType, GetByte());
                default:
                    D.NeverHere();
                    break;
            }
            return default(T);
        }

        /// <summary>
        /// Same value as Remaining.
        /// </summary>
        public int Remain => myBytes.Length - myOffset;

        public byte[] GetBufferBytes()
        {
            return myBytes;
        }

        public int BufferOffset => myOffset;
    }

    /// <summary>
    /// Shared helpers. Int16/32/64 and PutInt16/32/64 use network byte order (big-endian), the
    /// order BitFields packs in, for every number on the wire.
    /// </summary>
    static class Utils
    {
        /// <summary>
        /// The stopwatch starts when the static fields of Utils are initialized, which happens
        /// before their first use.
        /// </summary>
        private static readonly Stopwatch AppWatch = Stopwatch.StartNew();

        /// <summary>
        /// Milliseconds since the program started; never goes backward.
        /// </summary>
        public static long AppMilliSec => AppWatch.ElapsedMilliseconds;

        /// <summary>
        /// True when the calling thread is running a Windows Forms message loop.
        /// </summary>
        public static bool IsUIThread => Application.MessageLoop;

        /// <summary>
        /// Nulls the caller's reference before disposing, so a repeated or reentrant call sees null
        /// and does nothing. Exceptions from Dispose are logged and not thrown.
        /// </summary>
        public static void SafeDispose<T>(ref T obj) where T : IDisposable
        {
            T tmp = obj;
            obj = default(T);
            if (tmp == null)
                return;
            try
            {
                tmp.Dispose();
            }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.ERROR, e);
            }
        }

        public static void SafeClear<T>(ref LinkedList<T> list)
        {
            list?.Clear();
            list = null;
        }

        public static void SafeClear<T>(ref Queue<T> queue)
        {
            queue?.Clear();
            queue = null;
        }

        public static bool IsNull<T>(T obj) => obj == null;
        public static bool IsArrayEmpty<T>(T[] arr) => arr == null || arr.Length == 0;
        public static bool IsListEmpty<T>(ICollection<T> list) => list == null || list.Count == 0;

        /// <summary>
        /// Two nulls are equal and a null never equals a non-null array; otherwise the lengths are
        /// compared and then the bytes.
        /// </summary>
        public static bool IsArrayEqual(byte[] lhs, byte[] rhs)
        {
            if (lhs == null || rhs == null)
                return lhs == rhs;
            return lhs.Length == rhs.Length && lhs.SequenceEqual(rhs);
        }

        /// <summary>
        /// Missing keys give default (null for the user maps).
        /// </summary>
        public static V GetValue<K, V>(this Dictionary<K, V> dict, K key)
        {
            V value;
            dict.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// Milliseconds from dt to now; DateTime.MinValue gives a very large number.
        /// </summary>
        public static long GetElapsedNow(this DateTime dt)
        {
            return (long)(DateTime.Now - dt).TotalMilliseconds;
        }

        public static TimeSpan MilliSec2TimeSpan(long ms) => TimeSpan.FromMilliseconds(ms);

        /// <summary>
        /// Playback position as h:mm:ss.
        /// </summary>
        public static string GetFormattedTime(int ms)
        {
            // Hours do not wrap at 24 and negative input counts as zero: 3725000 ms gives 1:02:05
            // and 90000000 ms gives 25:00:00.
            TimeSpan t = TimeSpan.FromMilliseconds(Math.Max(ms, 0));
            return ((int)t.TotalHours).ToString() + t.ToString(@"\:mm\:ss");
        }

        public static string GetNowString(bool WithMilliSec)
        {
            return DateTime.Now.ToString(WithMilliSec ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Byte count in megabytes, right-aligned to width characters, e.g. "   1.50M".
        /// </summary>
        public static string IntToMegaStr(long value, int width)
        {
            return (value / 1048576.0).ToString("0.00").PadLeft(width) + "M";
        }

        /// <summary>
        /// Division rounded up: Div1(100, 8) is 13.
        /// </summary>
        public static int Div1(int value, int divisor) => (value + divisor - 1) / divisor;

        public static string GetExeName()
        {
            // Falls back to the executing assembly when no entry assembly exists; only the file
            // name is returned.
            Assembly asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return Path.GetFileName(asm.Location);
        }

        /// <summary>
        /// Joins a folder and a relative path written with '\' so it works on any platform.
        /// </summary>
        public static string MakePath(string dir, string sub)
        {
            return Path.Combine(dir, sub.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Creates the folder that will hold the file FileName.
        /// </summary>
        public static void MakeDirPath(string FileName)
        {
            // GetFullPath first resolves a relative name against the current directory. A name at
            // a drive root has no directory, so nothing is created, and CreateDirectory leaves
            // existing folders alone.
            string dir = Path.GetDirectoryName(Path.GetFullPath(FileName));
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
        }

        public static short Int16(byte[] buf, int offset)
        {
            // Reads two bytes high byte first: 0x12 0x34 gives 0x1234.
            return (short)((buf[offset] << 8) | buf[offset + 1]);
        }

        public static ushort Int16u(byte[] buf, int offset)
        {
            return (ushort)Int16(buf, offset);
        }

        public static int Int32(byte[] buf, int offset)
        {
            return (buf[offset] << 24) | (buf[offset + 1] << 16) | (buf[offset + 2] << 8) | buf[offset + 3];
        }

        public static long Int64(byte[] buf, int offset)
        {
            // The low half is cast to uint so its sign bit does not spread into the high half: 00
            // 00 00 00 FF FF FF FF gives 4294967295, not -1.
            return ((long)Int32(buf, offset) << 32) | (uint)Int32(buf, offset + 4);
        }

        public static void PutInt16(byte[] buf, int offset, short value)
        {
            // Only the low 16 bits are stored; the ushort overload writes the same bits through a
            // short cast.
            buf[offset] = (byte)(value >> 8);
            buf[offset + 1] = (byte)value;
        }

        public static void PutInt16(byte[] buf, int offset, ushort value)
        {
            PutInt16(buf, offset, (short)value);
        }

        public static void PutInt32(byte[] buf, int offset, int value)
        {
            buf[offset] = (byte)(value >> 24);
            buf[offset + 1] = (byte)(value >> 16);
            buf[offset + 2] = (byte)(value >> 8);
            buf[offset + 3] = (byte)value;
        }

        public static void PutInt64(byte[] buf, int offset, long value)
        {
            PutInt32(buf, offset, (int)(value >> 32));
            PutInt32(buf, offset + 4, (int)value);
        }

        public static byte[] GetMD5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(data);
            }
        }

        /// <summary>
        /// zlib stream (RFC 1950): 2-byte header, deflate data, Adler-32 of the input. Null on
        /// failure.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            try
            {
                var ms = new MemoryStream();
                // 0x78 0x9C is the common zlib header for deflate with a 32K window at default
                // level, and it passes the header check that Decompress makes.
                ms.WriteByte(0x78);
                ms.WriteByte(0x9C);
                // leaveOpen keeps ms usable after the DeflateStream is disposed. Disposal must
                // come first so the final block is written before the checksum.
                using (var deflate = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionLevel.Optimal, true))
                {
                    deflate.Write(data, 0, data.Length);
                }
                byte[] adler = new byte[4];
                // The Adler-32 of the uncompressed input goes last, big-endian.
                PutInt32(adler, 0, (int)Adler32(data));
                ms.Write(adler, 0, 4);
                return ms.ToArray();
            }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.ERROR, e);
                return null;
            }
        }

        /// <summary>
        /// Reverses Compress; null when the data is not a valid zlib stream.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            try
            {
                // Rejects input shorter than the header plus checksum, a method other than deflate
                // in the low nibble of byte 0, or a two-byte header not divisible by 31. 0x789C is
                // 30876 = 31 * 996, so Compress output passes.
                if (data.Length < 6 || (data[0] & 0x0F) != 8 || ((data[0] << 8) | data[1]) % 31 != 0)
                    return null;
                var output = new MemoryStream();
                // Drops the 2-byte header and the 4-byte trailer and inflates only the deflate
                // data between them.
                using (var deflate = new System.IO.Compression.DeflateStream(new MemoryStream(data, 2, data.Length - 6), System.IO.Compression.CompressionMode.Decompress))
                {
                    deflate.CopyTo(output);
                }
                byte[] rv = output.ToArray();
                // A checksum mismatch on the inflated bytes means the data is corrupt, so null is
                // returned.
                if ((uint)Int32(data, data.Length - 4) != Adler32(rv))
                    return null;
                return rv;
            }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.ERROR, e);
                return null;
            }
        }

        private static uint Adler32(byte[] data)
        {
            // a is 1 plus the sum of the bytes and b is the running sum of the a values, both mod
            // 65521, the largest prime below 2^16. Empty input gives 1, and the single byte 1
            // gives 0x00020002.
            uint a = 1, b = 0;
            foreach (byte v in data)
            {
                a = (a + v) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        /// <summary>
        /// Plays 16-bit mono PCM faster by taking every speed-th sample: at 2x, 4800 bytes become
        /// 2400.
        /// </summary>
        public static byte[] ApplyAudio16Speed(byte[] pcm, float speed)
        {
            // A trailing odd byte is ignored.
            int samples = pcm.Length / 2;
            // Below 1 the output grows and samples repeat: at 0.5 each input sample appears twice.
            int count = (int)(samples / speed);
            byte[] rv = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                // The clamp keeps rounding near the end from reading past the last sample.
                int src = Math.Min((int)(i * speed), samples - 1);
                rv[i * 2] = pcm[src * 2];
                rv[i * 2 + 1] = pcm[src * 2 + 1];
            }
            return rv;
        }
    }
}

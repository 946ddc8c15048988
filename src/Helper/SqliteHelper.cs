/*
 * Wraps the native SQLCipher build of SQLite through P/Invoke. SqliteHelper holds one connection
 * handle: it opens the file with sqlite3_open_v2, can apply an encryption key, and then either
 * runs SQL directly with sqlite3_exec or prepares it into a SqlCursor. Each SqlCursor owns one
 * prepared statement and moves through result rows with reset and step, binding parameters and
 * reading columns. The public constants mirror SQLite's open flags, result codes, extended result
 * codes and authorizer action codes, so callers can compare them with GetLastSqlCode. The expected
 * order is OpenOrCreate, then SubmitKey for an encrypted file, then queries, then CloseDataBase.
 */
using System;
using System.IO;
using System.Security;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;

namespace AITranslate.Helper
{
    /// <summary>
    /// 操作SQLCipher的辅助类库
    /// </summary>
    public class SqliteHelper
    {
        /// <summary>
        /// Native sqlite3* connection handle. IntPtr.Zero means no connection is open, and every
        /// instance method checks for it first, returning false or null or doing nothing.
        /// </summary>
        private IntPtr mSqlDbPointer;
        /// <summary>
        /// Set to true only when sqlite3_key or sqlite3_rekey returned SQLITE_OK on the current
        /// connection. CloseDataBase clears it, so a reopened file needs its key again.
        /// </summary>
        private bool mIsKeySubmitted;
        /// <summary>
        /// Mode chosen by the last OpenOrCreate; a failed open leaves it true.
        /// </summary>
        private bool mIsReadonly;
        /// <summary>
        /// Busy-wait limit handed to sqlite3_busy_timeout by the last successful open; a failed
        /// open resets it to 0.
        /// </summary>
        private int mQueryTimeoutMs;
        /// <summary>
        /// Result of the most recent connection-level native call (open, busy timeout, close, key,
        /// rekey, exec, prepare); cursor operations do not update it. It starts as SQLITE_ERROR, so
        /// nothing reads as success before any call is made.
        /// </summary>
        private int mLastSqlCode;
        /// <summary>
        /// Path of the last successful open; it is set back to empty when an open fails.
        /// </summary>
        private string mDbPath = "";

        #region 打开方式
        /// <summary>
        /// Flags are combined with bitwise OR. For example, OpenOrCreate's writable mode is 0x4 |
        /// 0x2 | 0x8000 = 0x8006, and its read-only mode is 0x1 | 0x8000 = 0x8001.
        /// </summary>
        public static readonly int SQLITE_OPEN_READONLY = 0x00000001;  /* Ok for sqlite3_open_v2() */
        public static readonly int SQLITE_OPEN_READWRITE = 0x00000002;  /* Ok for sqlite3_open_v2() */
        public static readonly int SQLITE_OPEN_CREATE = 0x00000004;  /* Ok for sqlite3_open_v2() */
        public static readonly int SQLITE_OPEN_DELETEONCLOSE = 0x00000008;  /* VFS only */
        public static readonly int SQLITE_OPEN_EXCLUSIVE = 0x00000010;  /* VFS only */
        public static readonly int SQLITE_OPEN_AUTOPROXY = 0x00000020;  /* VFS only */
        public static readonly int SQLITE_OPEN_URI = 0x00000040;  /* Ok for sqlite3_open_v2() */
        public static readonly int SQLITE_OPEN_MEMORY = 0x00000080;  /* Ok for sqlite3_open_v2() */
        public static readonly int SQLITE_OPEN_MAIN_DB = 0x00000100;  /* VFS only */
        public static readonly int SQLITE_OPEN_TEMP_DB = 0x00000200;  /* VFS only */
        public static readonly int SQLITE_OPEN_TRANSIENT_DB = 0x00000400;  /* VFS only */
        public static readonly int SQLITE_OPEN_MAIN_JOURNAL = 0x00000800;  /* VFS only */
        public static readonly int SQLITE_OPEN_TEMP_JOURNAL = 0x00001000;  /* VFS only */
        public static readonly int SQLITE_OPEN_SUBJOURNAL = 0x00002000;  /* VFS only */
        public static readonly int SQLITE_OPEN_SUPER_JOURNAL = 0x00004000;  /* VFS only */
        public static readonly int SQLITE_OPEN_NOMUTEX = 0x00008000;  /* Ok for sqlite3_open_v2() */
        public static readonly int SQLITE_OPEN_FULLMUTEX = 0x00010000;  /* Ok for sqlite3_open_v2() */
        public static readonly int SQLITE_OPEN_SHAREDCACHE = 0x00020000;  /* Ok for sqlite3_open_v2() */
        public static readonly int SQLITE_OPEN_PRIVATECACHE = 0x00040000;  /* Ok for sqlite3_open_v2() */
        public static readonly int SQLITE_OPEN_WAL = 0x00080000;  /* VFS only */
        public static readonly int SQLITE_OPEN_NOFOLLOW = 0x01000000;  /* Ok for sqlite3_open_v2() */
        public static readonly int SQLITE_OPEN_EXRESCODE = 0x02000000;  /* Extended result codes */
        #endregion

        #region 操作结果码
        /// <summary>
        /// Primary result codes. SQLITE_ROW and SQLITE_DONE are the two non-error outcomes of
        /// sqlite3_step: SqlCursor.Step accepts both, while MoveToFirst and MoveToNext accept only
        /// SQLITE_ROW.
        /// </summary>
        public static readonly int SQLITE_OK = 0;   /* Successful result */
        public static readonly int SQLITE_ERROR = 1;   /* Generic error */
        public static readonly int SQLITE_INTERNAL = 2;   /* Internal logic error in SQLite */
        public static readonly int SQLITE_PERM = 3;   /* Access permission denied */
        public static readonly int SQLITE_ABORT = 4;   /* Callback routine requested an abort */
        public static readonly int SQLITE_BUSY = 5;   /* The database file is locked */
        public static readonly int SQLITE_LOCKED = 6;   /* A table in the database is locked */
        public static readonly int SQLITE_NOMEM = 7;   /* A malloc() failed */
        public static readonly int SQLITE_READONLY = 8;   /* Attempt to write a readonly database */
        public static readonly int SQLITE_INTERRUPT = 9;   /* Operation terminated by sqlite3_interrupt()*/
        public static readonly int SQLITE_IOERR = 10;   /* Some kind of disk I/O error occurred */
        public static readonly int SQLITE_CORRUPT = 11;   /* The database disk image is malformed */
        public static readonly int SQLITE_NOTFOUND = 12;   /* Unknown opcode in sqlite3_file_control() */
        public static readonly int SQLITE_FULL = 13;   /* Insertion failed because database is full */
        public static readonly int SQLITE_CANTOPEN = 14;   /* Unable to open the database file */
        public static readonly int SQLITE_PROTOCOL = 15;   /* Database lock protocol error */
        public static readonly int SQLITE_EMPTY = 16;   /* Internal use only */
        public static readonly int SQLITE_SCHEMA = 17;   /* The database schema changed */
        public static readonly int SQLITE_TOOBIG = 18;   /* String or BLOB exceeds size limit */
        public static readonly int SQLITE_CONSTRAINT = 19;   /* Abort due to constraint violation */
        public static readonly int SQLITE_MISMATCH = 20;   /* Data type mismatch */
        public static readonly int SQLITE_MISUSE = 21;   /* Library used incorrectly */
        public static readonly int SQLITE_NOLFS = 22;   /* Uses OS features not supported on host */
        public static readonly int SQLITE_AUTH = 23;   /* Authorization denied */
        public static readonly int SQLITE_FORMAT = 24;   /* Not used */
        public static readonly int SQLITE_RANGE = 25;   /* 2nd parameter to sqlite3_bind out of range */
        public static readonly int SQLITE_NOTADB = 26;   /* File opened that is not a database file */
        public static readonly int SQLITE_NOTICE = 27;   /* Notifications from sqlite3_log() */
        public static readonly int SQLITE_WARNING = 28;   /* Warnings from sqlite3_log() */
        public static readonly int SQLITE_ROW = 100;   /* sqlite3_step() has another row ready */
        public static readonly int SQLITE_DONE = 101;   /* sqlite3_step() has finished executing */
        #endregion

        #region 扩充操作结果码
        /// <summary>
        /// Each extended code keeps its primary code in the low byte and a subcode above it. For
        /// example, SQLITE_CONSTRAINT_UNIQUE = 19 | (8 &lt;&lt; 8) = 2067, and 2067 &amp; 0xFF
        /// gives back 19. Static readonly fields are initialized in textual order, so these must
        /// stay below the primary codes they read; otherwise they would see 0.
        /// </summary>
        public static readonly int SQLITE_OK_LOAD_PERMANENTLY = (SQLITE_OK | (1 << 8));
        public static readonly int SQLITE_AUTH_USER = (SQLITE_AUTH | (1 << 8));
        public static readonly int SQLITE_WARNING_AUTOINDEX = (SQLITE_WARNING | (1 << 8));
        public static readonly int SQLITE_ABORT_ROLLBACK = (SQLITE_ABORT | (2 << 8));
        public static readonly int SQLITE_LOCKED_SHAREDCACHE = (SQLITE_LOCKED | (1 << 8));
        public static readonly int SQLITE_LOCKED_VTAB = (SQLITE_LOCKED | (2 << 8));
        public static readonly int SQLITE_NOTICE_RECOVER_WAL = (SQLITE_NOTICE | (1 << 8));
        public static readonly int SQLITE_NOTICE_RECOVER_ROLLBACK = (SQLITE_NOTICE | (2 << 8));
        public static readonly int SQLITE_ERROR_MISSING_COLLSEQ = (SQLITE_ERROR | (1 << 8));
        public static readonly int SQLITE_ERROR_RETRY = (SQLITE_ERROR | (2 << 8));
        public static readonly int SQLITE_ERROR_SNAPSHOT = (SQLITE_ERROR | (3 << 8));
        public static readonly int SQLITE_BUSY_RECOVERY = (SQLITE_BUSY | (1 << 8));
        public static readonly int SQLITE_BUSY_SNAPSHOT = (SQLITE_BUSY | (2 << 8));
        public static readonly int SQLITE_BUSY_TIMEOUT = (SQLITE_BUSY | (3 << 8));
        public static readonly int SQLITE_CORRUPT_VTAB = (SQLITE_CORRUPT | (1 << 8));
        public static readonly int SQLITE_CORRUPT_SEQUENCE = (SQLITE_CORRUPT | (2 << 8));
        public static readonly int SQLITE_CORRUPT_INDEX = (SQLITE_CORRUPT | (3 << 8));
        public static readonly int SQLITE_READONLY_RECOVERY = (SQLITE_READONLY | (1 << 8));
        public static readonly int SQLITE_READONLY_CANTLOCK = (SQLITE_READONLY | (2 << 8));
        public static readonly int SQLITE_READONLY_ROLLBACK = (SQLITE_READONLY | (3 << 8));
        public static readonly int SQLITE_READONLY_DBMOVED = (SQLITE_READONLY | (4 << 8));
        public static readonly int SQLITE_READONLY_CANTINIT = (SQLITE_READONLY | (5 << 8));
        public static readonly int SQLITE_READONLY_DIRECTORY = (SQLITE_READONLY | (6 << 8));
        public static readonly int SQLITE_CANTOPEN_NOTEMPDIR = (SQLITE_CANTOPEN | (1 << 8));
        public static readonly int SQLITE_CANTOPEN_ISDIR = (SQLITE_CANTOPEN | (2 << 8));
        public static readonly int SQLITE_CANTOPEN_FULLPATH = (SQLITE_CANTOPEN | (3 << 8));
        public static readonly int SQLITE_CANTOPEN_CONVPATH = (SQLITE_CANTOPEN | (4 << 8));
        public static readonly int SQLITE_CANTOPEN_DIRTYWAL = (SQLITE_CANTOPEN | (5 << 8));
        public static readonly int SQLITE_CANTOPEN_SYMLINK = (SQLITE_CANTOPEN | (6 << 8));
        public static readonly int SQLITE_CONSTRAINT_CHECK = (SQLITE_CONSTRAINT | (1 << 8));
        public static readonly int SQLITE_CONSTRAINT_COMMITHOOK = (SQLITE_CONSTRAINT | (2 << 8));
        public static readonly int SQLITE_CONSTRAINT_FOREIGNKEY = (SQLITE_CONSTRAINT | (3 << 8));
        public static readonly int SQLITE_CONSTRAINT_FUNCTION = (SQLITE_CONSTRAINT | (4 << 8));
        public static readonly int SQLITE_CONSTRAINT_NOTNULL = (SQLITE_CONSTRAINT | (5 << 8));
        public static readonly int SQLITE_CONSTRAINT_PRIMARYKEY = (SQLITE_CONSTRAINT | (6 << 8));
        public static readonly int SQLITE_CONSTRAINT_TRIGGER = (SQLITE_CONSTRAINT | (7 << 8));
        public static readonly int SQLITE_CONSTRAINT_UNIQUE = (SQLITE_CONSTRAINT | (8 << 8));
        public static readonly int SQLITE_CONSTRAINT_VTAB = (SQLITE_CONSTRAINT | (9 << 8));
        public static readonly int SQLITE_CONSTRAINT_ROWID = (SQLITE_CONSTRAINT | (10 << 8));
        public static readonly int SQLITE_CONSTRAINT_PINNED = (SQLITE_CONSTRAINT | (11 << 8));
        public static readonly int SQLITE_CONSTRAINT_DATATYPE = (SQLITE_CONSTRAINT | (12 << 8));
        public static readonly int SQLITE_IOERR_READ = (SQLITE_IOERR | (1 << 8));
        public static readonly int SQLITE_IOERR_SHORT_READ = (SQLITE_IOERR | (2 << 8));
        public static readonly int SQLITE_IOERR_WRITE = (SQLITE_IOERR | (3 << 8));
        public static readonly int SQLITE_IOERR_FSYNC = (SQLITE_IOERR | (4 << 8));
        public static readonly int SQLITE_IOERR_DIR_FSYNC = (SQLITE_IOERR | (5 << 8));
        public static readonly int SQLITE_IOERR_TRUNCATE = (SQLITE_IOERR | (6 << 8));
        public static readonly int SQLITE_IOERR_FSTAT = (SQLITE_IOERR | (7 << 8));
        public static readonly int SQLITE_IOERR_UNLOCK = (SQLITE_IOERR | (8 << 8));
        public static readonly int SQLITE_IOERR_RDLOCK = (SQLITE_IOERR | (9 << 8));
        public static readonly int SQLITE_IOERR_DELETE = (SQLITE_IOERR | (10 << 8));
        public static readonly int SQLITE_IOERR_BLOCKED = (SQLITE_IOERR | (11 << 8));
        public static readonly int SQLITE_IOERR_NOMEM = (SQLITE_IOERR | (12 << 8));
        public static readonly int SQLITE_IOERR_ACCESS = (SQLITE_IOERR | (13 << 8));
        public static readonly int SQLITE_IOERR_CHECKRESERVEDLOCK = (SQLITE_IOERR | (14 << 8));
        public static readonly int SQLITE_IOERR_LOCK = (SQLITE_IOERR | (15 << 8));
        public static readonly int SQLITE_IOERR_CLOSE = (SQLITE_IOERR | (16 << 8));
        public static readonly int SQLITE_IOERR_DIR_CLOSE = (SQLITE_IOERR | (17 << 8));
        public static readonly int SQLITE_IOERR_SHMOPEN = (SQLITE_IOERR | (18 << 8));
        public static readonly int SQLITE_IOERR_SHMSIZE = (SQLITE_IOERR | (19 << 8));
        public static readonly int SQLITE_IOERR_SHMLOCK = (SQLITE_IOERR | (20 << 8));
        public static readonly int SQLITE_IOERR_SHMMAP = (SQLITE_IOERR | (21 << 8));
        public static readonly int SQLITE_IOERR_SEEK = (SQLITE_IOERR | (22 << 8));
        public static readonly int SQLITE_IOERR_DELETE_NOENT = (SQLITE_IOERR | (23 << 8));
        public static readonly int SQLITE_IOERR_MMAP = (SQLITE_IOERR | (24 << 8));
        public static readonly int SQLITE_IOERR_GETTEMPPATH = (SQLITE_IOERR | (25 << 8));
        public static readonly int SQLITE_IOERR_CONVPATH = (SQLITE_IOERR | (26 << 8));
        public static readonly int SQLITE_IOERR_VNODE = (SQLITE_IOERR | (27 << 8));
        public static readonly int SQLITE_IOERR_AUTH = (SQLITE_IOERR | (28 << 8));
        public static readonly int SQLITE_IOERR_BEGIN_ATOMIC = (SQLITE_IOERR | (29 << 8));
        public static readonly int SQLITE_IOERR_COMMIT_ATOMIC = (SQLITE_IOERR | (30 << 8));
        public static readonly int SQLITE_IOERR_ROLLBACK_ATOMIC = (SQLITE_IOERR | (31 << 8));
        public static readonly int SQLITE_IOERR_DATA = (SQLITE_IOERR | (32 << 8));
        public static readonly int SQLITE_IOERR_CORRUPTFS = (SQLITE_IOERR | (33 << 8));
        #endregion

        #region 授权类型
        /// <summary>
        /// Action codes that SQLite passes to an authorizer callback. The trailing columns give the
        /// meaning of that callback's third and fourth string arguments for each action.
        /// SQLITE_INSERT, SQLITE_DELETE and SQLITE_UPDATE are also the operation codes an update
        /// hook receives.
        /// </summary>
        public static readonly int SQLITE_CREATE_INDEX = 1;  /* Index Name      Table Name      */
        public static readonly int SQLITE_CREATE_TABLE = 2;  /* Table Name      NULL            */
        public static readonly int SQLITE_CREATE_TEMP_INDEX = 3;  /* Index Name      Table Name      */
        public static readonly int SQLITE_CREATE_TEMP_TABLE = 4;  /* Table Name      NULL            */
        public static readonly int SQLITE_CREATE_TEMP_TRIGGER = 5;  /* Trigger Name    Table Name      */
        public static readonly int SQLITE_CREATE_TEMP_VIEW = 6;  /* View Name       NULL            */
        public static readonly int SQLITE_CREATE_TRIGGER = 7;  /* Trigger Name    Table Name      */
        public static readonly int SQLITE_CREATE_VIEW = 8;  /* View Name       NULL            */
        public static readonly int SQLITE_DELETE = 9;  /* Table Name      NULL            */
        public static readonly int SQLITE_DROP_INDEX = 10;  /* Index Name      Table Name      */
        public static readonly int SQLITE_DROP_TABLE = 11;  /* Table Name      NULL            */
        public static readonly int SQLITE_DROP_TEMP_INDEX = 12;  /* Index Name      Table Name      */
        public static readonly int SQLITE_DROP_TEMP_TABLE = 13;  /* Table Name      NULL            */
        public static readonly int SQLITE_DROP_TEMP_TRIGGER = 14;  /* Trigger Name    Table Name      */
        public static readonly int SQLITE_DROP_TEMP_VIEW = 15;  /* View Name       NULL            */
        public static readonly int SQLITE_DROP_TRIGGER = 16;  /* Trigger Name    Table Name      */
        public static readonly int SQLITE_DROP_VIEW = 17;  /* View Name       NULL            */
        public static readonly int SQLITE_INSERT = 18;  /* Table Name      NULL            */
        public static readonly int SQLITE_PRAGMA = 19;  /* Pragma Name     1st arg or NULL */
        public static readonly int SQLITE_READ = 20;  /* Table Name      Column Name     */
        public static readonly int SQLITE_SELECT = 21;  /* NULL            NULL            */
        public static readonly int SQLITE_TRANSACTION = 22;  /* Operation       NULL            */
        public static readonly int SQLITE_UPDATE = 23;  /* Table Name      Column Name     */
        public static readonly int SQLITE_ATTACH = 24;  /* Filename        NULL            */
        public static readonly int SQLITE_DETACH = 25;  /* Database Name   NULL            */
        public static readonly int SQLITE_ALTER_TABLE = 26;  /* Database Name   Table Name      */
        public static readonly int SQLITE_REINDEX = 27;  /* Index Name      NULL            */
        public static readonly int SQLITE_ANALYZE = 28;  /* Table Name      NULL            */
        public static readonly int SQLITE_CREATE_VTABLE = 29;  /* Table Name      Module Name     */
        public static readonly int SQLITE_DROP_VTABLE = 30;  /* Table Name      Module Name     */
        public static readonly int SQLITE_FUNCTION = 31;  /* NULL            Function Name   */
        public static readonly int SQLITE_SAVEPOINT = 32;  /* Operation       Savepoint Name  */
        public static readonly int SQLITE_COPY = 0;  /* No longer used */
        public static readonly int SQLITE_RECURSIVE = 33;  /* NULL            NULL            */
        #endregion

        #region 数据类型常量
        /// <summary>
        /// Destructor arguments for the bind calls. SQLITE_STATIC (0) promises that the buffer
        /// stays valid for as long as the statement uses it. SQLITE_TRANSIENT (-1) makes SQLite
        /// copy the value before the bind returns, which BindText and BindBlob need because a
        /// marshaled managed array is pinned only for the duration of the call.
        /// </summary>
        public static readonly IntPtr SQLITE_STATIC = new IntPtr(0L);
        public static readonly IntPtr SQLITE_TRANSIENT = new IntPtr(-1L);
        #endregion

        /// <summary>
        /// Owns a single sqlite3_stmt handle, usually obtained from GetQueryCursor, and finalizes
        /// it in Close or in the finalizer. Column getters read the row produced by the last step
        /// that returned SQLITE_ROW. Once the handle is zero, every method returns its default.
        /// </summary>
        public class SqlCursor
        {
            /// <summary>
            /// Cursor对象指针
            /// </summary>
            private IntPtr mSqlCursor;

            /// <summary>
            /// Creates a cursor with no statement. Every method then returns false, 0, an empty
            /// string or -1, or does nothing; GetBlob returns a one-byte array.
            /// </summary>
            public SqlCursor()
            {
                mSqlCursor = IntPtr.Zero;
            }

            public SqlCursor(IntPtr sqlStmt)
            {
                // Because a read-only statement is stepped once here, a SELECT with ? placeholders
                // has already run with all parameters NULL. To use bound values, call Reset, bind,
                // then MoveToNext, or bind and call MoveToFirst; sqlite3_reset keeps existing
                // bindings.
                mSqlCursor = sqlStmt;
                // 只读的查询语句移动到首行；写入语句等绑定参数后由 Step 执行
                if (NativeMethods.sqlite3_stmt_readonly(sqlStmt) != 0)
                    MoveToFirst();
            }

            /// <summary>
            /// Releases the statement if Close was never called. Close zeroes the field first, so
            /// the statement is never finalized twice.
            /// </summary>
            ~SqlCursor()
            {
                if (mSqlCursor != IntPtr.Zero)
                    NativeMethods.sqlite3_finalize(mSqlCursor);
            }


            /// <summary>
            /// 移动到未查找之前的时候
            /// </summary>
            /// <returns></returns>
            public bool MoveToBeforeFirst()
            {
                // sqlite3_reset rewinds the statement to before its first row and keeps its
                // bindings, so the next MoveToNext yields row one. The reset also returns the
                // error from a failed previous step, so false can come from that earlier step.
                if (mSqlCursor == IntPtr.Zero)
                    return false;

                return (NativeMethods.sqlite3_reset(mSqlCursor) == SQLITE_OK);
            }

            /// <summary>
            /// 移动到首行
            /// </summary>
            /// <returns></returns>
            public bool MoveToFirst()
            {
                // Rewinds and then steps once. It returns true only when that step produced a row,
                // so an empty result returns false. A write statement also returns false, after
                // the step has already executed it again.
                if (mSqlCursor == IntPtr.Zero)
                    return false;

                if (NativeMethods.sqlite3_reset(mSqlCursor) != SQLITE_OK)
                    return false;

                return NativeMethods.sqlite3_step(mSqlCursor) == SQLITE_ROW;
            }

            /// <summary>
            /// 移动到下一行
            /// </summary>
            /// <returns></returns>
            public bool MoveToNext()
            {
                // Steps one row. It returns false both at the end (SQLITE_DONE) and on an error
                // such as SQLITE_BUSY, and the two cases are not told apart here.
                if (mSqlCursor == IntPtr.Zero)
                    return false;

                return NativeMethods.sqlite3_step(mSqlCursor) == SQLITE_ROW;
            }

            /// <summary>
            /// 关闭Cursor对象
            /// </summary>
            public void Close()
            {
                // Finalizing and then zeroing the handle makes further Close calls, and the
                // finalizer, do nothing.
                if (mSqlCursor == IntPtr.Zero)
                    return;

                NativeMethods.sqlite3_finalize(mSqlCursor);
                mSqlCursor = IntPtr.Zero;
            }

            /// <summary>
            /// 重置Cursor对象
            /// </summary>
            public void Reset()
            {
                // The reset result is discarded; bindings survive the reset and apply to the next
                // run.
                if (mSqlCursor == IntPtr.Zero)
                    return;

                NativeMethods.sqlite3_reset(mSqlCursor);
            }

            /// <summary>
            /// 步进当前Cursor对象
            /// </summary>
            public bool Step()
            {
                // Returns true for both SQLITE_ROW and SQLITE_DONE, which suits INSERT, UPDATE and
                // DELETE. For a query, true does not mean that a row is available. Constraint
                // violations, busy timeouts and other errors give false.
                if (mSqlCursor == IntPtr.Zero)
                    return false;

                int iCode = NativeMethods.sqlite3_step(mSqlCursor);
                return iCode == SQLITE_DONE || iCode == SQLITE_ROW;
            }

            /// <summary>
            /// 绑定能数据类型的值
            /// </summary>
            /// <param name="index">参数索引</param>
            /// <param name="value">值</param>
            public void BindInt(int index, int value)
            {
                // Bind parameter indexes start at 1, unlike the zero-based column getters. The
                // native result is discarded, so an out-of-range index (SQLITE_RANGE) or a bind on
                // a statement that has been stepped and not reset goes unreported.
                if (mSqlCursor == IntPtr.Zero)
                    return;

                NativeMethods.sqlite3_bind_int(mSqlCursor, index, value);
            }

            /// <summary>
            /// 绑定能数据类型的值
            /// </summary>
            /// <param name="index">参数索引</param>
            /// <param name="value">值</param>
            public void BindDouble(int index, double value)
            {
                // Follows the same index and error rules as BindInt.
                if (mSqlCursor == IntPtr.Zero)
                    return;

                NativeMethods.sqlite3_bind_double(mSqlCursor, index, value);
            }

            /// <summary>
            /// 绑定能数据类型的值
            /// </summary>
            /// <param name="index">参数索引</param>
            /// <param name="value">值</param>
            public void BindText(int index, string value)
            {
                if (mSqlCursor == IntPtr.Zero)
                    return;

                // Passes the UTF-8 bytes with an explicit byte length, so no terminator is needed.
                // For example, "héllo" becomes 6 bytes. A null string makes GetBytes throw; use
                // BindNull for SQL NULL.
                UTF8Encoding utf8 = new UTF8Encoding();
                byte[] bytes = utf8.GetBytes(value);
                NativeMethods.sqlite3_bind_text(mSqlCursor, index, bytes, bytes.Length, SQLITE_TRANSIENT);
            }

            /// <summary>
            /// 绑定能数据类型的值
            /// </summary>
            /// <param name="index">参数索引</param>
            /// <param name="value">值</param>
            public void BindBlob(int index, byte[] value)
            {
                // The length comes from value.Length, so a null array throws before any native
                // call; use BindNull for SQL NULL.
                if (mSqlCursor == IntPtr.Zero)
                    return;

                NativeMethods.sqlite3_bind_blob(mSqlCursor, index, value, value.Length, SQLITE_TRANSIENT);
            }

            /// <summary>
            /// 绑定能数据类型的值
            /// </summary>
            /// <param name="index">参数索引</param>
            public void BindNull(int index)
            {
                if (mSqlCursor == IntPtr.Zero)
                    return;

                // Binds SQL NULL at the one-based parameter index, with the same unchecked result
                // as the other binds.
                NativeMethods.sqlite3_bind_null(mSqlCursor, index);
            }

            /// <summary>
            /// 确定否存在行
            /// </summary>
            /// <returns></returns>
            public bool ExistRow()
            {
                // Checks whether the result has at least one row, and leaves the cursor on the
                // first row afterwards. On a write statement, each step it takes executes that
                // statement again.
                bool ret = false;
                if (mSqlCursor == IntPtr.Zero)
                    return ret;

                // Example with a 3-row result: the reset is followed by one MoveToNext returning
                // true, iCount becomes 1 and the loop stops. MoveToFirst then repositions to row
                // one, and the method returns true.
                MoveToBeforeFirst();
                int iCount = 0;
                while (iCount <= 0 && MoveToNext())
                    iCount++;

                MoveToFirst();
                ret = (iCount > 0);
                return ret;
            }

            /// <summary>
            /// 获取行数量（注意：如果行数比较多，比较耗时）
            /// </summary>
            /// <returns></returns>
            public int GetRowCount()
            {
                // Counts rows by walking the whole result, so it costs one full extra pass, and it
                // leaves the cursor on the first row.
                int ret = 0;
                if (mSqlCursor == IntPtr.Zero)
                    return ret;

                // Example with 3 rows: MoveToNext returns true three times and then hits
                // SQLITE_DONE, so 3 is returned. An error partway through ends the loop early and
                // undercounts.
                MoveToBeforeFirst();
                while (MoveToNext())
                    ret++;

                MoveToFirst();
                return ret;
            }

            /// <summary>
            /// 获取列数量
            /// </summary>
            /// <returns></returns>
            public int GetColumnCount()
            {
                // The column count is known from the prepared statement without stepping, and it
                // is 0 for statements that return no data, such as INSERT.
                if (mSqlCursor == IntPtr.Zero)
                    return 0;

                return NativeMethods.sqlite3_column_count(mSqlCursor);
            }

            /// <summary>
            /// 根据列索引获取列名（列索引从零开始）
            /// </summary>
            /// <param name="columnIndex">列索引</param>
            /// <returns></returns>
            public string GetColumnName(int columnIndex)
            {
                if (mSqlCursor == IntPtr.Zero)
                    return "";

                try
                {
                    // SQLite owns the UTF-16 name buffer, and PtrToStringUni copies it. An
                    // out-of-range index gives a null pointer, for which PtrToStringUni returns
                    // null rather than "". The catch only handles managed exceptions.
                    return Marshal.PtrToStringUni(NativeMethods.sqlite3_column_name16(mSqlCursor, columnIndex));
                }
                catch (Exception)
                {
                    return "";
                }
            }

            /// <summary>
            /// 根据列索引获取列类型
            /// </summary>
            /// <param name="columnIndex"></param>
            /// <returns></returns>
            public int GetColumnType(int columnIndex)
            {
                // Returns SQLite's fundamental type code for the value in the current row: 1
                // integer, 2 float, 3 text, 4 blob, 5 null. It can differ from row to row within
                // one column. -1 means the cursor has no statement.
                if (mSqlCursor == IntPtr.Zero)
                    return -1;

                try
                {
                    return NativeMethods.sqlite3_column_type(mSqlCursor, columnIndex);
                }
                catch (Exception)
                {
                    return -1;
                }
            }

            /// <summary>
            /// 根据列索引获取列的value（列索引从零开始）
            /// </summary>
            /// <param name="columnIndex">列索引</param>
            /// <returns></returns>
            public int GetInt(int columnIndex)
            {
                if (mSqlCursor == IntPtr.Zero)
                    return 0;

                // SQLite converts the stored value: NULL reads as 0, numeric text is parsed, and a
                // 64-bit integer is truncated to its low 32 bits.
                int ret = NativeMethods.sqlite3_column_int(mSqlCursor, columnIndex);
                return ret;
            }

            /// <summary>
            /// 根据列索引获取列的value（列索引从零开始）
            /// </summary>
            /// <param name="columnIndex">列索引</param>
            /// <returns></returns>
            public double GetDouble(int columnIndex)
            {
                if (mSqlCursor == IntPtr.Zero)
                    return 0;

                // NULL reads as 0.0, and integers and numeric text are converted by SQLite.
                double ret = NativeMethods.sqlite3_column_double(mSqlCursor, columnIndex);
                return ret;
            }

            /// <summary>
            /// 根据列索引获取列的value（列索引从零开始）
            /// </summary>
            /// <param name="columnIndex"></param>
            /// <returns></returns>
            public string GetString(int columnIndex)
            {
                if (mSqlCursor == IntPtr.Zero)
                    return "";

                // The UTF-16 buffer is valid only until the next step, reset or finalize, so it is
                // copied right away. SQL NULL yields a null pointer, and the check below then
                // turns it into "", so NULL and empty text look the same to callers.
                IntPtr lptr = NativeMethods.sqlite3_column_text16(mSqlCursor, columnIndex);
                string ret = Marshal.PtrToStringUni(lptr);
                if (ret == null)
                    ret = "";

                return ret;
            }

            /// <summary>
            /// 根据列索引获取列的value（列索引从零开始）
            /// </summary>
            /// <param name="columnIndex"></param>
            /// <returns></returns>
            public byte[] GetBlob(int columnIndex)
            {
                if (mSqlCursor == IntPtr.Zero)
                    return new byte[1];

                // Reading the length and copying into a new array detaches the result from
                // SQLite's buffer, which becomes invalid after the next step. A NULL or
                // zero-length value returns an empty array.
                int iLength = NativeMethods.sqlite3_column_bytes(mSqlCursor, columnIndex);
                IntPtr lptr = NativeMethods.sqlite3_column_blob(mSqlCursor, columnIndex);
                byte[] temp = new byte[iLength];
                if (iLength > 0 && lptr != IntPtr.Zero)
                    Marshal.Copy(lptr, temp, 0, iLength);
                return temp;
            }

            /// <summary>
            /// 获取BLOB数据大小
            /// </summary>
            /// <param name="columnIndex"></param>
            /// <returns></returns>
            public int GetBytesLength(int columnIndex)
            {
                if (mSqlCursor == IntPtr.Zero)
                    return 0;

                // Returns the byte size of a blob, or of text in UTF-8. For example, "é" reports 2
                // here, while GetString returns 1 character.
                int ret = NativeMethods.sqlite3_column_bytes(mSqlCursor, columnIndex);
                return ret;
            }

        }

        /// <summary>
        /// P/Invoke declarations for the native library, all using cdecl. The DLL is located by the
        /// normal loader search when a method is first called, and it throws DllNotFoundException
        /// then if the DLL is missing. SQL text, paths and bound text travel as byte[] in explicit
        /// UTF-8, so CharSet.Ansi affects only the string key parameters.
        /// </summary>
        internal static class NativeMethods
        {
            #region 回调定义

            // 定义更新钩子的委托类型
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void SqliteUpdateCallBack(IntPtr vValue, int iType, string vDbName, string vTableName, long iRowID);

            #endregion

            #region 数据库操作

            /// <summary>
            /// The filename must be NUL-terminated UTF-8 bytes, and a null zVfs selects the default
            /// VFS. A handle can be returned even when the open fails, which is why OpenOrCreate
            /// closes it on failure.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_open_v2(byte[] filename, out IntPtr db, int flags, string zVfs);

            /// <summary>
            /// If statements are still unfinalized, the connection becomes a zombie and is freed
            /// only when the last of them is finalized.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_close_v2(IntPtr db);

            /// <summary>
            /// The key is marshaled as an ANSI string and given with an explicit length. It has to
            /// be applied before any other access to the file. A wrong key normally shows up only
            /// at the first read, as SQLITE_NOTADB.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_key(IntPtr db, string key, int len);

            /// <summary>
            /// Re-encrypts the database under a new key, which requires the current key to be in
            /// effect already.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_rekey(IntPtr db, string key, int len);

            /// <summary>
            /// Runs every statement in the NUL-terminated text in turn and stops at the first
            /// error. With zero callback and error-message pointers, result rows are discarded and
            /// no message string is allocated.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_exec(IntPtr db, byte[] zSql, IntPtr pCallback, IntPtr pCallbackArg, IntPtr pErrMsg);

            #endregion

            #region SqlCursor 操作

            /// <summary>
            /// nByte is the length in bytes. pzTail is zero, so only the first statement is
            /// compiled and any text after it is ignored.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_prepare_v2(IntPtr db, byte[] zSql, int nByte, out IntPtr sqlite3_stmt, IntPtr pzTail);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_bind_int(IntPtr sqlite3_stmt, int nIndex, int nValue);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_bind_double(IntPtr sqlite3_stmt, int nIndex, double dValue);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_bind_text(IntPtr sqlite3_stmt, int nIndex, byte[] zValue, int nValueLen, IntPtr pOption);

            /// <summary>
            /// UTF-16 counterpart of sqlite3_bind_text, where nValueLen counts bytes, not
            /// characters.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_bind_text16(IntPtr sqlite3_stmt, int nIndex, byte[] zValue, int nValueLen, IntPtr pOption);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_bind_blob(IntPtr sqlite3_stmt, int nIndex, byte[] zValue, int nValueLen, IntPtr pOption);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_bind_null(IntPtr sqlite3_stmt, int nIndex);


            /// <summary>
            /// Makes SQLite sleep and retry on a locked database for up to ms milliseconds before
            /// returning SQLITE_BUSY; a value of zero or less turns waiting off.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_busy_timeout(IntPtr db, int ms);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_reset(IntPtr sqlite3_stmt);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_step(IntPtr sqlite3_stmt);

            /// <summary>
            /// Returns nonzero when the statement makes no direct changes to the database; the
            /// SqlCursor constructor relies on this.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_stmt_readonly(IntPtr sqlite3_stmt);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_finalize(IntPtr sqlite3_stmt);

            /// <summary>
            /// Returns a UTF-8 message owned by SQLite for the connection's most recent failure.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr sqlite3_errmsg(IntPtr db);


            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_column_count(IntPtr sqlite3_stmt);

            /// <summary>
            /// UTF-8 variant of the column-name lookup; the UTF-16 one below is what GetColumnName
            /// uses.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr sqlite3_column_name(IntPtr sqlite3_stmt, int iCol);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr sqlite3_column_name16(IntPtr sqlite3_stmt, int iCol);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_column_type(IntPtr sqlite3_stmt, int iCol);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_column_int(IntPtr sqlite3_stmt, int iCol);

            /// <summary>
            /// UTF-8 variant of the text getter; GetString uses the UTF-16 one below.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr sqlite3_column_text(IntPtr sqlite3_stmt, int iCol);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr sqlite3_column_text16(IntPtr sqlite3_stmt, int iCol);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern double sqlite3_column_double(IntPtr sqlite3_stmt, int iCol);

            /// <summary>
            /// The returned pointer is valid only until the next step, reset or finalize on the
            /// statement.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern IntPtr sqlite3_column_blob(IntPtr sqlite3_stmt, int iCol);

            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern int sqlite3_column_bytes(IntPtr sqlite3_stmt, int iCol);

            #endregion

            #region SQLite 钩子函数

            /// <summary>
            /// After each row insert, update or delete on a rowid table, SQLite calls the callback
            /// with the operation code, database name, table name and rowid. The marshaled function
            /// pointer does not keep the delegate alive, so the caller has to keep a reference
            /// while the hook is set.
            /// </summary>
            [DllImport("sqlcipher.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            internal static extern void sqlite3_update_hook(IntPtr db, SqliteUpdateCallBack callBack, byte[] pArg);

            #endregion
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SqliteHelper()
        {
            // A new helper starts with no connection, no key, and SQLITE_ERROR as its last code.
            mSqlDbPointer = IntPtr.Zero;
            mIsKeySubmitted = false;
            mLastSqlCode = SQLITE_ERROR;
        }

        ~SqliteHelper()
        {
            // Closes the connection if its owner never called CloseDataBase.
            if (mSqlDbPointer != IntPtr.Zero)
                CloseDataBase();
        }


        #region 全局操作

        /// <summary>
        /// 打开或创建数据库
        /// </summary>
        /// <param name="dbPath">待打开数据库词路径</param>
        /// <param name="isReadonly">是否需要只读</param>
        /// <param name="queryTimeoutMs">忙等待超时（毫秒）</param>
        /// <returns>成功返回true</returns>
        public bool OpenOrCreate(string dbPath, bool isReadonly, int queryTimeoutMs)
        {
            // An instance can be reused; closing the previous connection also clears the key flag.
            if (IsDataBaseOpen())
                CloseDataBase();

            mSqlDbPointer = new IntPtr();
            // NOMUTEX opens in multi-thread mode, so one connection must not be used from two
            // threads at the same time.
            int iFlags = isReadonly ? (SQLITE_OPEN_READONLY | SQLITE_OPEN_NOMUTEX)
                : (SQLITE_OPEN_CREATE | SQLITE_OPEN_READWRITE | SQLITE_OPEN_NOMUTEX);
            UTF8Encoding utf8 = new UTF8Encoding();
            // The byte[] is passed to native code without a terminator of its own, so the "\0"
            // marks the end of the path.
            byte[] bytes = utf8.GetBytes(dbPath + "\0");
            mLastSqlCode = NativeMethods.sqlite3_open_v2(bytes, out mSqlDbPointer, iFlags, null);
            bool ret = (mLastSqlCode == SQLITE_OK);
            if (!ret)
            {
                mDbPath = "";
                // The open may have allocated a handle despite failing, so it is closed here.
                // Closing a zero handle is a no-op in SQLite.
                NativeMethods.sqlite3_close_v2(mSqlDbPointer);
                mSqlDbPointer = IntPtr.Zero;
                mIsReadonly = true;
                mQueryTimeoutMs = 0;
            }
            else
            {
                // This overwrites mLastSqlCode with the busy-timeout result, but ret still
                // reflects only the open. For example, 5000 lets a locked database be retried for
                // up to 5 seconds.
                mLastSqlCode = NativeMethods.sqlite3_busy_timeout(mSqlDbPointer, queryTimeoutMs);

                mDbPath = dbPath;
                mIsReadonly = isReadonly;
                mQueryTimeoutMs = queryTimeoutMs;
            }

            return ret;
        }

        /// <summary>
        /// 关闭数据库
        /// </summary>
        public void CloseDataBase()
        {
            // The handle is zeroed whatever close_v2 returns, and that returned code is kept in
            // mLastSqlCode.
            if (mSqlDbPointer != IntPtr.Zero)
            {
                mLastSqlCode = NativeMethods.sqlite3_close_v2(mSqlDbPointer);
                mSqlDbPointer = IntPtr.Zero;
                mIsKeySubmitted = false;
            }
        }

        /// <summary>
        /// 提交Key
        /// </summary>
        /// <param name="key">密钥</param>
        /// <returns>成功返回true</returns>
        public bool SubmitKey(string key)
        {
            // Success means the key was accepted by the call, not that it matches the file; a
            // mismatch surfaces when the first query fails.
            if (mSqlDbPointer == IntPtr.Zero)
                return false;

            mLastSqlCode = NativeMethods.sqlite3_key(mSqlDbPointer, key, Encoding.Default.GetByteCount(key));
            mIsKeySubmitted = mLastSqlCode == SQLITE_OK;
            return mIsKeySubmitted;
        }

        /// <summary>
        /// Applies a new key to the connection held by this helper. Success sets the key flag, and
        /// a failure clears it even if a key had been accepted earlier.
        /// </summary>
        public bool ResetKey(IntPtr db, string key)
        {
            if (mSqlDbPointer == IntPtr.Zero)
                return false;

            mLastSqlCode = NativeMethods.sqlite3_rekey(mSqlDbPointer, key, Encoding.Default.GetByteCount(key));
            mIsKeySubmitted = mLastSqlCode == SQLITE_OK;
            return mIsKeySubmitted;
        }

        /// <summary>
        /// 判断数据库是否已打开
        /// </summary>
        /// <returns>成功返回true</returns>
        public bool IsDataBaseOpen()
        {
            return mSqlDbPointer != IntPtr.Zero;
        }

        /// <summary>
        /// 判断数据库密钥是否已经提交
        /// </summary>
        /// <returns>成功返回true</returns>
        public bool IsKeySubmitted()
        {
            return mIsKeySubmitted;
        }
        #endregion

        /// <summary>
        /// 执行给定的查询语句
        /// </summary>
        /// <param name="query">语句信息</param>
        public bool ExecuteQuery(string query)
        {
            // For statements whose rows are not needed. The query is NUL-terminated because exec
            // reads up to the terminator. Several statements separated by semicolons all run, and
            // the method returns true only if every one succeeded.
            if (mSqlDbPointer == IntPtr.Zero)
                return false;

            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] bytes = utf8.GetBytes(query + "\0");
            mLastSqlCode = NativeMethods.sqlite3_exec(mSqlDbPointer, bytes, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            return mLastSqlCode == SQLITE_OK;
        }

        /// <summary>
        /// 返回查询给定语句的游标对象
        /// </summary>
        /// <param name="query">语句信息</param>
        /// <returns>返回SQL游标对象</returns>
        public SqlCursor GetQueryCursor(string query)
        {
            // No terminator is appended here, because prepare receives the byte length. On failure
            // it returns null, and GetLastSqlCode gives the reason, for example 1 for a syntax
            // error. Empty or comment-only text prepares with a zero handle, which gives a cursor
            // that only returns defaults. The caller owns the cursor and should Close it.
            if (mSqlDbPointer == IntPtr.Zero)
                return null;

            IntPtr pStmt = new IntPtr();
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] bytes = utf8.GetBytes(query);
            mLastSqlCode = NativeMethods.sqlite3_prepare_v2(mSqlDbPointer, bytes, bytes.Length, out pStmt, IntPtr.Zero);
            if (mLastSqlCode != SQLITE_OK)
                return null;

            return new SqlCursor(pStmt);
        }

        /// <summary>
        /// 设置数据更新机制回调
        /// </summary>
        /// <param name="callBack">回调函数</param>
        internal void SetChangedCallBack(NativeMethods.SqliteUpdateCallBack callBack)
        {
            // Registers the callback on the open connection, replacing any previous update hook,
            // with no user data.
            if (mSqlDbPointer == IntPtr.Zero)
                return;

            NativeMethods.sqlite3_update_hook(mSqlDbPointer, callBack, null);
        }

        /// <summary>
        /// Compare the result with the constants above; for example, 19 after a failed INSERT
        /// through ExecuteQuery means a constraint violation.
        /// </summary>
        public int GetLastSqlCode()
        {
            return mLastSqlCode;
        }
    }
}

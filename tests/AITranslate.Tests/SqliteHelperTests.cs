/*
 * Exercises SqliteHelper directly: opens a temp database, creates a table, registers an update
 * hook through reflection, inserts one row through a bound parameter, then reopens the file
 * read-only and reads the row back. The hook fills mRowIds, so the test can see which row ids a
 * write reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace AITranslate.Tests
{
    using AITranslate.Helper;

    // MainManager の書き込みと同じ手順 (GetQueryCursor, Reset, Bind, Step, Close) を SqliteHelper で直に確かめる
    public class SqliteHelperTests
    {
        /// <summary>
        /// Row ids reported by the update hook, in call order, one entry per changed row.
        /// </summary>
        private readonly List<long> mRowIds = new List<long>();

        private void OnUpdate(IntPtr value, int type, string dbName, string tableName, long rowId)
        {
            mRowIds.Add(rowId);
        }

        [Fact]
        public void ParameterizedInsert_RunsOnceWithItsValue_UpdateHookGetsTheRowId_AndReadonlyOpenReadsIt()
        {
            string path = Path.GetTempFileName();
            var helper = new SqliteHelper();
            // 更新フック (SetChangedCallBack とその委譲型) は internal のため、リフレクションで渡す
            MethodInfo setHook = typeof(SqliteHelper).GetMethod("SetChangedCallBack", BindingFlags.NonPublic | BindingFlags.Instance);
            // The delegate is built from the hook parameter's own type, because that type is not
            // accessible here, and it binds OnUpdate on this instance.
            Delegate hook = Delegate.CreateDelegate(setHook.GetParameters()[0].ParameterType, this, nameof(OnUpdate));
            try
            {
                Assert.True(helper.OpenOrCreate(path, false, 1000));
                Assert.True(helper.ExecuteQuery("CREATE TABLE names (id INTEGER PRIMARY KEY, name TEXT)"));
                setHook.Invoke(helper, new object[] { hook });

                // 4294967301 is 2^32 + 5, so getting it back intact shows that the hook's long row
                // id is not cut to 32 bits.
                var cursor = helper.GetQueryCursor("INSERT INTO names (id, name) VALUES (4294967301, ?)");
                cursor.Reset();
                // Parameter indexes are 1-based, so index 1 fills the single ?.
                cursor.BindText(1, "名前");
                Assert.True(cursor.Step());
                cursor.Close();
                // A single entry shows the insert ran exactly once.
                Assert.Equal(new List<long> { 4294967301L }, mRowIds);

                helper.CloseDataBase();
                // Reopening read-only shows the row was written to the file, not only held by the
                // earlier connection.
                Assert.True(helper.OpenOrCreate(path, true, 1000));
                cursor = helper.GetQueryCursor("SELECT COUNT(*), name FROM names");
                Assert.Equal(1, cursor.GetInt(0));
                Assert.Equal("名前", cursor.GetString(1));
                cursor.Close();
            }
            finally
            {
                helper.CloseDataBase();
                // KeepAlive keeps the delegate reachable until after the database is closed, so
                // the collector cannot reclaim it while the connection may still call it.
                GC.KeepAlive(hook);
                File.Delete(path);
            }
        }
    }
}

/*
 * Tests drive MainManager the way the windows use it, then build a fresh MainManager through
 * Restart to check that API keys, window properties, state records and usage records survive into
 * the next start. Restart closes the previous database and runs pending finalizers before creating
 * the next instance, so each phase reads what the earlier one saved. The licence test edits the
 * registry subtree directly and removes it again, and the last test reads an embedded HTML
 * resource without any manager.
 */
using System;
using Microsoft.Win32;
using Xunit;

namespace AITranslate.Tests
{
    using AITranslate.Constants;
    using AITranslate.Data;
    using AITranslate.Manager;
    using AITranslate.Utils;

    // MainManager を MainWindow・APIKeyWindow と同じ使い方で動かし、次回起動 (新しい MainManager) で読み戻す。
    // ユーザーデータの場所 (XDG_CONFIG_HOME) とレジストリ (MONO_REGISTRY_PATH) は tests/run.sh が一時フォルダに向ける。
    public class MainManagerTests
    {
        // 前回までの起動を終える: MainManager は接続の後片付けをファイナライザーに任せている
        private static MainManager Restart(MainManager previous = null)
        {
            // CloseDB comes before the collection so the old connection is released before the new
            // MainManager opens the same data.
            if (previous != null) previous.CloseDB();
            // Forcing a collection and waiting for finalizers closes any connection left to a
            // finalizer now rather than at some later point. With no previous instance, this still
            // clears leftovers from earlier tests.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            return new MainManager();
        }

        [Fact]
        public void ApiKey_IsKeptForTheNextStart_ReplacedBySavingAnother_AndEmptyIsRefused()
        {
            var manager = Restart();
            Assert.True(manager.SaveApiKey("sk-first"));

            manager = Restart(manager);
            Assert.True(manager.IsKeyDataExist());
            Assert.Equal("sk-first", manager.GetApiKey());

            Assert.True(manager.SaveApiKey("sk-second"));
            Assert.Equal("sk-second", manager.GetApiKey());
            // An empty key is refused, and the restart below confirms that the stored "sk-second"
            // was left untouched.
            Assert.False(manager.SaveApiKey(""));

            manager = Restart(manager);
            Assert.Equal("sk-second", manager.GetApiKey());
            // Saving the second key replaced the first rather than adding to it, so exactly one
            // key record remains.
            Assert.Equal(1, manager.GetKeyCount());
        }

        [Fact]
        public void WindowPosition_SavedAsProperties_IsReadByTheNextStart()
        {
            var manager = Restart();
            // Values are written under plain string names here but read back through the PropData
            // constants, so the test also ties those constants to these names.
            manager.Properties["MainWindow_Left"] = "123.5";
            manager.Properties["MainWindow_Top"] = "45";
            manager.Properties["MainWindow_Width"] = "800";
            manager.Properties["MainWindow_Height"] = "600";
            manager.Properties["MainWindow_State"] = "Maximized";
            Assert.True(manager.SavePropDatas());

            // Saving again after a change checks that an existing property is overwritten: the
            // next start must see "200", not "123.5".
            manager.Properties["MainWindow_Left"] = "200";
            Assert.True(manager.SavePropDatas());

            PropData properties = Restart(manager).Properties;
            Assert.Equal("200", properties[PropData.MainWindow_Left]);
            Assert.Equal("45", properties[PropData.MainWindow_Top]);
            Assert.Equal("800", properties[PropData.MainWindow_Width]);
            Assert.Equal("600", properties[PropData.MainWindow_Height]);
            Assert.Equal("Maximized", properties[PropData.MainWindow_State]);
        }

        [Fact]
        public void StateAndUsage_UpsertInsertsThenUpdatesTheSameRecord()
        {
            var manager = Restart();
            int states = manager.GetStateCount(), usages = manager.GetUsageCount();
            // New ids are one past the current counts, which assumes ids run from 1 to the count.
            // For example, 3 stored states give stateId 4, so the first upsert must insert.
            int stateId = states + 1, usageId = usages + 1;

            Assert.True(manager.UpsertDBFromData(new StateData(stateId, 1, 2, 3, 4, "入力", "出力", "要約")));
            Assert.True(manager.UpsertDBFromData(new UsageData(usageId, "2026/12/10 10:00:00", 10, 20)));
            Assert.Equal(states + 1, manager.GetStateCount());
            Assert.Equal(usages + 1, manager.GetUsageCount());

            // Reusing the same ids with new values must leave the counts at one more than before,
            // proving these calls updated the rows instead of inserting. An empty summary is
            // accepted.
            Assert.True(manager.UpsertDBFromData(new StateData(stateId, 5, 6, 0, 1, "入力2", "出力2", "")));
            Assert.True(manager.UpsertDBFromData(new UsageData(usageId, "2026/12/11 11:00:00", 30, 40)));

            manager = Restart(manager);
            Assert.Equal(states + 1, manager.GetStateCount());
            Assert.Equal(usages + 1, manager.GetUsageCount());

            StateData state = manager.GetStateDatas().Find(s => s.RecordID == stateId);
            Assert.Equal(new object[] { 5, 6, 0, 1, "入力2", "出力2", "" },
                new object[] { state.StyleValue, state.LangValue, state.TempValue, state.CheckValue, state.LastInput, state.LastOutput, state.LastSummary });
            UsageData usage = manager.GetUsageDatas().Find(u => u.RecordID == usageId);
            Assert.Equal(new object[] { "2026/12/11 11:00:00", 30, 40 }, new object[] { usage.Date, usage.InputToken, usage.OutputToken });
        }

        [Fact]
        public void Licence_IsNotGrantedWithoutASerialOrWithAMalformedOne()
        {
            const string productKey = "SOFTWARE\\DalleTia_Corp\\GPT\\ProductInfo";
            // With false, DeleteSubKeyTree does not throw when the key is absent, so the test
            // starts with no serial whatever earlier runs left behind.
            Registry.LocalMachine.DeleteSubKeyTree(productKey, false);
            Assert.False(Restart().IsLicensed());

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(productKey))
                key.SetValue("SerialNo", "not-a-serial");
            try
            {
                Assert.False(Restart().IsLicensed());
            }
            finally
            {
                // Removing the key in finally keeps the malformed serial out of later tests, even
                // if the assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(productKey, false);
            }
        }

        [Fact]
        public void BaseHtml_IsEmbeddedUnderTheNameThatLoadBaseHtmlAsks()
        {
            // The name is the resource prefix constant plus ".Base.html". The two Contains checks
            // confirm that the expected page was found, not just some resource.
            string html = ResourceUtils.GetResourceString(Constants.Path.RESOURCE_STRING_PATH + ".Base.html");
            Assert.Contains("function setKey(", html);
            Assert.Contains("scheme:lv.trans.key.get", html);
        }
    }
}

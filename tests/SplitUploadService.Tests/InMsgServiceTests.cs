/*
 * Tests ProcessInMsgServiceImpl, which applies messages from the cloud to the local database and
 * reports each outcome. Brand builds a t_brand_lst message with an mc_aid, an action type and a
 * one-column key. The first test queues six messages, processes them in order, and checks the
 * table's final row, the failed message kept with its error, and the statuses the cloud stub
 * received. The second test sends one good insert and one clashing insert, each with a callback
 * URL, and checks what was posted back.
 */
using System.Collections.Generic;
using System.Linq;
using EvmeTor.DataService.vposDataUploadService.Model.BO;
using EvmeTor.DataService.vposDataUploadService.Service.Impl;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SplitUploadService.Tests
{
    public class InMsgServiceTests
    {
        static string Brand(long aid, string action, int id, string name) =>
            new JObject { { "mc_aid", aid }, { "action_type", action }, { "table_name", "t_brand_lst" }, { "pk", "bnd_id" },
                { "content", new JObject { { "bnd_id", id }, { "bnd_name", name }, { "bnd_dsc", null }, { "bnd_origin", "3" }, { "bnd_code", "c" } } } }.ToString();

        [Fact]
        public void CloudMessagesRunAsSqlAndTheirResultsAreReported()
        {
            PosDb.Clear("t_in_csmsg", "t_brand_lst");
            var config = Cloud.Config();
            var service = new ProcessInMsgServiceImpl(config);
            // Basing mc_aid on the store id lets the final check pick out just this run's six
            // reports from the stub's list.
            var aid = config.store_id * 10;
            // Applied in order: insert 5, insert 6, rename 5 to Fifth, delete 6, a Q message with
            // a raw UPDATE setting 5's description, then a second insert of 5 that hits the
            // duplicate key.
            service.AddPendingRecord(new List<InCsMsgBO>
            {
                new InCsMsgBO { Status = "R", Data = Brand(aid + 1, "I", 5, "Five") },
                new InCsMsgBO { Status = "R", Data = Brand(aid + 2, "I", 6, "Six") },
                new InCsMsgBO { Status = "R", Data = Brand(aid + 3, "U", 5, "Fifth") },
                new InCsMsgBO { Status = "R", Data = Brand(aid + 4, "D", 6, "Six") },
                new InCsMsgBO { Status = "R", Data = new JObject { { "mc_aid", aid + 5 }, { "action_type", "Q" }, { "query", "UPDATE DBA.t_brand_lst SET bnd_dsc = 'q' WHERE bnd_id = 5" } }.ToString() },
                new InCsMsgBO { Status = "R", Data = Brand(aid + 6, "I", 5, "Again") },
            });
            Assert.Equal(6, service.GetPendingCount());

            service.OnProcessPenddingAction();

            // Only brand 5 remains, with the renamed name, the description from the Q query and
            // origin 3.
            Assert.Equal("Fifth|q|3", PosDb.Scalar("SELECT bnd_name + '|' + bnd_dsc + '|' + CONVERT(varchar, bnd_origin) FROM DBA.t_brand_lst"));
            Assert.Equal(0, service.GetPendingCount());
            // The failed message stays in t_in_csmsg, no longer pending, with status S and the
            // database's duplicate-key text.
            var failed = PosDb.Scalar("SELECT ic_status + '|' + ic_msg FROM DBA.t_in_csmsg").ToString();
            Assert.StartsWith("S|", failed);
            Assert.Contains("duplicate key", failed);

            var reported = Cloud.Get("/_stub/msgstatus").Where(it => (long)it["mc_aid"] > aid && (long)it["mc_aid"] <= aid + 6).ToList();
            // Five messages report D and the last one, the duplicate insert, reports E.
            Assert.Equal(new[] { "D", "D", "D", "D", "D", "E" }, reported.OrderBy(it => (long)it["mc_aid"]).Select(it => (string)it["mc_status"]));
        }

        [Fact]
        public void ResultIsPostedToTheCallbackUrl()
        {
            PosDb.Clear("t_brand_lst");
            var config = Cloud.Config();
            var path = "/callback/" + config.store_id;
            // Both messages insert brand 7, so the second clashes with the first; each has its own
            // callback path under the store id.
            var ok = JObject.Parse(Brand(1, "I", 7, "Seven"));
            ok["callback_url"] = Cloud.Url + path + "/ok";
            var bad = JObject.Parse(Brand(2, "I", 7, "Seven"));
            bad["callback_url"] = Cloud.Url + path + "/bad";

            // Each call is awaited before the next, so the good insert is in place before the
            // clashing one runs.
            new ProcessInMsgServiceImpl(config).OnProcessAndInvokeCallback(new List<InCsMsgBO> { new InCsMsgBO { Data = ok.ToString() } }).Wait();
            new ProcessInMsgServiceImpl(config).OnProcessAndInvokeCallback(new List<InCsMsgBO> { new InCsMsgBO { Data = bad.ToString() } }).Wait();

            var calls = Cloud.Get("/_stub/callbacks").Where(it => ((string)it["path"]).StartsWith(config.store_id + "/")).ToList();
            // Success posts result 1; failure posts result 0 with the database error in error_msg.
            Assert.Equal(1, (int)calls.Single(it => (string)it["path"] == config.store_id + "/ok")["body"]["result"]);
            var failed = calls.Single(it => (string)it["path"] == config.store_id + "/bad")["body"];
            Assert.Equal(0, (int)failed["result"]);
            Assert.Contains("duplicate key", (string)failed["error_msg"]);
        }
    }
}

/*
 * Runs the upload side against the POS database and the local HTTP cloud at Cloud.Url. Jobs travel
 * from TaskDispatcher through MainQueueTask and SyncData2CloudTask to the cloud. CloudRepository
 * posts batches, CloudErrorMsgServiceImpl handles the cloud's replies, and
 * ProcessOutMsgServiceImpl lists, moves, blocks and removes queued out-messages. Cloud.Config
 * picks a random store_id, which gives each upload test its own market, so Cloud.Uploaded sees
 * only that test's rows. Results appear on other threads, so assertions poll with Wait.For instead
 * of reading once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeTor.DataService.vposDataUploadService;
using EvmeTor.DataService.vposDataUploadService.DAL;
using EvmeTor.DataService.vposDataUploadService.Model;
using EvmeTor.DataService.vposDataUploadService.Model.BO;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.DataService.vposDataUploadService.Repository;
using EvmeTor.DataService.vposDataUploadService.Service.Impl;
using EvmeTor.DataService.vposDataUploadService.Worker;
using EvmeTor.Market.Core.Database.Helper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SplitUploadService.Tests
{
    public class UploadServiceTests
    {
        static string Job(string table, object key, string requestUserId = "r1", string action = "I") =>
            new JObject { { "table_name", table }, { "pk", "id" }, { "action_type", action }, { "requestUserId", requestUserId }, { "content", new JObject { { "id", JToken.FromObject(key) } } } }.ToString();

        [Fact]
        public void QueuedJobsReachTheCloudThroughThePipeline()
        {
            var config = Cloud.Config();
            var table = "pipe" + config.store_id;
            // The upload task takes its configuration before Execute. Both tasks are stopped in
            // finally so their threads do not outlive the test.
            var upload = new SyncData2CloudTask();
            upload.ReloadConfiguration(config);
            // Shares the process-wide TaskDispatcher singleton, which is the same instance the
            // jobs are added to below.
            var main = new MainQueueTask(TaskDispatcher.GetInstance());
            upload.Execute();
            main.Execute();
            try
            {
                // Job 3 carries the action X. Only jobs 1 and 2 are expected to arrive, which
                // means the table stops at job 3 and job 4 stays queued behind it.
                TaskDispatcher.GetInstance().AddSubTask(table, new List<PushJobVO>
                {
                    new PushJobVO { Id = 1, Key = table, Data = Job(table, 1) },
                    new PushJobVO { Id = 2, Key = table, Data = Job(table, 2) },
                    new PushJobVO { Id = 3, Key = table, Data = Job(table, 3, action: "X") },
                    new PushJobVO { Id = 4, Key = table, Data = Job(table, 4) },
                });
                // Polls for up to 20 seconds until at least two rows for this market have arrived.
                var uploaded = Wait.For(() => Cloud.Uploaded(config.store_id), it => it.Count >= 2);
                Assert.Equal(new long[] { 1, 2 }, uploaded.Select(it => (long)it["id"]).OrderBy(it => it));
                Assert.All(uploaded, it => Assert.Equal(table, (string)it["table"]));

                // the table is blocked at job 3: nothing more of it is sent
                TaskDispatcher.GetInstance().AddSubTask(table, new List<PushJobVO> { new PushJobVO { Id = 5, Key = table, Data = Job(table, 5) } });
                // A fixed sleep, because no event signals that nothing more was sent; the count
                // must still be 2 afterwards.
                System.Threading.Thread.Sleep(7000);
                Assert.Equal(2, Cloud.Uploaded(config.store_id).Count);
            }
            finally
            {
                main.Stop();
                upload.Stop();
            }
        }

        [Fact]
        public void ARepeatedUploadIsLoggedAsACloudError()
        {
            // The repository logs into logs/ under the current folder, so a fresh folder keeps
            // TempWorkDir.Logged limited to this test.
            using (new TempWorkDir())
            {
                var cloud = new CloudRepository();
                cloud.SetConfig(Cloud.Config());
                // A factory, so each upload gets new JObjects. Both uploads carry the same oc_id
                // 1.
                Func<List<JObject>> jobs = () => new List<JObject> { new JObject { { "oc_id", 1 }, { "oc_data", Job("paytype", "A1") } } };
                // The first upload has no Reason. Repeating oc_id 1 is then expected to be logged
                // as an error that carries the cloud's answer, Created.
                Assert.Null(cloud.UploadDataToCloud(jobs()).Reason);
                cloud.UploadDataToCloud(jobs());
                Assert.Contains("E/CloudRepository: CloudRepository::UploadDataNoRetry -> Created", TempWorkDir.Logged());
            }
        }

        [Fact]
        public void JobsAddedAtOnceForANewTableAreAllQueuedOnce()
        {
            // A private dispatcher rather than the singleton, so consumerMap holds only what this
            // loop adds.
            var dispatcher = new TaskDispatcher();
            // 300 rounds, each with a new table, make a race between two first adds for the same
            // table likely to show.
            for (var i = 0; i < 300; i++)
            {
                var table = "t" + i;
                // The barrier releases both tasks together, so both add to a table that is not yet
                // in consumerMap.
                var start = new System.Threading.Barrier(2);
                var adds = new[] { 1, 2 }.Select(id => System.Threading.Tasks.Task.Run(() =>
                {
                    start.SignalAndWait();
                    // Both lists contain job 3. An expected count of 3 (ids 1, 2 and 3) means the
                    // duplicate is queued once and neither add is lost.
                    dispatcher.AddSubTask(table, new List<PushJobVO> { new PushJobVO { Id = 3, Key = table }, new PushJobVO { Id = id, Key = table } });
                })).ToArray();
                System.Threading.Tasks.Task.WaitAll(adds);
                Assert.Equal(3, dispatcher.consumerMap[table].Count);
            }
        }

        [Fact]
        public void UploadedResponsesRemoveHistoryAndHandOnMergedInformation()
        {
            PosDb.Clear("t_out_csmsg_bkup", "t_upld_error");
            // Two history rows, one each for the request users u1 and u2.
            DbHelperOdbc.ExecuteSql("INSERT INTO DBA.t_out_csmsg_bkup (ob_id, ob_req_id, ob_data) VALUES (1, 'u1', '{}'), (2, 'u2', '{}')");
            string merged = null;
            var service = new CloudErrorMsgServiceImpl();
            service.SetAfterMergeInfo(json => { merged = json; return true; });

            // Response 1 completes an insert (status C). Response 2 is an update error (status E)
            // with cloud id 77 and the message "bad row".
            service.OnProcessUploadedResponses(new List<UploadRespBo>
            {
                new UploadRespBo { Id = 1, Action = "I", Status = "C", TableName = "paytype", OcData = "{\"requestUserId\":\"u1\"}" },
                new UploadRespBo { Id = 2, Action = "U", Status = "E", Msg = "bad row", TableName = "paytype", OcAid = 77, OcData = "{\"requestUserId\":\"u1\"}" },
            });

            // The merge callback fires on another thread, so the test waits until it has stored
            // the JSON.
            Wait.For(() => merged, it => it != null);
            var info = JArray.Parse(merged);
            // One merged entry per response: the completed insert gives "INSERT" and the error
            // gives the cloud's Msg.
            Assert.Equal(new[] { "INSERT", "bad row" }, info.Select(it => (string)it["msg"]));
            // The history row of u1 is expected to be deleted, leaving only u2. string_agg joins
            // whatever request ids remain.
            Assert.Equal("u2", Wait.For(() => PosDb.Scalar("SELECT string_agg(ob_req_id, ',') FROM DBA.t_out_csmsg_bkup").ToString(), it => it == "u2"));
            // The error row is expected to record the cloud id, the table and the message, as "77
            // paytype bad row".
            Assert.Equal("77 paytype bad row", Wait.For(() => PosDb.Scalar("SELECT string_agg(ue_cloud_id || ' ' || ue_table || ' ' || ue_err_msg, ',') FROM DBA.t_upld_error").ToString(), it => it != ""));

            using (new TempWorkDir())
            {
                // OcData without a requestUserId is expected to make processing fail and be logged
                // under E/.
                service.OnProcessUploadedResponses(new List<UploadRespBo> { new UploadRespBo { Id = 3, Action = "I", Status = "C", TableName = "paytype", OcData = "{}" } });
                Assert.Contains("E/CloudErrorMsgServiceImpl: Failed to process the upload responses.", Wait.For(TempWorkDir.Logged, it => it.Contains("E/")));
            }
        }

        [Fact]
        public void OutMessagesAreListedTranslatedAndMovedToHistory()
        {
            PosDb.Clear("t_out_csmsg", "t_out_csmsg_bkup", "t_item_media");
            // The picture bytes are bound through a parameter rather than written into the SQL
            // text.
            DbHelperOdbc.ExecuteSql("INSERT INTO DBA.t_item_media (md_code, md_type, md_pic) VALUES ('P1', 1, ?)", new Dictionary<string, object> { { "md_pic", new byte[] { 9, 8 } } });
            var dao = new OutMsgDao();
            var media = new JObject { { "table_name", "t_item_media" }, { "pk", "md_code|md_type" }, { "action_type", "U" }, { "requestUserId", "r7" },
                { "content", new JObject { { "md_code", "P1" }, { "md_type", 1 }, { "md_pic", 2 } } } };
            dao.Add(new OutCsMsg { Data = media.ToString(), tableName = "t_item_media" });
            dao.Add(new OutCsMsg { Data = Job("paytype", "A1"), tableName = "paytype" });
            // An empty requestUserId makes the later move of this job to history return false.
            dao.Add(new OutCsMsg { Data = Job("paytype", "A2", requestUserId: ""), tableName = "paytype" });
            // oc_bin_col names the binary column. Once it is set, ListAllJob is expected to fill
            // md_pic with the row's bytes in Base64.
            DbHelperOdbc.ExecuteSql("UPDATE DBA.t_out_csmsg SET oc_bin_col = 'md_pic' WHERE oc_table = 't_item_media'");
            var service = new ProcessOutMsgServiceImpl();

            // Jobs come back in the order they were added, each keyed by its table name.
            var jobs = service.ListAllJob();
            Assert.Equal(new[] { "t_item_media", "paytype", "paytype" }, jobs.Select(it => it.Key));
            Assert.Equal(Convert.ToBase64String(new byte[] { 9, 8 }), (string)JObject.Parse(jobs[0].Data)["content"]["md_pic"]);
            // Exclude and Include split the pending jobs by table name, with a limit of 10.
            Assert.Equal(new[] { jobs[0].Id }, service.ListPedingJobExclude(new[] { "paytype" }, 10).Select(it => (long)it["oc_id"]));
            Assert.Equal(new[] { jobs[1].Id, jobs[2].Id }, service.ListPedingJobInclude(new[] { "paytype" }, 10).Select(it => (long)it["oc_id"]));

            // Moving the job with requestUserId r1 is expected to copy that id into ob_req_id of
            // the history table.
            Assert.True(service.MoveJob2HistoryByIds(new List<long> { jobs[1].Id }));
            Assert.Equal("r1", PosDb.Scalar("SELECT ob_req_id FROM DBA.t_out_csmsg_bkup"));
            Assert.False(service.MoveJob2HistoryByIds(new List<long> { jobs[2].Id }));

            // An error mark blocks the job's table: HasBlockJob turns true and ListBlockTables
            // names paytype.
            Assert.True(service.MarkAsError(jobs[2].Id, "bad"));
            Assert.True(service.HasBlockJob());
            Assert.Equal(new[] { "paytype" }, service.ListBlockTables());
            // Removing the two remaining ids leaves the queue empty.
            Assert.True(service.RemoveJobByIds(new List<long> { jobs[0].Id, jobs[2].Id }));
            Assert.Empty(service.ListAllJob());
        }
    }
}

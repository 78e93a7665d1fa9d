/*
 * Tests FixedTranViewModel, which compares a day's local orders with the cloud's and queues
 * missing rows for upload in t_out_csmsg. Each test builds its data with Day, installs a Windows
 * Forms synchronization context, runs a command and waits on the UI loop until the loading flags
 * clear. Queued turns each outbox row into a table:key string so the tests can check what was
 * queued. The last test instead saves a failing cloud URL and expects an error text and no list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EvmeTor.DataService.vposDataUploadService.Model.DTO;
using EvmeTor.DataService.vposDataUploadService.Model.VO;
using EvmeTor.DataService.vposDataUploadService.Mvvm;
using EvmeTor.DataService.vposDataUploadService.Repository;
using EvmeTor.Market.Core.Database.Helper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SplitUploadService.Tests
{
    public class FixedTranTests : IDisposable
    {
        /// <summary>Lets the prompts close and gives the thread back without the window context.</summary>
        public void Dispose()
        {
            // Waits for every open form to be gone, then clears the context so a later test on
            // this thread starts without it.
            Wait.OnUi(() => Application.OpenForms.Count == 0, 10);
            SynchronizationContext.SetSynchronizationContext(null);
        }

        /// <summary>
        /// Every test compares this day; Day writes its rows with the same date as text.
        /// </summary>
        static readonly DateTime day = new DateTime(2024, 7, 1);

        static void Sql(string sql) => DbHelperOdbc.ExecuteSql(sql);

        /// <summary>A day with orders A1 and A2 at station 1, A2's details and its day reports; the cloud has A1 only.</summary>
        static FixedTranViewModel Day(bool cloudHasReports = true)
        {
            // Clearing first gives each call the same starting rows, and clearing t_out_csmsg
            // means Queued sees only what the test causes.
            PosDb.Clear("paytype", "t_trn_detail", "t_stn_sum_rpt", "t_dept_sales_rpt", "t_out_csmsg");
            Sql("INSERT INTO DBA.paytype (sale_order_no, station, cashier_no, order_date) VALUES ('A1', 1, 9, '2024-07-01'), ('A2', 1, 9, '2024-07-01')");
            Sql("INSERT INTO DBA.t_trn_detail (sale_order_no, entry_no, station, p_code) VALUES ('A2', 1, 1, 'P1'), ('A2', 2, 1, 'P2')");
            Sql("INSERT INTO DBA.t_stn_sum_rpt (ss_stn, ss_date, ss_amt) VALUES (1, '2024-07-01', 10)");
            Sql("INSERT INTO DBA.t_dept_sales_rpt (dsr_dep_id, dsr_date, dsr_amt) VALUES (3, '2024-07-01', 10)");
            var config = Cloud.Config();
            // Saved before the view model is created; the last test relies on the view model
            // picking up a saved URL.
            new AppRepository().SaveConfig(config, true);
            // Only A1 is sent, so after comparing, A2 is the one missing order.
            var jobs = new List<JObject> { Job(1, "paytype", new JObject { { "sale_order_no", "A1" }, { "station", 1 }, { "order_date", "2024-07-01" } }) };
            if (cloudHasReports)
            {
                jobs.Add(Job(2, "t_stn_sum_rpt", new JObject { { "ss_stn", 1 }, { "ss_date", "2024-07-01" } }));
                jobs.Add(Job(3, "t_dept_sales_rpt", new JObject { { "dsr_dep_id", 3 }, { "dsr_date", "2024-07-01" } }));
            }
            var cloud = new CloudRepository();
            cloud.SetConfig(config);
            cloud.UploadDataToCloud(jobs);
            return new FixedTranViewModel();
        }

        /// <summary>
        /// oc_data is stored as JSON text, not a nested object, and every job is an insert ('I').
        /// </summary>
        static JObject Job(long id, string table, JObject content) =>
            new JObject { { "oc_id", id }, { "oc_data", new JObject { { "table_name", table }, { "action_type", "I" }, { "content", content } }.ToString() } };

        /// <summary>The view model's work continues on this thread, as on a window's (set after the set-up, whose calls block).</summary>
        static void OnWindowThread() => SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

        static void Compare(FixedTranViewModel vm, DateTime date)
        {
            vm.CompareTrnCommand.Execute(date);
            Wait.OnUi(() => !vm.ShowLoading);
        }

        /// <summary>
        /// Each queued message names its key columns in pk, joined by '|'; the matching content
        /// values are joined the same way, so A2's paytype row reads paytype:A2|1|9 (order,
        /// station, cashier).
        /// </summary>
        static List<string> Queued() =>
            DbHelperOdbc.Query("SELECT oc_table, oc_data FROM DBA.t_out_csmsg ORDER BY oc_id").Tables[0].Rows.Cast<System.Data.DataRow>()
                .Select(row => JObject.Parse((string)row[1]))
                .Select(it => it["table_name"] + ":" + string.Join("|", ((string)it["pk"]).Split('|').Select(key => (string)it["content"][key]))).ToList();

        [Fact]
        public void MissingOrdersAreListedAndUploadedToTheUploadLines()
        {
            var vm = Day();
            OnWindowThread();
            Compare(vm, day);
            // A2 is the only local order without a cloud copy, so the count is 1.
            Assert.Equal("1 orders are missing.", vm.TipsMessage);
            Assert.Equal(new[] { "A2" }, vm.DataSource.Select(it => it.SaleOrderNo));

            // Uploading A2 queues its paytype row, its two detail rows and both day reports, five
            // messages in all; the paytype message goes as an update keyed by three columns and
            // keeps its order date.
            vm.OnUploadCommand.Execute(new TranCheckerDTO { orders = new List<OrderDTO> { new OrderDTO { OrderNo = "A2", Station = 1 } }, selectDate = day });
            Wait.OnUi(() => !vm.ShowLoadingCursor && Queued().Count == 5);
            Assert.Equal(new[] { "paytype:A2|1|9", "t_dept_sales_rpt:3|2024-07-01", "t_stn_sum_rpt:1|2024-07-01", "t_trn_detail:A2|1|1", "t_trn_detail:A2|2|1" }, Queued().OrderBy(it => it));
            var message = JObject.Parse((string)PosDb.Scalar("SELECT oc_data FROM DBA.t_out_csmsg WHERE oc_table = 'paytype'"));
            Assert.Equal("sale_order_no|station|cashier_no", (string)message["pk"]);
            Assert.Equal("U", (string)message["action_type"]);
            Assert.Equal("2024-07-01", (string)message["content"]["order_date"]);

            PosDb.Clear("t_out_csmsg");
            // Upload-all over both orders adds A1's paytype row, one more than the five above,
            // giving six.
            vm.OnUploadAllCommand.Execute(new TranCheckerDTO { orders = new List<OrderDTO> { new OrderDTO { OrderNo = "A1", Station = 1 }, new OrderDTO { OrderNo = "A2", Station = 1 } }, selectDate = day });
            Wait.OnUi(() => !vm.ShowLoadingCursor);
            Assert.Equal("Operation complete.", vm.PromptMessage);
            Assert.Equal(6, Queued().Count);
        }

        [Fact]
        public void WithoutMissingOrdersTheReportsAreChecked()
        {
            var vm = Day();
            OnWindowThread();
            // No local orders on the next day, so nothing is missing and the list stays empty.
            Compare(vm, day.AddDays(1));
            Assert.Equal("Missing order not found.", vm.PromptMessage);
            Assert.Empty(vm.DataSource);

            // The box is given Yes as the answer to the report question asked below.
            using (var boxes = new ModalBoxes("Yes"))
            {
                // Day's calls block, so the window context is cleared before calling it and
                // installed again after.
                SynchronizationContext.SetSynchronizationContext(null);
                vm = Day(cloudHasReports: false);
                OnWindowThread();
                // With A2 gone locally no order is missing, but this cloud lacks both reports,
                // which leads to the report question.
                Sql("DELETE FROM DBA.paytype WHERE sale_order_no = 'A2'");
                Compare(vm, day);
                Wait.OnUi(() => Queued().Count == 2);
                Assert.Equal(new[] { "Question: Missing report found.\r\n\r\nDo you want to just update the report data?" }, boxes.Shown);
                // Here the queue order is checked as stored: station report before department
                // report.
                Assert.Equal(new[] { "t_stn_sum_rpt:1|2024-07-01", "t_dept_sales_rpt:3|2024-07-01" }, Queued());
            }
        }

        [Fact]
        public void CloudErrorIsShownInsteadOfAList()
        {
            var config = Cloud.Config();
            // The test expects this URL to fail, so MyProperty should carry the error text and
            // DataSource stay empty.
            config.cloud_sync_url = "http://127.0.0.1:5999/dataupload";
            new AppRepository().SaveConfig(config, true);
            var vm = new FixedTranViewModel();
            OnWindowThread();
            Compare(vm, day);
            Assert.False(string.IsNullOrEmpty(vm.MyProperty));
            Assert.Empty(vm.DataSource);
        }
    }
}

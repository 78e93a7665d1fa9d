/*
 * Tests the smaller DAOs against the POS database: InMsgDao over the incoming message table,
 * PaytypeDao for a day's orders, SybaseFuncDao for the server clock and catalog lookups, and
 * BigDataDao for binary and large text columns. Each test clears the tables it fills, so the
 * counts it asserts do not depend on earlier tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeTor.DataService.vposDataUploadService.DAL;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using EvmeTor.DataService.vposDataUploadService.MVC.DAL;
using Xunit;

namespace SplitUploadService.Tests
{
    public class PosDaoTests
    {
        [Fact]
        public void InMsgDaoQueuesMarksAndRemovesMessages()
        {
            PosDb.Clear("t_in_csmsg");
            var dao = new InMsgDao();
            // Both rows start with status R, which is the status ListRecordByStatus and
            // ListCountByStatus are asked for.
            dao.Insert(new InCsMsg { Data = "{\"a\":1}", StoreId = 7 });
            dao.Insert(new InCsMsg { Data = "{\"a\":2}", StoreId = 7 });
            var rows = dao.ListRecordByStatus("R").OrderBy(it => it.Id).ToList();
            Assert.Equal(new[] { "{\"a\":1}", "{\"a\":2}" }, rows.Select(it => it.Data));
            Assert.Equal(2, dao.ListCountByStatus("R"));
            Assert.Single(dao.ListPendingTopRecord(1));

            // Marking the first row E takes it out of ListPendingTopRecord, leaving only the
            // second.
            dao.MarkAsError(rows[0].Id, "E", "failed");
            Assert.Equal("failed", PosDb.Scalar($"SELECT ic_msg FROM DBA.t_in_csmsg WHERE ic_id = {rows[0].Id}"));
            Assert.Equal(new[] { rows[1].Id }, dao.ListPendingTopRecord(10).Select(it => it.Id));

            dao.Delete(rows[0].Id);
            // Once the E row is deleted, no row has that status.
            Assert.Equal(0, dao.ListCountByStatus("E"));
            dao.Delete(new List<long> { rows[1].Id });
            Assert.Empty(dao.ListPendingTopRecord(10));
        }

        [Fact]
        public void PaytypeDaoListsADaysOrders()
        {
            PosDb.Clear("paytype");
            EvmeTor.Market.Core.Database.Helper.DbHelperOdbc.ExecuteSql(
                "INSERT INTO DBA.paytype (sale_order_no, station, cashier_no, order_date) VALUES ('A1', 1, 9, '2024-03-01'), ('A2', 2, 9, '2024-03-01'), ('A3', 1, 9, '2024-03-02')");
            var dao = new PaytypeDao();
            // Two orders fall on the first day and one on the next, so the count is 2.
            Assert.Equal(2, dao.GetCount("2024-03-01"));
            Assert.Equal(new[] { "A1:1", "A2:2" }, dao.ListAll("2024-03-01").Select(it => it.SaleOrderNo + ":" + it.Station).OrderBy(it => it));
            // ListAll2 matches order number and station together; A2 exists only at station 2, so
            // station 1 finds nothing.
            Assert.Equal("A2", dao.ListAll2("2024-03-01", "A2", 2).Single().SaleOrderNo);
            Assert.Empty(dao.ListAll2("2024-03-01", "A2", 1));
        }

        [Fact]
        public void SybaseFuncDaoReadsTheCatalog()
        {
            var dao = new SybaseFuncDao();
            // The server time is read back as JSON and may differ from the local clock by up to
            // five minutes either way.
            var now = dao.GetCurrentDate().SelectToken("$.CurrentDateTime").ToObject<DateTime>();
            Assert.InRange(now, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));

            Assert.Equal(new[] { "sale_order_no", "station", "cashier_no", "order_date" }, dao.ListColumns("paytype").Select(it => it.CName));
            // Columns come back in table order, and the first, sale_order_no, is flagged Y as part
            // of the primary key.
            Assert.Equal("Y", dao.ListColumns("paytype")[0].InPrimaryKey);
            Assert.Equal("oc_id", dao.GetColNameOfAutoincrement("t_out_csmsg"));
            // A table without an autoincrement column gives an empty string, not null.
            Assert.Equal("", dao.GetColNameOfAutoincrement("paytype"));
            Assert.Equal("varchar", dao.GetCols("paytype")["sale_order_no"]);
            // GetColumnInfo looks up a column by name alone, with no table given.
            Assert.Equal("ob_req_id", dao.GetColumnInfo("ob_req_id").CName);
        }

        [Fact]
        public void BigDataDaoReadsLargeColumns()
        {
            PosDb.Clear("t_item_media");
            // The bytes are passed as a parameter for the ? placeholder, keyed by column name.
            EvmeTor.Market.Core.Database.Helper.DbHelperOdbc.ExecuteSql("INSERT INTO DBA.t_item_media (md_code, md_type, md_pic) VALUES ('P1', 1, ?)",
                new Dictionary<string, object> { { "md_pic", new byte[] { 1, 2, 3, 250 } } });
            var dao = new BigDataDao();
            var key = new Dictionary<string, object> { { "md_code", "P1" }, { "md_type", 1 } };
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, dao.GetItemMediaByCode("P1", 1));
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, dao.GetBytesFromDatabase("t_item_media", "md_pic", key));
            Assert.Equal("P1", dao.GetBigStringFromDatabase("t_item_media", "md_code", key));
            // A key with no matching row gives null, not an empty array.
            Assert.Null(dao.GetItemMediaByCode("P2", 1));
        }
    }
}

/*
 * Tests OutMsgDao over t_out_csmsg, the outgoing message table. AddRows clears the table, adds one
 * row for each table name and returns the new ids in listing order, so each test can refer to rows
 * by position. The tests cover pending rows in id order with ranges, limits, exclusions and
 * grouping by table, and how status updates move rows out of pending and into the error list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeTor.DataService.vposDataUploadService.DAL;
using EvmeTor.DataService.vposDataUploadService.Model.Entity;
using Xunit;

namespace SplitUploadService.Tests
{
    public class OutMsgDaoTests
    {
        readonly OutMsgDao dao = new OutMsgDao();

        long[] AddRows(params string[] tables)
        {
            PosDb.Clear("t_out_csmsg");
            foreach (var table in tables) dao.Add(new OutCsMsg { Data = "{\"table_name\":\"" + table + "\"}", tableName = table });
            // ListAll returns pending rows in id order, so ids[0] is the first row added.
            return dao.ListAll().Select(it => it.Id).ToArray();
        }

        [Fact]
        public void AddedRowsArePendingInIdOrder()
        {
            var ids = AddRows("paytype", "t_trn_detail", "paytype");

            var rows = dao.ListAll();
            Assert.Equal(3, ids.Distinct().Count());
            Assert.Equal(new[] { "paytype", "t_trn_detail", "paytype" }, rows.Select(it => it.tableName));
            Assert.All(rows, it => Assert.Equal("R", it.Status));
            // GetMixId gives the smallest pending id, and 0 once the table is empty.
            Assert.Equal(ids.Min(), dao.GetMixId());
            // ListRange includes both ends; ListRangeFrom starts at an id and takes the given
            // count.
            Assert.Equal(new[] { ids[1], ids[2] }, dao.ListRange(ids[1], ids[2]).Select(it => it.Id));
            Assert.Equal(new[] { ids[1] }, dao.ListRangeFrom(ids[1], 1).Select(it => it.Id));
            Assert.Equal(new[] { ids[0] }, dao.ListAll(new List<long> { ids[0] }).Select(it => it.Id));
            PosDb.Clear("t_out_csmsg");
            Assert.Equal(0, dao.GetMixId());
        }

        [Fact]
        public void PendingJobsByTable()
        {
            var ids = AddRows("paytype", "t_trn_detail", "paytype", "t_pos_tender");

            Assert.Equal(new[] { ids[0], ids[2] }, dao.ListPedingJob("paytype").Select(it => it.Id));
            // The count limits the result: one paytype row here, then the first two rows of any
            // table.
            Assert.Equal(new[] { ids[0] }, dao.ListPedingJob("paytype", 1).Select(it => it.Id));
            Assert.Equal(new[] { ids[0], ids[1] }, dao.ListPedingJob(2).Select(it => it.Id));
            Assert.Equal(new[] { ids[1] }, dao.ListPedingJobExclude(new[] { "paytype", "t_pos_tender" }).Select(it => it.Id));
            // ListAllNotIn skips the named tables and takes up to 10; given an id it keeps rows
            // past it, so ids[2] leaves only ids[3].
            Assert.Equal(new[] { ids[1], ids[3] }, dao.ListAllNotIn(new List<string> { "paytype" }, 10).Select(it => it.Id));
            Assert.Equal(new[] { ids[3] }, dao.ListAllNotIn(new List<string> { "paytype" }, 10, ids[2]).Select(it => it.Id));
            // One entry per pending table with duplicates folded; sorted because the order is not
            // checked.
            Assert.Equal(new[] { "paytype", "t_pos_tender", "t_trn_detail" }, dao.ListPendingTable().Select(it => it.tableName).OrderBy(it => it));
        }

        [Fact]
        public void StatusChangesTakeRowsOutOfPending()
        {
            var ids = AddRows("a", "b", "c");

            // The single-id overload records a message; the list overload then sets S without one.
            dao.UpdateStatus(ids[0], "E", "bad row");
            dao.UpdateStatus(new List<long> { ids[1] }, "S");
            var errors = dao.ListAllStatus("E");
            Assert.Equal("bad row", errors.Single().ErrMsg);
            Assert.NotNull(errors.Single().ExecuteAt);
            // Rows set to E or S drop out of ListAll, leaving only ids[2].
            Assert.Equal(new[] { ids[2] }, dao.ListAll().Select(it => it.Id));

            dao.UpdateStatus(new List<long> { ids[2] }, "E", "blocked");
            // Error rows come back in id order, each with its own message.
            Assert.Equal(new[] { "bad row", "blocked" }, dao.ListAllStatus("E").Select(it => it.ErrMsg));

            // Delelte returns the number of rows removed; the S row goes too, leaving one error
            // row.
            Assert.Equal(2, dao.Delelte(new List<long> { ids[0], ids[1] }));
            Assert.Equal(new[] { ids[2] }, dao.ListAllStatus("E").Select(it => it.Id));
        }
    }
}

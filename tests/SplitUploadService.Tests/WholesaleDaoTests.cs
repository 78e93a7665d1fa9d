/*
 * Exercises the wholesale data-access classes against the POS database. It covers the generic
 * insert, update and insert-or-update paths that SQLUtil builds from Table and Column attributes,
 * and the hand-written queries of the quote, product, lot, statement and lookup DAOs. Each
 * database test first clears the tables it reads, so rows from earlier runs cannot change its
 * counts or maximum ids. One test checks SQLUtil's text directly: MySQL upsert binding, a name
 * prefix, and how Guid, enum and identity columns are written.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using EvmeTor.Market.Core.Database.Helper;
using EvmeTor.Wholesale.DataService.DAL.Dao;
using EvmeTor.Wholesale.DataService.DAL.Model.Entity;
using EvmeTor.Wholesale.DataService.DAL.Util;
using Xunit;

namespace SplitUploadService.Tests
{
    public class WholesaleDaoTests
    {
        static void Sql(string sql) => DbHelperOdbc.ExecuteSql(sql);

        [Fact]
        public void GenericCrudThroughSqlUtil()
        {
            PosDb.Clear("t_brand_lst");
            var dao = new BrandDao();
            // The apostrophe in the name checks that the generic insert quotes values.
            dao.Insert(new Brand { BndId = 1, BndName = "O'Brand", BndCode = "B1" });
            dao.Insert(new List<Brand> { new Brand { BndId = 2, BndName = "Two" }, new Brand { BndId = 3, BndName = "Three" } });
            // The update is keyed on BndId, so only the row with id 2 is renamed.
            dao.Update(new Brand { BndId = 2, BndName = "Second" });
            // Id 3 already exists, so this call updates it. Id 4 on the next line is new, so that
            // call inserts.
            dao.InsertOrUpdate(new Brand { BndId = 3, BndName = "Third" });
            dao.InsertOrUpdate(new List<Brand> { new Brand { BndId = 4, BndName = "Four" } });

            var all = dao.ListAll().OrderBy(it => it.BndId).ToList();
            Assert.Equal(new[] { "O'Brand", "Second", "Third", "Four" }, all.Select(it => it.BndName));
            Assert.Equal("B1", all[0].BndCode);
            Assert.Null(all[1].BndOrigin);
            // Both max-id queries are expected to return the highest BndId, which is 4.
            Assert.Equal(4, dao.GetMaxId());
            Assert.Equal(4, dao.GetMaxBrandID());
        }

        [Fact]
        public void QuoteDaoInsertReturnsTheIdentityAndUpdatesTheQuote()
        {
            PosDb.Clear("t_quote_lst", "t_quote_detail", "t_company");
            // The quote never sets a location, yet the saved row reads 5, so its location is
            // expected to come from this t_company row.
            Sql("INSERT INTO DBA.t_company (co_loc) VALUES (5)");
            var dao = new QuoteDao();
            var quote = new Quote { QuoteNumber = 900, QuoteDate = new DateTime(2024, 3, 1), CustomerNumber = "C1", Total = 10m, TaxRate = 8.5m };
            long id;
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.True(dao.Insert(quote, out id, "N")); }
            finally { CultureInfo.CurrentCulture = culture; }
            // The out value is the new row's identity. Expecting id + 1 shows that the two inserts
            // get consecutive keys.
            Assert.True(dao.Insert(new Quote { QuoteNumber = 901, QuoteDate = new DateTime(2024, 4, 1) }, out long next, "N"));
            Assert.Equal(id + 1, next);

            quote.Id = id;
            quote.Memo = "it's urgent";
            quote.DeliveryDate = new DateTime(2024, 3, 9);
            Assert.True(dao.UpdateCustom(quote));
            // FindById looks up the quote number (900), not the identity that UpdateCustom used.
            var saved = dao.FindById(900);
            Assert.Equal("it's urgent", saved.Memo);
            Assert.Equal(8.5m, saved.TaxRate);
            Assert.Equal(5, saved.Location);
            Assert.Equal(new DateTime(2024, 3, 9), saved.DeliveryDate);
            // The date strings bound the range: quote 900 falls inside it and quote 901 falls
            // after its end.
            Assert.Equal(new long?[] { 900 }, dao.ListAll("2024-02-01", "2024-03-31").Select(it => it.QuoteNumber));

            Sql($"INSERT INTO DBA.t_quote_detail (qo_id, qo_entry_no, qo_rate, qo_qty) VALUES ({id}, 1, 1, 1)");
            // Delete takes the quote's identity and removes that quote's detail rows.
            Assert.True(new QuoteDetailDao().Delete(id));
            Assert.Equal(0L, Convert.ToInt64(PosDb.Scalar("SELECT count(*) FROM DBA.t_quote_detail")));
        }

        /// <summary>
        /// Uses the DataAnnotations Table attribute, whose Schema is expected to become the DBA.
        /// prefix of the table name.
        /// </summary>
        [Table("t_tag", Schema = "DBA")]
        class Tag
        {
            [Column("tg_id")] public Guid Id { get; set; }
            [Column("tg_day")] public DayOfWeek Day { get; set; }
        }

        [Fact]
        public void GeneratedSqlBindsMySqlValuesKeepsThePrefixAndLeavesOutIdentity()
        {
            var args = new Dictionary<string, object>();
            // Values that are set are bound as ? placeholders and added to args in column order.
            // Null values are written as NULL. The backslashes stay intact because they are bound,
            // not inlined.
            Assert.Equal("INSERT INTO DBA.t_brand_lst (bnd_id, bnd_name, bnd_dsc, bnd_origin, bnd_code) VALUES (?, ?, NULL, NULL, NULL)  ON DUPLICATE KEY UPDATE bnd_name = VALUES(bnd_name) ; ",
                SQLUtil.InsertOrUpdateSQL4Mysql(new Brand { BndId = 1, BndName = @"C:\Brands\" }, args));
            Assert.Equal(new object[] { 1, @"C:\Brands\" }, args.Values);

            // The prefix "vpos." goes in front of the schema-qualified name in both the insert and
            // the update half.
            var save = SQLUtil.CreateSaveSQL(new Brand { BndId = 1, BndName = "One" }, "vpos.");
            Assert.Contains("INSERT INTO vpos.DBA.t_brand_lst (", save);
            Assert.Contains("UPDATE vpos.DBA.t_brand_lst SET", save);
            // qo_id is the identity column that Insert returned earlier, and it is left out of the
            // generated insert.
            Assert.DoesNotContain("qo_id", SQLUtil.GenerateInsertSql(new Quote()));
            var id = Guid.NewGuid();
            // The Guid is written as quoted text and the enum as its integer value, Friday being
            // 5.
            Assert.Equal($"INSERT INTO DBA.t_tag (tg_id, tg_day) VALUES ('{id}', 5) ", SQLUtil.GenerateInsertSql(new Tag { Id = id, Day = DayOfWeek.Friday }));
        }

        [Fact]
        public void ProductQueriesJoinMeasuresAndLots()
        {
            PosDb.Clear("prodtable", "t_measure_dsc", "t_item_lot");
            Sql("INSERT INTO DBA.t_measure_dsc VALUES ('CASE', 'CS')");
            Sql("INSERT INTO DBA.prodtable (p_code, item_no, proname, item_dsc, pkg_dsc, item_type) VALUES ('P1', 'I-1', 'Rice', 'CASE', 'NONE', 'I')");
            // ListAll maps each measure code to its short form.
            Assert.Equal(new Dictionary<string, string> { { "CASE", "CS" } }, new MeasureDao().ListAll());

            var products = new ProdTableDao();
            Assert.Equal("Rice", products.FindByItemNo("I-1").itemName);
            Assert.Equal("P1", products.FindById("P1").ProductCode);
            Assert.Null(products.FindByItemNo("I-2"));

            var lots = new ItemLotDao();
            // The lot methods return SQL text rather than running it, so Sql executes it.
            Sql(lots.InsertItemLot(1, "P1", 5m, 2.5m, 5m));
            Assert.Equal(5m, lots.FindBy(1, "P1").Quantity);
            Sql(lots.UpdateItemLot(1, "P1", 8m, 3m));
            var lot = lots.FindBy(1, "P1");
            Assert.Equal(8m, lot.RemainingQuantity);
            Assert.Equal(3m, lot.Cost);
        }

        [Fact]
        public void StatementSavedWithoutIdUpdatesTheAccountsRow()
        {
            PosDb.Clear("t_cmr_statement");
            var dao = new StatementDao();
            // Neither statement has an Id. The second one updates the account's row, so a single
            // row remains with Total 12 and an Id filled by the database.
            dao.InsertOrUpdateOn(new Statement { AccountNo = "A1", TransactionDate = new DateTime(2024, 3, 1), Total = 10m });
            dao.InsertOrUpdateOn(new Statement { AccountNo = "A1", TransactionDate = new DateTime(2024, 3, 2), Total = 12m });
            var row = dao.ListAll().Single();
            Assert.Equal(12m, row.Total);
            Assert.NotNull(row.Id);
        }

        [Fact]
        public void LookupsByNameAndType()
        {
            PosDb.Clear("t_item_category", "client", "t_summit_data_out", "t_empl_profile", "t_invoice_lst", "t_ship_via");
            Sql("INSERT INTO DBA.t_item_category (cat_no, cat_name) VALUES (3, 'Fruit'), (8, 'Fish')");
            Sql("INSERT INTO DBA.client (ccode, ename) VALUES ('C1', 'Shop')");
            Sql("INSERT INTO DBA.t_summit_data_out (do_id, do_type, do_key, do_crt_time) VALUES (1, 2, 'k1', '2024-03-01'), (2, 3, 'k2', '2024-03-01')");
            // The first name is stored with a trailing space, and the sales-name lookups below
            // still match it.
            Sql("INSERT INTO DBA.t_empl_profile (empl_no, empl_first_nm, empl_last_nm) VALUES (4, 'Ann ', 'Lee')");
            Sql("INSERT INTO DBA.t_invoice_lst (inv_id) VALUES (77)");
            Sql("INSERT INTO DBA.t_ship_via (sh_via_no, sh_via_name) VALUES (6, 'Truck')");

            Assert.Equal(8, new CategoryDao().GetIdByName("Fish"));
            Assert.Equal(8, new CategoryDao().GetMaxId());
            Assert.Equal("Shop", new ClientDao().FindById("C1").Ename);
            // Only the row of type 3 is returned.
            Assert.Equal(new[] { "k2" }, new DataOutDao().FindByType(3).Select(it => it.Key));
            Assert.Equal(4, new EmployeeDao().GetIdBySalesName("Ann Lee"));
            Assert.Equal("Lee", new EmployeeDao().FindBySalesName("Ann Lee").EmplLastNm);
            Assert.Equal(77, new InvoiceDao().FindById(77).Id);
            Assert.Equal(6, new ShipViaDao().GetIdByShipViaName("Truck"));
            // An unknown ship-via name gives null instead of throwing.
            Assert.Null(new ShipViaDao().FindByShipViaName("Boat"));
        }
    }
}

/*
 * Checks the exact SQL text built by two generators: SqlGenerator, which reads an entity's Table
 * and Column attributes, and DatabaseExtCtrl, which works from lists of SybaseDBField. Both inline
 * their values as literals. Because the expected strings are compared whole, their spacing, quote
 * doubling, number format and condition order are all pinned down by these tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EvmeTor.Market.Core.DataService.Attributes;
using EvmeTor.Market.Database.Ctrl;
using Xunit;

namespace SplitUploadService.Tests
{
    public class SqlGeneratorTests
    {
        [Table("DBA.t_item")]
        public class Item
        {
            [Column("it_code")] public string Code { get; set; }
            /// <summary>
            /// One attribute with two names makes the expected INSERT and UPDATE write the same
            /// price into both it_price and it_list_price.
            /// </summary>
            [Column("it_price", "it_list_price")] public decimal Price { get; set; }
            [Column("it_active")] public bool Active { get; set; }
            [Column("it_date")] public DateTime Date { get; set; }
            /// <summary>
            /// No Column attribute, and it appears in no expected statement, so unmarked properties
            /// are skipped.
            /// </summary>
            public string NotAColumn { get; set; }
        }

        /// <summary>
        /// The apostrophe in Code tests quote doubling. Active tests that true becomes 1, and Date
        /// tests the yyyy-MM-dd HH:mm:ss text form.
        /// </summary>
        static readonly Item item = new Item { Code = "O'Neil", Price = 1.5m, Active = true, Date = new DateTime(2024, 3, 1, 8, 9, 10), NotAColumn = "x" };

        [Fact]
        public void EntityInsertAndUpdateUseColumnAttributesAndQuoteValues()
        {
            // extColumn adds a column the entity lacks, and its null value is written as NULL. The
            // condition passed to GenerateUpdateSql follows WHERE unchanged.
            Assert.Equal("INSERT INTO DBA.t_item (it_code, it_price, it_list_price, it_active, it_date, it_loc) VALUES ('O''Neil', 1.5, 1.5, 1, '2024-03-01 08:09:10', NULL);",
                SqlGenerator.GenerateInsertSql(item, extColumn: new Dictionary<string, object> { { "it_loc", null } }));
            Assert.Equal("UPDATE DBA.t_item SET it_code = 'O''Neil', it_price = 1.5, it_list_price = 1.5, it_active = 1, it_date = '2024-03-01 08:09:10' WHERE it_code = 'A';",
                SqlGenerator.GenerateUpdateSql(item, "it_code = 'A'"));
        }

        [Fact]
        public void SaveSqlInsertsWhenMissingElseUpdates()
        {
            // The insert and update texts "INS" and "UPD" come out verbatim, so CreateSaveSQL only
            // wraps them in IF NOT EXISTS … ELSE around the given condition.
            Assert.Equal("IF NOT EXISTS (SELECT 1 FROM DBA.t_item  WHERE it_code = 'A' ) BEGIN INS END  ELSE BEGIN UPD END ",
                SqlGenerator.CreateSaveSQL(item, "it_code = 'A'", "INS", "UPD"));
            // Conditions are ANDed after WHERE 1=1 in dictionary order. The string is quoted and
            // the integer is not.
            Assert.Equal("DELETE FROM DBA.t_item  WHERE 1=1 AND it_code = 'A' AND it_no = 2  ",
                SqlGenerator.CreateDeleteSQL("DBA.t_item", new Dictionary<string, object> { { "it_code", "A" }, { "it_no", 2 } }));
        }

        [Fact]
        public void NumbersKeepTheirPointUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, 1.5 would print as 1,5, so expecting 1.5 shows the numbers are
            // formatted independently of the culture. The finally block puts the thread's culture
            // back.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("DELETE FROM DBA.t_item  WHERE 1=1 AND it_price = 1.5  ",
                    SqlGenerator.CreateDeleteSQL("DBA.t_item", new Dictionary<string, object> { { "it_price", 1.5m } }));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        /// <summary>
        /// Only it_code is flagged as the primary key, so it alone forms the key conditions below.
        /// </summary>
        static readonly List<SybaseDBField> fields = new List<SybaseDBField>
        {
            new SybaseDBField { ColumnName = "it_code", Value = "A", IsPrimaryKey = true },
            new SybaseDBField { ColumnName = "it_qty", Value = 3 },
        };

        [Fact]
        public void FieldSaveSqlKeysOnPrimaryKeys()
        {
            // The key fields make up the WHERE of both the existence check and the UPDATE. The
            // UPDATE still sets every field, key included.
            Assert.Equal("IF NOT EXISTS (SELECT 1 FROM DBA.t_item  WHERE 1=1  AND it_code = 'A' ) BEGIN INSERT INTO  DBA.t_item (it_code, it_qty) VALUES ('A', 3)  END  ELSE BEGIN UPDATE DBA.t_item SET it_code='A', it_qty=3 WHERE 1=1  AND it_code = 'A' END ",
                DatabaseExtCtrl.CreateSaveSQL("DBA.t_item", fields));
            Assert.Equal("DELETE FROM DBA.t_item  WHERE 1=1  AND it_code = 'A';", DatabaseExtCtrl.CreateDeleteSQL("DBA.t_item", fields));
        }

        [Fact]
        public void DeleteWithoutPrimaryKeyIsRefused()
        {
            var noKey = new List<SybaseDBField> { new SybaseDBField { ColumnName = "it_qty", Value = 3 } };
            // With no primary-key field the generator is expected to throw
            // InvalidOperationException rather than return a DELETE that has no key condition.
            Assert.Throws<InvalidOperationException>(() => DatabaseExtCtrl.CreateDeleteSQL("DBA.t_item", noKey));
        }
    }
}

/*
 * Seeds the shop's WordPress tables and the ERP tables in MariaDB, runs the built program as a
 * child process under a rewritten config, then checks the staging table actualiza_datos, each
 * product's dates, prices and meta values, and the log the run left. Run writes the config and
 * gathers the log. Query both seeds the tables and reads them back, and Product flattens one
 * product into a single string to compare. The last two tests call Log and DataUpdater directly,
 * in the test's own process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace Interface_Actualiza_Datos.Tests
{
    /// <summary>
    /// Runs the built program as a scheduler would, against the MariaDB and the SQL Server stand-in
    /// of stubs/start.sh, with the shipped settings changed per test. One class, so the tests that
    /// share the databases run one at a time.
    /// </summary>
    public class DataUpdaterTests
    {
        /// <summary>
        /// The program's build output sits beside the test assembly, and App.shipped.config there
        /// is the unchanged config that every run copies before changing it.
        /// </summary>
        static readonly string Bin = AppContext.BaseDirectory;
        static readonly XDocument Shipped = XDocument.Load(Path.Combine(Bin, "App.shipped.config"));

        static XElement Entry(XDocument config, string key) =>
            config.Descendants("add").Single(e => (string)e.Attribute("key") == key);

        static string Setting(string key) => Entry(Shipped, key).Attribute("value").Value;

        static readonly string ShopDb = "server=localhost; uid=" + Setting("UsuarioM") + "; pwd=" + Setting("ContraseniaM") +
            "; database=" + Setting("CatalogoM") + "; port=" + Setting("PuertoM");
        static readonly string ErpDb = "server=localhost; uid=" + Setting("UsuarioS") + "; pwd=" + Setting("ContraseniaS") +
            "; database=" + Setting("CatalogoS");
        static readonly string PubsDb = "server=localhost; uid=" + Setting("UsuarioS") + "; pwd=" + Setting("ContraseniaS") + "; database=pubs";

        // Products 1, 2 and 3 (SKUs A1, A2, TT1), last changed on 2024-06-01, each with old meta values.
        const string Shop = "delete from wp_posts; delete from wp_wc_product_meta_lookup; delete from wp_postmeta; truncate actualiza_datos;" +
            "insert into wp_posts values (1, '2024-06-01 10:00:00', '2024-06-01 16:00:00'), (2, '2024-06-01 10:00:00', '2024-06-01 16:00:00'), (3, '2024-06-01 10:00:00', '2024-06-01 16:00:00');" +
            "insert into wp_wc_product_meta_lookup values (1, 'A1', 5, 5), (2, 'A2', 5, 5), (3, 'TT1', 5, 5);" +
            "insert into wp_postmeta (post_id, meta_key, meta_value) select p.ID, k.meta_key, 'old' from wp_posts p cross join (select '_regular_price' meta_key union all select '_price'" +
            " union all select '_weight' union all select '_length' union all select '_width' union all select '_height' union all select 'paginas' union all select 'formato' union all select 'editorial') k;";

        /// <summary>
        /// This is Product's string for a seeded product the program left untouched: both dates,
        /// the minimum and maximum price, then the nine meta values.
        /// </summary>
        const string Old = "2024-06-01 10:00:00|2024-06-01 16:00:00|5.0000|5.0000|old,old,old,old,old,old,old,old,old";

        // Runs the program with the shipped settings, those given changed, and returns its log.
        static string Run(params (string key, string value)[] changes)
        {
            // A fresh folder for each run means the log read back holds only this run's lines.
            string logPath = Path.Combine(Path.GetTempPath(), "actualiza_" + Guid.NewGuid().ToString("N"));
            XDocument config = new XDocument(Shipped);
            foreach (var (key, value) in changes.Append(("logPath", logPath)))
                Entry(config, key).SetAttributeValue("value", value);
            config.Save(Path.Combine(Bin, "Interface_Actualiza_Datos.dll.config"));

            var start = new ProcessStartInfo("dotnet", "Interface_Actualiza_Datos.dll") { WorkingDirectory = Bin, RedirectStandardError = true };
            using (Process program = Process.Start(start))
            {
                // Standard error is read to its end before waiting, so a full pipe can't block the
                // child. The run must write nothing there and exit with 0, even in the tests where
                // it logs a failure.
                string errors = program.StandardError.ReadToEnd();
                Assert.True(program.WaitForExit(60000));
                Assert.Equal("", errors);
                Assert.Equal(0, program.ExitCode);
            }
            return string.Concat(Directory.GetFiles(logPath).Select(File.ReadAllText));
        }

        // Runs the SQL with @0, @1, … as the values and returns each row as its columns joined by '|'.
        static List<string> Query(string connection, string sql, params object[] values)
        {
            // The seeding scripts return no rows, so they give an empty list. Values are joined
            // through their ToString, which keeps a decimal column's scale, so 249.5 reads back as
            // 249.5000.
            var rows = new List<string>();
            using (var con = new MySqlConnection(connection))
            {
                con.Open();
                var command = new MySqlCommand(sql, con);
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@" + i, values[i]);
                using (var dr = command.ExecuteReader())
                    while (dr.Read())
                        rows.Add(string.Join("|", Enumerable.Range(0, dr.FieldCount).Select(dr.GetValue)));
            }
            return rows;
        }

        /// <summary>
        /// group_concat orders the meta values by meta_key. The expected strings show that order as
        /// editorial, formato, paginas, then _height, _length, _price, _regular_price, _weight and
        /// _width. Single throws if the product or its lookup row is missing.
        /// </summary>
        static string Product(int id) => Query(ShopDb,
            "select date_format(p.post_modified, '%Y-%m-%d %H:%i:%s'), date_format(p.post_modified_gmt, '%Y-%m-%d %H:%i:%s'), l.min_price, l.max_price," +
            " (select group_concat(meta_value order by meta_key) from wp_postmeta where post_id = p.ID) from wp_posts p join wp_wc_product_meta_lookup l on l.product_id = p.ID where p.ID = @0", id).Single();

        /// <summary>
        /// Replaces the ERP's articles with the given value tuples. The extra info gives A1 the
        /// value 184 and A2 the value 96, and A1's 184 is what shows up as paginas.
        /// </summary>
        static void Erp(string rows)
        {
            Query(ErpDb, "delete from Art; delete from artinfoadicional; insert into Art values " + rows +
                "; insert into artinfoadicional values ('A1', '184'), ('A2', '96');");
        }

        [Fact]
        public void ErpSyncUpdatesOnlyProductsChangedOnALaterDay()
        {
            Query(ShopDb, Shop);
            // A1 changed on a later day than the shop's 2024-06-01, A2 changed later on that same
            // day, and A9 has no shop product. All three are staged, but only A1's product is
            // updated. Its dates come back cut to midnight, and 21x14x2.5 lands as _length 21,
            // _height 14 and _width 2.5.
            Erp("('A1', 'Cien poemas', 'Ana', 'Rustica', '2023-01-10', '2024-09-15 12:30:00', 'Sur', 'L1', '21x14x2.5', 0.35, 249.5, 1)," +
                "('A2', 'Mapas', NULL, 'Pasta dura', '2023-01-10', '2024-06-01 18:00:00', 'Norte', NULL, '30x22x3', 1.2, 899, 1)," +
                "('A9', 'Sin tienda', 'Eva', 'Rustica', '2023-01-10', '2024-09-15 12:30:00', 'Sur', 'L1', '1x2x3', 1, 10, 1)");

            string log = Run();

            Assert.Equal(new[] { "A1", "A2", "A9" }, Query(ShopDb, "select sku from actualiza_datos order by sku"));
            Assert.Equal("2024-09-15 00:00:00|2024-09-15 00:00:00|249.5000|249.5000|" +
                "Sur,Rustica,184,14.0000,21.0000,249.5000,249.5000,0.3500,2.5000", Product(1));
            Assert.Equal(Old, Product(2));
            Assert.Contains("3 registo(s) insertados", log);
            Assert.Contains("1 registo(s) actualizados", log);
            Assert.EndsWith("Fin de Proceso" + Environment.NewLine, log);
        }

        [Fact]
        public void ErpSyncUpdatesProductsWhenMoreThan3000ItemsAreStaged()
        {
            Query(ShopDb, Shop);
            Erp("('A1', 'Cien poemas', 'Ana', 'Rustica', '2023-01-10', '2024-09-15', 'Sur', 'L1', '21x14x2.5', 0.35, 249.5, 1)");
            // seq_1_to_3000 is a table of MariaDB's Sequence engine, so this adds the articles B1
            // to B3000, which with A1 makes the 3001 read.
            Query(ErpDb, "insert into Art select concat('B', seq), 'Libro', NULL, 'Rustica', '2023-01-10', '2024-09-15', 'Sur', NULL, '1x2x3', 1, 10, 1 from seq_1_to_3000");

            string log = Run();

            Assert.Contains("3001 registo(s) consultados", log);
            Assert.StartsWith("2024-09-15 00:00:00|2024-09-15 00:00:00|249.5000|249.5000|", Product(1));
            Assert.EndsWith("Fin de Proceso" + Environment.NewLine, log);
        }

        [Fact]
        public void ListaStagesAndUpdatesOnlyTheListedItems()
        {
            Query(ShopDb, Shop);
            Erp("('A1', 'Cien poemas', 'Ana', 'Rustica', '2023-01-10', '2024-09-15', 'Sur', 'L1', '21x14x2.5', 0.35, 249.5, 1)," +
                "('A2', 'Mapas', NULL, 'Pasta dura', '2023-01-10', '2024-09-15', 'Norte', NULL, '30x22x3', 1.2, 899, 1)");

            // The Lista value is given with its quotes, as an SQL string literal.
            string log = Run(("Lista", "'A2'"));

            Assert.Equal(new[] { "A2" }, Query(ShopDb, "select sku from actualiza_datos"));
            Assert.Equal(Old, Product(1));
            Assert.StartsWith("2024-09-15 00:00:00|2024-09-15 00:00:00|899.0000|899.0000|", Product(2));
            Assert.EndsWith("Fin de Proceso" + Environment.NewLine, log);
        }

        [Fact]
        public void TestEnvironmentStagesPubsTitlesAndUpdatesTheirProducts()
        {
            Query(ShopDb, Shop);
            Query(PubsDb, "delete from titles; delete from titleauthor; delete from authors; delete from publishers;" +
                "insert into titles values ('TT1', 'Cooking', 'cooking', 'P1', 21.5, 4000, '2021-05-01'), ('TT9', 'Poems', 'poetry', 'P1', NULL, NULL, '2022-08-15');" +
                "insert into titleauthor values ('AU1', 'TT1', 1), ('AU1', 'TT9', 1); insert into authors values ('AU1', 'Marta'); insert into publishers values ('P1', 'Casa Uno');");

            // The test environment reads the pubs tables instead of Art. TT9 has no price and no
            // shop product, yet it is still staged.
            string log = Run(("Ambiente", "0"), ("CatalogoS", "pubs"));

            Assert.Equal(new[] { "TT1", "TT9" }, Query(ShopDb, "select sku from actualiza_datos order by sku"));
            // The expected dates are five days from today at midnight, so the run and this check
            // must fall on the same day.
            string day = DateTime.Now.AddDays(5).ToString("yyyy-MM-dd");
            // paginas is round((7 + 5 + 7) * 225 * 10 / 100) and the dimensions are the fixed 10x20x10.34.
            Assert.Equal(day + " 00:00:00|" + day + " 00:00:00|21.5000|21.5000|Casa Uno,cooking,428,20.0000,10.0000,21.5000,21.5000,40.0000,10.3400", Product(3));
            Assert.EndsWith("Fin de Proceso" + Environment.NewLine, log);
        }

        [Fact]
        public void ConnectionFailuresAreLoggedAndStopTheRunBeforeStaging()
        {
            string mysqlDown = Run(("PuertoM", "1"));
            string refused = Run(("ContraseniaS", "wrong"));

            Assert.StartsWith("Error ", mysqlDown.Split(" - ").Last());
            Assert.DoesNotContain("Truncado de tabla", mysqlDown);
            Assert.Contains("Conexión a MySql", refused);
            Assert.Contains("Login failed", refused.Split(" - ").Last());
            Assert.DoesNotContain("Truncado de tabla", refused);
        }

        [Fact]
        public void BadErpRowStopsTheRunAndKeepsEarlierRows()
        {
            Query(ShopDb, Shop);
            Erp("('A1', 'Cien poemas', 'Ana', 'Rustica', '2023-01-10', '2024-09-15', 'Sur', 'L1', '21x14x2.5', 0.35, 249.5, 1)," +
                "('A2', 'Mapas', NULL, 'Pasta dura', '2023-01-10', '2024-09-15', 'Norte', NULL, '10x20', 1.2, 899, 1)");

            string log = Run();

            Assert.Equal(new[] { "A1" }, Query(ShopDb, "select sku from actualiza_datos"));
            Assert.StartsWith("Error ", log.Split(" - ").Last());
            Assert.DoesNotContain("Fin de Proceso", log);
            Assert.Equal(Old, Product(1));
        }

        [Fact]
        public void LogAppendsToOneFilePerDayInAFolderItCreates()
        {
            string folder = Path.Combine(Path.GetTempPath(), "actualiza_" + Guid.NewGuid().ToString("N"), "logs");
            Log log = new Log(folder);

            log.Add("uno");
            log.Add("dos");

            DateTime now = DateTime.Now;
            // The file name has the year, month and day without zero padding. Each line is a
            // timestamp, then ' - ', then the message.
            string[] lines = File.ReadAllLines(Path.Combine(folder, "log_ActualizaDatos_" + now.Year + "_" + now.Month + "_" + now.Day + ".txt"));
            Assert.Equal(new[] { " - uno", " - dos" }, lines.Select(l => l.Substring(l.IndexOf(" - "))));
            Assert.True(DateTime.Parse(lines[0].Split(" - ")[0]) <= DateTime.Now);
        }

        [Fact]
        public void UpdateHelpersLogAndReturnZeroWhenTheShopCannotBeReached()
        {
            string folder = Path.Combine(Path.GetTempPath(), "actualiza_" + Guid.NewGuid().ToString("N"));
            Log log = new Log(folder);
            // Port 1 refuses the connection, so each helper fails at once, logs its own message
            // and returns 0.
            string closed = "server=localhost; uid=x; pwd=x; database=x; port=1";

            Assert.Equal(0, DataUpdater.Actualiza_wp_posts("d", "2024/09/15 00:00:000", 1, log, closed));
            Assert.Equal(0, DataUpdater.Actualiza_meta_lookup(1m, 1, "A1", log, closed));
            Assert.Equal(0, DataUpdater.Actualiza_post_meta(1, "_price", "1", log, closed));

            string text = File.ReadAllText(Directory.GetFiles(folder).Single());
            Assert.Contains("Error al actualizar wp_posts", text);
            Assert.Contains("Error al actualizar wp_wc_product_meta_lookup", text);
            Assert.Contains("Error al actualizar post_meta", text);
        }
    }
}

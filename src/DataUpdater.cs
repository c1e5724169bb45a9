/*
 * Copies product data from a SQL Server catalog into a MySQL staging table, then writes it into
 * the store tables for products whose source date is newer. Main reads the settings, checks both
 * connections, empties actualiza_datos, inserts one staging row per source row, reads the staging
 * table back into parallel arrays indexed by row, looks up each sku's product id and day
 * difference, and calls the three Actualiza_ helpers for every positive difference. The steps must
 * run in this order because each one depends on what the one before it filled. Every database call
 * opens its own short-lived connection from the same connection string, and one shared Log records
 * each step.
 */
using System;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using System.Configuration;

namespace Interface_Actualiza_Datos
{
    class DataUpdater
    {
        [STAThread]
        static void Main()
        {
            // Every key read here must exist in appSettings, because a missing key returns null
            // and ToString then throws before anything is logged. PuertoM and Ambiente must also
            // be integer text for int.Parse.
            string ServidorS = System.Configuration.ConfigurationManager.AppSettings["ServidorS"].ToString();
            string CatalogoS = System.Configuration.ConfigurationManager.AppSettings["CatalogoS"].ToString();
            string UsuarioS = System.Configuration.ConfigurationManager.AppSettings["UsuarioS"].ToString();
            string ContraseniaS = System.Configuration.ConfigurationManager.AppSettings["ContraseniaS"].ToString();

            string ServidorM = System.Configuration.ConfigurationManager.AppSettings["ServidorM"].ToString();
            string CatalogoM = System.Configuration.ConfigurationManager.AppSettings["CatalogoM"].ToString();
            string UsuarioM = System.Configuration.ConfigurationManager.AppSettings["UsuarioM"].ToString();
            string ContraseniaM = System.Configuration.ConfigurationManager.AppSettings["ContraseniaM"].ToString();
            int PuertoM = int.Parse(System.Configuration.ConfigurationManager.AppSettings["PuertoM"].ToString());

            // Ambiente 0 selects the test query over the titles, authors and publishers tables.
            // Any other value selects the query over the Art table.
            int Ambiente = int.Parse(System.Configuration.ConfigurationManager.AppSettings["Ambiente"].ToString());
            Log log = new Log(System.Configuration.ConfigurationManager.AppSettings["logPath"].ToString());
            // When Lista is not blank, it is placed verbatim inside an IN (...) clause, so it must
            // already be written as SQL list items, e.g. quoted codes separated by commas. Blank
            // or whitespace-only means no filter.
            string Lista = System.Configuration.ConfigurationManager.AppSettings["Lista"].ToString();

            // Mcon is reassigned by each using block below, and no connection outlives its block.
            MySqlConnection       Mcon;
            SqlConnection         Scon;
            string cadenaBDsql, cadenaMySql, Qry;

            // The working arrays start at 3000 rows; the staging read doubles them when they are full.
            string[] sku = new string[3000];
            string[] formato = new string[3000];
            string[] ultimocambiof = new string[3000];
            string[] editorial = new string[3000];
            string[] licencias = new string[3000];
            string[] paginas = new string[3000];
            decimal[] peso = new decimal[3000];
            string[] descripcion = new string[3000];

            // product_id and diferenciadias are filled by the per-sku lookup. Rows whose sku
            // matches no product keep the default 0 in both, so they fail the > 0 test that gates
            // the updates.
            int[] product_id = new int[3000];
            int[] diferenciadias = new int[3000];
            decimal[] preciolista= new decimal[3000];
            decimal[] largo= new decimal[3000];
            decimal[] alto= new decimal[3000];
            decimal[] ancho= new decimal[3000];

            decimal largo2, alto2, ancho2;
            string Qry1;
            int i;

            // These two strings are reused for every connection opened below, including inside the
            // Actualiza_ helpers, which receive cadenaMySql as a parameter.
            cadenaMySql = "server=" + ServidorM + "; uid=" + UsuarioM + ";pwd=" + ContraseniaM + ";database=" + CatalogoM + "; port=" + PuertoM;
            cadenaBDsql = "Data Source=" + ServidorS + "; Initial Catalog=" + CatalogoS + "; User Id=" + UsuarioS +
                         "; Password=" + ContraseniaS;

            log.Add("***********");
            log.Add("Inicio de Proceso Interface_Actualiza_Datos");
            // Both connections are opened once only to fail early; a failure of either is logged
            // and ends the run.
            try
            {   
                using (Mcon = new MySqlConnection(cadenaMySql))
                {
                    Mcon.Open();
                    log.Add("Conexión a MySql");
                }
                    
                using (Scon = new SqlConnection(cadenaBDsql))
                {
                    Scon.Open();
                    log.Add("Conexión a Sql Server");
                }
            }
            catch (MySqlException MSqle)
            {
                log.Add("Error " + MSqle.Source + ", Descripción " + MSqle.Message);
                return;
            }
            catch (SqlException Sqle)
            {
                log.Add("Error " + Sqle.Source + ", Descripción " + Sqle.Message);
                return;
            }

            // i counts rows inserted into actualiza_datos, and it is reset to 0 later for the
            // staging read.
            i = 0;

            // Truncar tabla actualiza_datos
            using (Mcon = new MySqlConnection(cadenaMySql))
            {
                Mcon.Open();
                using (MySqlCommand command = new MySqlCommand("truncate table actualiza_datos", Mcon))
                {
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    log.Add("Truncado de tabla");
                }
            }
            // Tomar registros de SQL Server
            log.Add("Consulta de existencias");
            // Both queries must return the same twelve columns in the same order, because the
            // reader below takes them by position: sku, autor, formato, altaf, ultimocambiof,
            // editorial, licencias, paginas, LxAxA, peso, preciolista, descripcion. CONVERT with
            // style 120 returns the dates as text.
            if (Ambiente == 0)
            {
                //Pruebas
                if (Lista.Trim() == "")
                {
                    // Test rows get a fixed LxAxA of '10x20x10.34', a paginas value computed from
                    // text lengths, and an ultimocambiof five days after the current time. The
                    // later day difference is therefore positive for any product last modified
                    // before that day.
                    Qry = "  Select distinct t.title_id as sku, a.au_fname as autor,  t.type as formato, convert(varchar(19), t.pubdate, 120) as altaf,  convert(varchar(19),  dateadd(day, +5,current_timestamp), 120) as ultimocambiof,  p.pub_name as editorial, p.pub_id as licencias,  round((len(t.title) + len(a.au_fname) + Len(t.type)) * 225 * 10 / 100, 0) as paginas,  '10x20x10.34' as LxAxA, isnull((t.advance / 100), 0) as peso, isnull(t.price, 0) as preciolista,  replace(t.title, '''', '') as descripcion  from [dbo].[titles] t  inner join[dbo].[titleauthor] ta on t.title_id = ta.title_id  inner join[dbo].[authors] a on ta.au_id = a.au_id  inner join[dbo].[publishers] p on t.pub_id = p.pub_id  where ta.au_ord = 1  order by 1 asc; ";
                }
                else
                {
                    Qry = "  Select distinct t.title_id as sku, a.au_fname as autor,  t.type as formato, convert(varchar(19), t.pubdate, 120) as altaf,  convert(varchar(19),  dateadd(day, +5,current_timestamp), 120) as ultimocambiof,  p.pub_name as editorial, p.pub_id as licencias,  round((len(t.title) + len(a.au_fname) + Len(t.type)) * 225 * 10 / 100, 0) as paginas,  '10x20x10.34' as LxAxA, isnull((t.advance / 100), 0) as peso, isnull(t.price, 0) as preciolista,  replace(t.title, '''', '') as descripcion  from [dbo].[titles] t  inner join[dbo].[titleauthor] ta on t.title_id = ta.title_id  inner join[dbo].[authors] a on ta.au_id = a.au_id  inner join[dbo].[publishers] p on t.pub_id = p.pub_id  where ta.au_ord = 1  and t.title_id in (" + Lista + ") order by 1 asc; ";

                }
            }
            else
            {
                if (Lista.Trim() == "")
                {
                    // Only rows with wMostrar = 1 and a non-null PrecioLista are read.
                    // artinfoadicional is left-joined, so an article without a match gets an empty
                    // paginas, and a null Descripcion2 becomes 'Varios'.
                    Qry = "SELECT a.Articulo sku, ISNULL(a.Descripcion2,'Varios') as autor, \ta.Presentacion as formato,CONVERT(varchar(19),Alta,120) as altaf,convert(varchar(19),\tUltimoCambio,120) as ultimocambiof,a.Fabricante as editorial, isnull(a.Linea,'') as licencias, \tisnull(c.datos,'') as paginas, a.ClaveFabricante as LxAxA,a.Peso as peso, a.PrecioLista as preciolista,   a.Descripcion1 as descripcion\tFROM Art a LEFT JOIN dbo.artinfoadicional c ON a.articulo=c.articulo \tWHERE a.wMostrar = 1 and not a.PrecioLista  is null;";
                }
                else
                {
                    Qry = "SELECT a.Articulo sku, ISNULL(a.Descripcion2,'Varios') as autor, \ta.Presentacion as formato,CONVERT(varchar(19),Alta,120) as altaf,convert(varchar(19),\tUltimoCambio,120) as ultimocambiof,a.Fabricante as editorial, isnull(a.Linea,'') as licencias, \tisnull(c.datos, '') as paginas, a.ClaveFabricante as LxAxA,a.Peso as peso, a.PrecioLista as preciolista,   a.Descripcion1 as descripcion\tFROM Art a LEFT JOIN dbo.artinfoadicional c ON a.articulo=c.articulo \tWHERE a.wMostrar = 1 \tand a.Articulo in (" + Lista + ")  and not a.PrecioLista  is null";
                }
            }
            log.Add(Qry);
            
            log.Add("Inserción en tabla actualiza_datos");
            // A separate SQL Server connection serves the read, and it stays open while each
            // staging insert opens its own MySQL connection.
            using (SqlConnection Scon2 = new SqlConnection(cadenaBDsql))
            {
                Scon2.Open();
                using (SqlCommand command = new SqlCommand(Qry, Scon2))
                {
                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Any failure on one row is logged and ends the whole run: a null
                            // column, an unparsable number or a short LxAxA. Rows inserted so far
                            // stay in actualiza_datos, and no store table is updated.
                            try
                            {
                                log.Add("-----");
                                // tomar los datos del registro sql server e insertar el registro en la tabla actualiza_datos
                                string sku2 = dr.GetString(0);
                                log.Add(sku2);
                                string autor2 = dr.GetString(1);
                                log.Add(autor2);
                                string formato2 = dr.GetString(2);
                                log.Add(formato2);
                                string altaf2 = dr.GetString(3);
                                log.Add(altaf2);
                                string ultimocambiof2 = dr.GetString(4);
                                log.Add(ultimocambiof2);
                                string editorial2 = dr.GetString(5);
                                log.Add(editorial2);
                                string licencias2 = dr.GetString(6);
                                log.Add(licencias2);
                                // paginas can come back as a number, as with the test query's
                                // computed value, so it is converted through GetValue rather than
                                // read with GetString.
                                string paginas2 = dr.GetValue(7).ToString();
                                log.Add(paginas2);
                                string largoaltoancho2 = dr.GetString(8);
                                log.Add(largoaltoancho2);
                                // peso and preciolista go through ToString and decimal.Parse,
                                // which follow the current culture's decimal separator. A database
                                // null becomes an empty string, which fails to parse.
                                decimal peso2 = decimal.Parse(dr.GetValue(9).ToString());
                                log.Add(peso2.ToString());
                                decimal preciolista2 = decimal.Parse(dr.GetValue(10).ToString());
                                log.Add(preciolista2.ToString());
                                string descripcion2 = dr.GetString(11);
                                log.Add(descripcion2);


                               // Recuperar dimensiones de Alto, Ancho, Largo del campo LxAxA de Intelisis
                                string[] Dimensiones = largoaltoancho2.Split('X', 'x');

                                // Splitting on 'X' or 'x' turns '10x20x10.34' into 10, 20 and
                                // 10.34, taken as largo, alto and ancho in that order. Parts after
                                // the third are ignored. Fewer than three parts, or a non-numeric
                                // part, throws into the catch below.
                                largo2 = decimal.Parse(Dimensiones[0]);
                                log.Add(largo2.ToString());
                                alto2 = decimal.Parse(Dimensiones[1]);
                                log.Add(alto2.ToString());
                                ancho2 = decimal.Parse(Dimensiones[2]);
                                log.Add(ancho2.ToString());


                                // autor, formato and the two dates are trimmed before binding, and
                                // the other strings are stored exactly as read.
                                Qry1 = " INSERT INTO `actualiza_datos`(`sku`,`autor`,`formato`,`altaf`,`ultimocambiof`,`editorial`,  `licencias`,`paginas`,`largo`,`alto`,`ancho`,`peso`,`preciolista`,`descripcion`) VALUES(@sku,@autor,@formato,@altaf,@ultimocambiof,@editorial,@licencias,@paginas,@largo,@alto,@ancho,@peso,@preciolista,@descripcion) ";
                                log.Add(Qry1);

                                // Each source row opens and closes its own MySQL connection, so
                                // the row count sets how many connections are made.
                                using (Mcon = new MySqlConnection(cadenaMySql))
                                {
                                    Mcon.Open();
                                    using (MySqlCommand command2 = new MySqlCommand(Qry1, Mcon))
                                    {
                                        command2.CommandType = System.Data.CommandType.Text;
                                        command2.Parameters.AddWithValue("@sku", sku2);
                                        command2.Parameters.AddWithValue("@autor", autor2.Trim());
                                        command2.Parameters.AddWithValue("@formato", formato2.Trim());
                                        command2.Parameters.AddWithValue("@altaf", altaf2.Trim());
                                        command2.Parameters.AddWithValue("@ultimocambiof", ultimocambiof2.Trim());
                                        command2.Parameters.AddWithValue("@editorial", editorial2);
                                        command2.Parameters.AddWithValue("@licencias", licencias2);
                                        command2.Parameters.AddWithValue("@paginas", paginas2);
                                        command2.Parameters.AddWithValue("@largo", largo2);
                                        command2.Parameters.AddWithValue("@alto", alto2);
                                        command2.Parameters.AddWithValue("@ancho", ancho2);
                                        command2.Parameters.AddWithValue("@peso", peso2);
                                        command2.Parameters.AddWithValue("@preciolista", preciolista2);
                                        command2.Parameters.AddWithValue("@descripcion", descripcion2);
                                        command2.ExecuteNonQuery();
                                        // i is incremented only after ExecuteNonQuery returns, so
                                        // it counts rows actually inserted.
                                        i++;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                log.Add("Error " + ex.Source + ", Descripción " + ex.Message);
                                return;
                            }
                        }        
                    }
                }
            }

            log.Add(i.ToString() + " registo(s) insertados");

            // Tomar por cada registro los datos de fecha ultimocambiof, precioLista y Dimensiones
            // Consultar tabla actualiza_datos
            i = 0;
            log.Add("Consulta en tabla actualiza_datos");
            // DATE_FORMAT keeps only the day of ultimocambiof and appends a zero time. The day
            // difference computed later therefore ignores the time of day, and this same text is
            // what gets written to post_modified.
            Qry = "select sku, autor, formato, altaf, DATE_FORMAT(ultimocambiof, '%Y/%m/%d 00:00:000') as ultimocambiof, \teditorial, licencias, paginas, largo, alto, ancho, peso, preciolista, descripcion \tfrom actualiza_datos;";

            using (Mcon = new MySqlConnection(cadenaMySql))
            {
                Mcon.Open();
                using (MySqlCommand command = new MySqlCommand(Qry, Mcon))
                {
                    using (MySqlDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Growth is checked before row i is stored. With the initial 3000
                            // slots, row 3000 triggers a resize to 6000, and row 6000 a resize to
                            // 12000. Every array indexed by row must be listed here, including the
                            // two filled by the later lookup, or access past the old length
                            // throws.
                            if (i == sku.Length)
                            {
                                Array.Resize(ref sku, i * 2);
                                Array.Resize(ref formato, i * 2);
                                Array.Resize(ref ultimocambiof, i * 2);
                                Array.Resize(ref editorial, i * 2);
                                Array.Resize(ref licencias, i * 2);
                                Array.Resize(ref paginas, i * 2);
                                Array.Resize(ref largo, i * 2);
                                Array.Resize(ref alto, i * 2);
                                Array.Resize(ref ancho, i * 2);
                                Array.Resize(ref peso, i * 2);
                                Array.Resize(ref preciolista, i * 2);
                                Array.Resize(ref descripcion, i * 2);
                                Array.Resize(ref product_id, i * 2);
                                Array.Resize(ref diferenciadias, i * 2);
                            }
                            // tomar los datos del registro e insertarlo en arrays 
                            sku[i] = dr.GetString(0);
                            formato[i] = dr.GetString(2);
                            ultimocambiof[i] = dr.GetString(4);
                            editorial[i] = dr.GetString(5);
                            licencias[i] = dr.GetString(6);
                            paginas[i] = dr.GetString(7);
                            // GetDecimal needs non-null values in the staged dimension, weight and
                            // price columns.
                            largo[i] = dr.GetDecimal(8);
                            alto[i] = dr.GetDecimal(9);
                            ancho[i] = dr.GetDecimal(10);
                            peso[i] = dr.GetDecimal(11);
                            preciolista[i] = dr.GetDecimal(12);
                            descripcion[i] = dr.GetString(13);

                            i++;

                        }
                    }
                }
            }

            log.Add(i.ToString() + " registo(s) consultados");
            
            // Para cada registro obtener el id del producto por su sku y la diferencia de días de ultimocambiof

            int j = 0;

            log.Add("Consulta de producto y diferencia");

            // For each staged row, one query finds the product whose lookup-table sku matches and
            // computes datediff(@fecha, post_modified), the whole days from the store's last
            // modification to the staged day. Example: a staged day 10 days after post_modified
            // gives 10, and the same day gives 0. j counts the lookups attempted, matched or not,
            // so it ends equal to i.
            for (int n = 0;n < i; n++)
            {
                Qry = " Select p.id, @fecha as fechaIntelisis, p.post_modified as fechaWooCom,  datediff(@fecha, p.post_modified) as diferencia  from wp_posts p inner  join wp_wc_product_meta_lookup pm on p.id = pm.product_id  where pm.sku = @sku; ";
                log.Add(Qry);

                using (Mcon = new MySqlConnection(cadenaMySql))
                {
                    Mcon.Open();
                    using (MySqlCommand command = new MySqlCommand(Qry, Mcon))
                    {
                        // @fecha is the day-only text from the staging read. The query also
                        // returns both dates, but only columns 0 and 3 are read.
                        command.Parameters.AddWithValue("@fecha", ultimocambiof[n]);
                        command.Parameters.AddWithValue("@sku", sku[n]);
                        using (MySqlDataReader dr = command.ExecuteReader())
                        {
                            // If several products share the sku, the last row read overwrites the
                            // earlier ones. If none matches, both arrays keep 0 for this row.
                            while (dr.Read())
                            {
                                // tomar los datos del registro e insertarlo en arrays 
                                product_id[n] = dr.GetInt32(0);
                                diferenciadias[n] = dr.GetInt32(3);
                            }
                        }
                    }
                }

                j++;
            }
            log.Add(j.ToString() + " registo(s) consultados");


            // Actualizar los productos con diferencia de días positiva
            int k = 0;
            log.Add("Consulta de producto y diferencia");
            for (int n = 0; n < i; n++)
            {
                // Only a strictly positive difference triggers updates, so products missing from
                // the store (id 0, difference 0) and products already at or past the staged day
                // are skipped. Because Actualiza_wp_posts sets post_modified to the staged day, an
                // unchanged source row gives 0 on the next run and is not updated again.
                if (diferenciadias[n] > 0)
                {
                    // si la diferencia es positiva entonces hay que actualizar :
                    /*
                    *   wp_posts, 
                    *   wp_wc_product_meta_lookup, 
                    *   postmeta: _regular_price, _weight, _length, _width, _height y _price
                    */

                    log.Add("----------");
                    log.Add("diferencia " + diferenciadias[n].ToString() + " dias");

                    // Actualizar wp_posts
                    Actualiza_wp_posts(descripcion[n], ultimocambiof[n], product_id[n], log, cadenaMySql);
                    
                    // Actualizar meta_lookup
                    Actualiza_meta_lookup(preciolista[n], product_id[n], sku[n], log, cadenaMySql);

                    // Each call updates existing wp_postmeta rows for this product, and both
                    // _regular_price and _price receive preciolista. The helpers' 1/0 results are
                    // not checked here, so a failed update shows only in the log, and k still
                    // counts the product.
                    Actualiza_post_meta(product_id[n], "_regular_price", preciolista[n].ToString(), log, cadenaMySql);
                    Actualiza_post_meta(product_id[n], "_weight", peso[n].ToString(), log, cadenaMySql);
                    Actualiza_post_meta(product_id[n], "_length", largo[n].ToString(), log, cadenaMySql);
                    Actualiza_post_meta(product_id[n], "_width", ancho[n].ToString(), log, cadenaMySql);
                    Actualiza_post_meta(product_id[n], "_height", alto[n].ToString(), log, cadenaMySql);
                    Actualiza_post_meta(product_id[n], "_price", preciolista[n].ToString(), log, cadenaMySql);
                    Actualiza_post_meta(product_id[n], "paginas", paginas[n], log, cadenaMySql);
                    Actualiza_post_meta(product_id[n], "formato", formato[n], log, cadenaMySql);
                    Actualiza_post_meta(product_id[n], "editorial", editorial[n], log, cadenaMySql);
                    k++;
                }

            }
            log.Add(k.ToString() + " registo(s) actualizados");

            log.Add("Fin de Proceso");

        }

        /// <summary>
        /// Sets post_modified and post_modified_gmt of one wp_posts row to the staged day text.
        /// Returns 1 when the statement ran, even if no row matched, and 0 when it threw. The query
        /// text is logged after the attempt either way, following any error line.
        /// </summary>
        public static int Actualiza_wp_posts(string descripcion, string ultimocambiof, int product_id, Log log, string cadenaMySql)
        {
            int error = 1;  // 1 :actualiza sin problemas
            string Qry;

            Qry = "Update wp_posts \tset post_modified\t= @fecha, \tpost_modified_gmt\t= @fecha \twhere id\t\t\t= @id;";

            try
            {
                using (MySqlConnection con = new MySqlConnection(cadenaMySql))
                {
                    con.Open();
                    using (MySqlCommand cmd = new MySqlCommand(Qry, con))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.AddWithValue("@fecha", ultimocambiof.Trim());
                        cmd.Parameters.AddWithValue("@id", product_id);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Add("Error al actualizar wp_posts " + ex.Message);
                error = 0;
            }

            log.Add(Qry);

            return (error);
        }

        /// <summary>
        /// Sets both min_price and max_price to the list price, only on the row that matches both
        /// the product id and the trimmed sku. Returns 1 when the statement ran without error and 0
        /// when it threw, and logs the query text after the attempt.
        /// </summary>
        public static int Actualiza_meta_lookup(decimal preciolista, int product_id, string sku, Log log, string cadenaMySql)
        {
            int error = 1;  // 1 :actualiza sin problemas
            string Qry;

            Qry = "Update wp_wc_product_meta_lookup \tset min_price = @precio, \tmax_price = @precio \twhere product_id = @id \tand sku = @sku;";

            try
            {
                using (MySqlConnection con = new MySqlConnection(cadenaMySql))
                {
                    con.Open();
                    using (MySqlCommand cmd = new MySqlCommand(Qry, con))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.AddWithValue("@precio", preciolista);
                        cmd.Parameters.AddWithValue("@id", product_id);
                        cmd.Parameters.AddWithValue("@sku", sku.Trim());
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Add("Error al actualizar wp_wc_product_meta_lookup " + ex.Message);
                error = 0;
            }
            log.Add(Qry);

            return (error);

        }

        /// <summary>
        /// Updates meta_value on every wp_postmeta row with this post_id and meta key, trimming
        /// both the value and the key first. It only updates, so a product lacking the key stays
        /// without it and the result is still 1. A result of 0 means the statement threw, and the
        /// error is logged before the query text.
        /// </summary>
        public static int Actualiza_post_meta(int product_id, string meta_key, string valor, Log log, string cadenaMySql)
        {
            int error = 1;  // 1 :actualiza sin problemas
            string Qry;


            Qry = "Update wp_postmeta set meta_value = @valor \twhere post_id = @id and meta_key = @clave;";

            try
            {
                using (MySqlConnection con = new MySqlConnection(cadenaMySql))
                {
                    con.Open();
                    using (MySqlCommand cmd = new MySqlCommand(Qry, con))
                    {
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.AddWithValue("@valor", valor.Trim());
                        cmd.Parameters.AddWithValue("@id", product_id);
                        cmd.Parameters.AddWithValue("@clave", meta_key.Trim());
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Add("Error al actualizar post_meta " + ex.Message);
                error = 0;
            }

            log.Add(Qry);

            return (error);

        }
    }
}

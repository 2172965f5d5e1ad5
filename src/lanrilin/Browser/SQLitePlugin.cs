/*
 * Exposes SQLite operations to JavaScript in a CefSharp browser. Each method forwards SQL to
 * SQLiteHelper and returns the result directly. It can also report the outcome through optional
 * JavaScript callbacks, which run on a task started with Task.Factory.StartNew and are disposed
 * after their single ExecuteAsync call. On failure, the exception becomes a JSON object with code
 * and message fields, is handed to the error callback, and is then rethrown to the caller.
 */
using CefSharp;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using lanrilin.Controls;

namespace lanrilin.Browser
{
    public class SQLitePlugin
    {
        /// <summary>
        /// The defaults, an empty password and version 3, are passed unchanged to
        /// SQLiteHelper.OpenDatabase.
        /// </summary>
        public void OpenDatabase(string dbName,string password="",int dbVersion = 3)
        {
            SQLiteHelper.OpenDatabase(dbName,password,dbVersion);
        }

        public string ExecuteQuery(string sql, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            App.ClearMemory(sql);
            // Starts as "{}" so the finally block always has a string to log; the catch block
            // overwrites it with the error JSON.
            string results = "{}";
            try
            {
                results = SQLiteHelper.ExecuteReader(sql);
                if (successback != null)
                {
                    // The callback runs on a task that is not awaited, so this method can return
                    // before JavaScript receives the result.
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                            await successback.ExecuteAsync(results);
                    });
                }
            }
            catch (Exception ex)
            {
                // For example, HResult -1 with message "bad" gives {"code":"-1","message":"bad"};
                // JsonConvert.ToString adds the quotes and escapes the message.
                results = "{\"code\":\"" + ex.HResult + "\",\"message\":" + JsonConvert.ToString(ex.Message) + "}";
                //javascript无法接受换行，这里需要去除换行
                results = results.Replace("\r\n", "");
                if (errorBack != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (errorBack)
                            await errorBack.ExecuteAsync(results);
                    });
                }
                // Rethrown after the error callback is scheduled, so JavaScript gets both the
                // callback and the exception; the finally block still logs.
                throw ex;
            }
            finally
            {
                // Only the first 100 characters of the result or error JSON are logged.
                Log.WriterNormalLog(results.Length > 100 ? results.Substring(0, 100) : results);
            }
            return results;
        }

        public void ExecuteSql(string sql,IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            App.ClearMemory(sql);
            // Stays 0 if ExecuteNonQuery throws, so the finally block logs "0" on failure.
            int result = 0;
            try
            {
                result = SQLiteHelper.ExecuteNonQuery(sql);

                if (successback != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                            await successback.ExecuteAsync(result);
                    });
                }
            }
            catch (Exception ex)
            {
                if (errorBack != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (errorBack)
                        {
                            // The error JSON is built inside the task here, so it is not logged;
                            // only the integer result is.
                            var results = "{\"code\":\"" + ex.HResult + "\",\"message\":" + JsonConvert.ToString(ex.Message) + "}";
                            //javascript无法接受换行，这里需要去除换行
                            results = results.Replace("\r\n", "");
                            await errorBack.ExecuteAsync(results);
                        }
                    });
                }
                throw ex;
            }
            finally
            {
                Log.WriterNormalLog(Convert.ToString(result));
            }

        }

        /// <summary>
        /// 【已过期，请使用ExecuteSqlBatch(System.Collections.Generic.List 方法，减少数据在c#和JavaScript的转换】
        /// </summary>
        /// <param name="sqls">sql按分号分割好的字符串。</param>
        public int ExecuteSqlBatch_sqls(string sqls, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            App.ClearMemory(sqls);
            sqls = sqls.Trim();
            // Empty or whitespace-only input counts as success: the method returns 1 and fires the
            // success callback without touching the database.
            if (string.IsNullOrEmpty(sqls))
            {
                if (successback != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                            await successback.ExecuteAsync(1);
                    });
                }
                return 1;
            }
            //去除末尾的分号，因为JavaScript转到c#时，最后的分号会转成空
            if (sqls.EndsWith(";"))
            {
                // Only one trailing semicolon is removed, so "a;b;" becomes "a;b".
                sqls = sqls.Substring(0, sqls.Length - 1);
            }
            // The whole string is passed as a single list item; it is not split into statements
            // here.
            var sqlList = new System.Collections.Generic.List<string> { sqls };
            return ExecuteSqlBatch(sqlList, successback, errorBack);
        }

        public int ExecuteSqlBatch(System.Collections.Generic.List<string> sqlList, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            // A null or empty list is treated as success and returns 1, the same as a completed
            // batch.
            if (sqlList == null || sqlList.Count <= 0)
            {
                if (successback != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                            await successback.ExecuteAsync(1);
                    });
                }
                return 1;
            }
            int result = 0;
            try
            {
                SQLiteHelper.ExecuteNonQueryBatch(sqlList);
                if (successback != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                            await successback.ExecuteAsync(1);
                    });
                }
                // Success is always reported as 1, whatever the number of statements in the batch.
                result = 1;
            }
            catch (Exception ex)
            {
                if (errorBack != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (errorBack)
                        {
                            var results = "{\"code\":\"" + ex.HResult + "\",\"message\":" + JsonConvert.ToString(ex.Message) + "}";
                            //javascript无法接受换行，这里需要去除换行
                            results = results.Replace("\r\n", "");
                            await errorBack.ExecuteAsync(results);
                        }
                    });
                }
                throw ex;
            }
            // This line is outside any finally block, so it runs only on success and always logs
            // "1".
            Log.WriterNormalLog(Convert.ToString(result));
            return result;
        }
    }
}

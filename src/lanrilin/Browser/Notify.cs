/*
 * Exposes desktop functions to the web page hosted in the main CefSharp browser. Public methods
 * take plain values plus optional IJavascriptCallback arguments, do their work against App,
 * UserHelper, SQLiteHelper, printers, serial ports or speech, and report back through those
 * callbacks, usually with success text or an exception message. Most methods catch their errors
 * and either log them or pass them to an onfail callback; updateSetting also rethrows.
 * init_logininfo wires MQTT messages to local actions, and execScale keeps one scale port in
 * _rs232 whose readings are pushed back into the page. switchwindow stores a callback in
 * App.common_print_function, which OnLine.PrintPOS later invokes.
 */
using System;
using System.IO;
using CefSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Windows.Forms;
using POS.SerialPort;
using System.Collections.Generic;
using System.Threading.Tasks;
using POS.Core.Model;
using POS.SerialPort.Common;
using lanrilin.Extensions;
using lanrilin.Controls;
using lanrilin.Files;
using PrintCore;
using ESCPOS.Printer;
using System.Speech.Synthesis;
using System.IO.Ports;

namespace lanrilin.Browser
{
    public class Notify
    {
        /// <summary>
        /// Serial connection to the electronic scale. It is null when no scale is open, and only
        /// execScale replaces or closes it.
        /// </summary>
        private RS232 _rs232;
        private SQLitePlugin plugin = new SQLitePlugin();
        /// <summary>
        /// Shared by every Notify instance and created on the first PlayVoice call, so later calls
        /// reuse the same synthesizer and its speech queue.
        /// </summary>
        static SpeechSynthesizer synth = null;
        /// <summary>
        /// Zh-CN voice cached by PlayVoice. It stays null, and the search repeats, while no enabled
        /// matching voice exists.
        /// </summary>
        static InstalledVoice iv = null;
        public Notify()
        {
        }

        //显示登录菜单
        public void showPopup()
        {
            // Does nothing until the popup object exists; init is then called on its main form,
            // cast to Frm_Popup.
            if (App.popupObj != null)
            {
                ((lanrilin.Popup.Frm_Popup)App.popupObj.mainform).init();
            }
        }

        /// <summary>
        /// 显示开发者工具
        /// </summary>
        public void showDevTools()
        {
            App.browserShowObj.browser.GetBrowser().ShowDevTools();
        }

        /// <summary>
        /// Passes the page's arguments to App.Switchwindow as JSON. It keeps onsuccess as
        /// App.common_print_function, the callback that OnLine.PrintPOS later uses to send print
        /// data back to this page.
        /// </summary>
        public void switchwindow(object param, IJavascriptCallback onsuccess = null)
        {
            string jsonText = JsonConvert.SerializeObject(param);
            JObject jobj = JObject.Parse(jsonText);
            App.Switchwindow(jsonText);
            App.common_print_function = onsuccess;
        }

        //获取页面传递的数据
        public string created(IJavascriptCallback onsuccess = null)
        {
            // App.BeforeInit supplies the URL returned to the page; the "created" callback is
            // fired asynchronously and not awaited.
            var _url = App.BeforeInit();
            if (onsuccess != null)
            {
                onsuccess.ExecuteAsync("created");
            }
            return _url;
        }

        //初始化登录信息
        public void init_logininfo(object param, IJavascriptCallback onsuccess = null)
        {
            try
            {
                // The login data arrive as a JS object, so they are serialized back to JSON text
                // before UserHelper parses them.
                string jsonSerial = JsonConvert.SerializeObject(param);
                Log.WriterNormalLog("init_logininfo:" + jsonSerial);
                UserHelper.InitLogin(jsonSerial);
                // A Mqtt value of -1 disables remote commands. Any other value subscribes a
                // handler that dispatches each message by its sendtype.
                if (!UserHelper.Mqtt.Equals(-1))
                {
                    MqttCore.Instance.Subscribe(ReceivedMessage =>
                    {
                        // Errors from a single message are logged here rather than thrown out of
                        // the subscription callback.
                        try
                        {
                            MqttReceivedMessage receiveData = JsonConvert.DeserializeObject<MqttReceivedMessage>(ReceivedMessage);
                            switch (receiveData.sendtype)
                            {
                                case MqttMessageType.DownloadFile:
                                    // Keeps only the part after the last "/" as the local file
                                    // name. For "files/a/b.db" the last "/" is at index 7,
                                    // Remove(0, 8) leaves "b.db", and the file is saved in the
                                    // database directory. With no "/", LastIndexOf gives -1 and
                                    // the whole path is kept.
                                    string desfile = Path.Combine(SQLiteHelper.directory, receiveData.filepath.Remove(0, receiveData.filepath.LastIndexOf("/") + 1));
                                    FileManager.DownloadFile(receiveData.filepath, desfile);
                                    Log.WriterNormalLog(string.Format("下载{0}", receiveData.filepath));
                                    break;
                                case MqttMessageType.UploadData:
                                    uploaddata();
                                    break;
                                case MqttMessageType.UploadFile:
                                    // The path is joined by plain concatenation, so directory must
                                    // end with a separator or filepath must start with one.
                                    POSApiHelper.UpLoadFile(SQLiteHelper.directory + receiveData.filepath);
                                    break;
                                case MqttMessageType.UploadLog:
                                    POSApiHelper.UpLoadLogFile(receiveData.filepath);
                                    break;
                                case MqttMessageType.PopMsg:
                                    // The message text is run as script in the main page.
                                    popmsg(receiveData.msg);
                                    break;
                                case MqttMessageType.ExecSql:
                                    // msg is executed as SQL; only a non-empty result is logged,
                                    // as a row count.
                                    var dt = SQLiteHelper.ExecuteDataTable(receiveData.msg);
                                    if (dt!=null&&dt.Rows.Count>0) Log.WriterNormalLog(string.Format("执行条数{0}", dt.Rows.Count));
                                    break;
                                default:
                                    // Other message types reach the page only when they carry an
                                    // order number, and the page receives the raw JSON text.
                                    if(!string.IsNullOrWhiteSpace(receiveData.orderno))
                                    {
                                        onsuccess.ExecuteAsync(ReceivedMessage);
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriterExceptionLog(ex.Message);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        /// <summary>
        /// Uploads the local data database file. It is called either by the page or by an
        /// UploadData MQTT message, in which case there is no callback.
        /// </summary>
        public void uploaddata(IJavascriptCallback onsuccess = null)
        {
            try
            {
                POSApiHelper.UpLoadDatadbFile();
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("uploaddata success");
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        /// <summary>
        /// Ignores param and only reports success to the callback.
        /// </summary>
        public void downloaddata(string param, IJavascriptCallback onsuccess = null)
        {
            if (onsuccess != null)
            {
                onsuccess.ExecuteAsync("popmsg success");
            }
        }


        //弹出提示信息
        public void popmsg(string param, IJavascriptCallback onsuccess = null)
        {
            // The script runs asynchronously, so success is reported before the script has
            // finished.
            App.browserShowObj.browser.GetBrowser().MainFrame.EvaluateScriptAsync(param);
            if (onsuccess != null)
            {
                onsuccess.ExecuteAsync("popmsg success");
            }
        }

        /// <summary>
        /// hideControlBox and showControlBox toggle the main form's title-bar buttons;
        /// showControlBox also clears App.isClose, which showTipsDialog sets.
        /// </summary>
        public void hideControlBox()
        {
            App.frmShow.ControlBox = false;
        }

        public void showControlBox()
        {
            App.isClose = false;
            App.frmShow.ControlBox = true;
        }

        public object showTipsDialog()
        {
            // Marks a pending close and hides the window buttons, then asks the page to show its
            // tips dialog, waiting up to three seconds for the script result; closeCancel undoes
            // both.
            App.isClose = true;
            hideControlBox();
            return App.browserShowObj.EvaluateScript("demo.$store.state.show.showTipsDialog=true;", TimeSpan.FromSeconds(3));
        }

        public void closeCancel()
        {
            showControlBox();
        }

        //清空系统数据
        public void clearData(object jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                hideControlBox();
                string jsonSerial = "";
                // String input may hold raw backslashes. The regex doubles any backslash not
                // followed by a legal JSON escape character, so "C:\data" becomes "C:\\data" and
                // parses back to C:\data. Objects are serialized instead.
                if (jsonText.GetType().Name.Equals("String"))
                {
                    string regex = "(\\\\[^bfrnt\\\\/'\\\"])";
                    jsonSerial = Regex.Replace(Convert.ToString(jsonText), regex, @"\$1");
                }
                else
                {
                    jsonSerial = JsonConvert.SerializeObject(jsonText);
                }
                JObject jobj = JObject.Parse(jsonSerial);
                string islocalonly = jobj.GetValue("islocalonly").ToString();
                // islocalonly "0" clears the POS server and then the VIP server first; any other
                // value only clears the local database.
                if (islocalonly.Equals("0"))
                {
                    Log.WriterNormalLog("clearPOSData:start");
                    string vscode = jobj.GetValue("vscode").ToString();
                    string param = "{\"vscode\":\"" + vscode + "\"}";
                    string result = Utils.SendPost(getApiUrl("posurl") + "/clear/data", param);
                    jobj = JObject.Parse(result);
                    // Each server must reply with code "0". Otherwise the reply goes to onfail and
                    // the method returns before data.db is touched, so a failed POS clear also
                    // skips the VIP clear.
                    if (!jobj.ContainsKey("code") || !jobj.GetValue("code").ToString().Equals("0"))
                    {
                        Log.WriterNormalLog(jobj.ToString());
                        if (onfail != null) onfail.ExecuteAsync(jobj.ToString());
                        return;
                    }
                    Log.WriterNormalLog("clearVIPData:start");
                    result = Utils.SendPost(getApiUrl("vipurl") + "/vip/clearData", "{\"systemName\": \"zhangguizhinang\"}");
                    jobj = JObject.Parse(result);
                    if (!jobj.ContainsKey("code") || !jobj.GetValue("code").ToString().Equals("0"))
                    {
                        Log.WriterNormalLog(jobj.ToString());
                        if (onfail != null) onfail.ExecuteAsync(jobj.ToString());
                        return;
                    }
                }

                Log.WriterNormalLog("clear data.db");
                string dbName = "data.db";
                string dbPath = SQLiteHelper.FullPath;
                // The database is not deleted but renamed in the same directory with an 18-digit
                // yyyyMMddHHmmssffff prefix before "data.db". The directory is concatenated
                // directly, so it must end with a separator.
                string backupPath = SQLiteHelper.directory + DateTime.Now.ToString("yyyyMMddHHmmssffff") + dbName;
                File.Move(dbPath, backupPath);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("success");
                }
            }
            catch (Exception ex)
            {
                Log.WriterNormalLog("clear " + ex.Message);
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
            finally
            {
                // Runs on every exit, including the early returns, so the window buttons come back
                // and App.isClose is cleared.
                showControlBox();
            }
        }

        /// <summary>
        /// 重启页面
        /// </summary>
        /// <example>
        ///NetHelper.execjs({class:'notify',method:'reloadForm'})
        /// </example>
        public void reloadForm()
        {
            try
            {
                // Reload errors are only logged; the page gets no result.
                App.browserShowObj.Reload();
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        //关闭整个程序
        public void CloseMainForm()
        {
            try
            {
                // Closing touches forms and browsers, so the work is marshalled to the UI thread.
                // The inner catch logs failures of the close steps, and the outer one logs
                // failures of the invoke itself.
                App.mainform.InvokeOnUiThreadIfRequired(() => 
                {
                    try
                    {
                        Log.WriterNormalLog("CloseMainForm:start");
                        // The buttons are restored and the second screen closed before CloseApp
                        // shuts the main browser.
                        App.frmShow.ControlBox = true;
                        closeSecondScreen();
                        App.browserShowObj.CloseApp();
                        Log.WriterNormalLog("CloseMainForm:end");
                    }
                    catch (Exception ex)
                    {
                        Log.WriterNormalLog("CloseMainForm:" + ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog("CloseMainForm:"+ex.Message);
            }
        }



        public bool isConnected()
        {
            // Every check is also written to the normal log.
            var b = NetworkConnection.IsConnected;
            Log.WriterNormalLog("isConnected........................"+b.ToString());
            return b;
        } 

        public void reSendToWebBrowser()
        {
            UserHelper.ReSendToWebBrowser();
        }

        public string getMac()
        {
            return Configs.Mac;
        }

        public string getVersion()
        {
            string version = Configs.Version;
            // Non-product builds get the suffix, so a version X is returned as "X(体验版)".
            if (Configs.is_product.Equals(false))
            {
                version += "(体验版)";
            }
            return version;
        }

        /// <summary>
        /// Maps a key from the page to a configured base URL; an unknown key returns an empty
        /// string. clearData uses it as well.
        /// </summary>
        public string getApiUrl(string type)
        {
            string url = "";
            switch (type)
            {
                case "ip":
                    url = App.Config.APIURL;
                    break;
                case "posurl":
                    url = App.Config.POSURL;
                    break;
                case "vipurl":
                    url = App.Config.VIPURL;
                    break;
                case "pushurl":
                    url = App.Config.PUSHURL;
                    break;
                case "payurl":
                    url = App.Config.PAYURL;
                    break;
                case "webSocketUrl":
                    url = App.Config.WEBSOCKETURL;
                    break;
            }
            return url;
        }

        //保存图像
        public void saveImage(string type, string filebase64, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                string workDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Configs.LogoDir);
                if (!Directory.Exists(workDir))
                {
                    Directory.CreateDirectory(workDir);
                }
                string imageName = type + ".png";
                // One file per type is overwritten on each save, e.g. type "logo" becomes
                // logo.png. The data-URL header is dropped at the first comma, so
                // "data:image/png;base64,AAA" leaves "AAA"; with no comma, IndexOf gives -1 and
                // the whole string is decoded.
                string savePath = Path.Combine(workDir, imageName);
                using Image decoded = filebase64.Substring(filebase64.IndexOf(",") + 1).Base64StringToImage();
                using Image img = new Bitmap(decoded);
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }
                img.Save(savePath);
                // Backslashes in LogoDir become "/", and a fresh 32-character GUID query makes the
                // URL differ on every save, so the page does not reuse a cached copy of the old
                // image.
                string url = Configs.Scheme + "://" + Configs.DomainName + "/" + Configs.LogoDir.Replace(@"\", @"/") + "/" + imageName + "?" + Guid.NewGuid().ToString("N");
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync(url);
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }


        //打印小票
        public void printtip(string printname, string jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                string regex = "(\\\\[^bfrnt\\\\/'\\\"])";
                jsonText = Regex.Replace(jsonText, regex, @"\$1");
                // jsonText must be a JSON array, and each element is printed as its own ticket
                // with a printer looked up per element. The first failure stops the remaining
                // elements and goes to onfail.
                JArray jsonObj = JArray.Parse(jsonText);
                foreach (JToken jobj in jsonObj)
                {
                    Printer_70 printer_70 = PrinterFactory.GetPrinter_70(printname);
                    printer_70.Print(jobj);
                }
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("printtip success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }


        public void PrintLabel(string printname, string jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                Log.WriterNormalLog(printname + ":" + jsonText);
                // The page sends a bare array, which is wrapped into an object: "[{...},{...}]"
                // becomes "{items:[{...},{...}]}", and Json.NET accepts the unquoted name. An
                // empty array "[]" fails with "data is null".
                PrintLabelModel obj = JsonConvert.DeserializeObject<PrintLabelModel>(string.Format("{{items:{0}}}", jsonText));
                if (obj == null || obj.items == null || obj.items.Count == 0)
                {
                    if (onfail != null)
                    {
                        onfail.ExecuteAsync("data is null");
                    }
                    return;
                }
                obj.printname = printname;
                PrintHelper.PrintLabel(obj);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("PrintLabel success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        public void PrintLabel40(string printname, string jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                Log.WriterNormalLog(printname + ":" + jsonText);
                PrintLabelModel obj = JsonConvert.DeserializeObject<PrintLabelModel>(string.Format("{{items:{0}}}", jsonText));
                if (obj == null || obj.items == null || obj.items.Count == 0)
                {
                    if (onfail != null)
                    {
                        onfail.ExecuteAsync("data is null");
                    }
                    return;
                }
                obj.printname = printname;
                // Same as PrintLabel, except that setModel_40 is applied to the model before
                // printing.
                obj.setModel_40();
                PrintHelper.PrintLabel(obj);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("PrintLabel success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        //打印小票
        public void PrintPOS(object jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                // Passes the same logo directory that saveImage writes to.
                PrinterNomalFactory.PrintCommon(jsonText, Configs.LogoDir);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("PrintPOS success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        //打开钱箱
        public void OpenCashBox(string printname, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                POSPrinter printer = new POSPrinter(printname);
                printer.OpenDrawer();
                printer.PrintDocument();
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("OpenCashBox success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        //打开钱箱-独立
        public void OpenCashBox_separate(string _spPortName, int _spBaudRate, int _spDataBits, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null, StopBits _spStopBits = StopBits.One)
        {
            try
            {
                using System.IO.Ports.SerialPort printer = new System.IO.Ports.SerialPort();
                // Port settings come straight from the page. StopBits is the last, optional
                // parameter and defaults to One, and parity keeps the SerialPort default. The
                // using declaration disposes the port even when Open or WriteLine throws.
                printer.PortName = _spPortName;
                printer.BaudRate = _spBaudRate;
                printer.StopBits = _spStopBits;
                printer.DataBits = _spDataBits;
                printer.Open();
                //钱箱弹开指令
                string dsn = '\x1b'.ToString() + 'p'.ToString() + '\0'.ToString() + 'E'.ToString() + 'E'.ToString();
                // WriteLine appends the port's NewLine after the command, and the port is closed
                // right after.
                printer.WriteLine(dsn);
                printer.Close();
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("OpenCashBox success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        /// <summary>
        /// 获取打印机列表
        /// </summary>
        /// <returns></returns>
        public string ListPrinters()
        {
            // Returns the printer list held in App.Printers unchanged.
            return App.Printers;
        }

        /// <summary>
        /// 添加第二屏广告后 立即刷新第二屏
        /// </summary>
        /// <returns></returns>
        public async void reloadAd()
        {
            try
            {
                // Both reload methods do nothing without a second-screen browser. The work runs on
                // a thread-pool thread, and because they are async void they return to the page at
                // once, with errors only logged.
                if (App.browserBackObj != null && App.browserBackObj.browser != null)
                {
                    await Task.Run(() =>
                    {
                        App.browserBackObj.reloadAdvertData();
                    });
                }
            }
            catch (Exception ex) 
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        /// <summary>
        /// 刷新第二屏url
        /// </summary>
        public async void reloadScreen2(Object data)
        {
            try
            {
                if (App.browserBackObj != null && App.browserBackObj.browser != null)
                {
                    await Task.Run(() =>
                    {
                        App.browserBackObj.Reload(data);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        /// <summary>
        /// Handler for scale readings; it waits 1 ms and then forwards the reading to sendScale.
        /// </summary>
        private void Rs232_ExecuteResponseAsync(string data)
        {
            System.Threading.Thread.Sleep(1);
            sendScale(data);
        }

        //通过js发送到电子秤
        public async void sendScale(string data)
        {
            try
            {
                // Only changed readings reach the page. Script is a format string whose {0}
                // receives the reading, e.g. "setWeight('{0}')" with "1.25" gives
                // "setWeight('1.25')". Literal braces in the script must be doubled, or Format
                // throws and the error is logged.
                if (_rs232.Changed(data))
                {
                    string script = string.Format(_rs232.Script, data);
                    await App.browserShowObj.browser.GetBrowser().MainFrame.EvaluateScriptAsync(script);
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        //打开串口
        public void execScale(object param)
        {
            try
            {
                // A null argument closes and drops any open scale.
                if(param == null)
                {
                    if (_rs232 != null)
                    {
                        _rs232.ClosePort();
                        _rs232 = null;
                    }
                    return;
                }
                string jsonText = JsonConvert.SerializeObject(param);
                JObject jobj = JObject.Parse(jsonText);
                // Opening needs exec "open" and a non-empty scaleName; any other request closes
                // the current scale. The old port is closed before the new settings are parsed, so
                // a missing key or bad number leaves no scale open and is only logged.
                if (jobj["exec"].ToString() == "open" && !string.IsNullOrEmpty(jobj["scaleName"].ToString()))
                {
                    if (_rs232 != null)
                    {
                        _rs232.ClosePort();
                        _rs232 = null;
                    }
                    string spPortName = jobj["port"].ToString();
                    int spBaudRate = System.Convert.ToInt32(jobj["baudrate"].ToString());
                    int _spDataBits = System.Convert.ToInt32(jobj["databits"].ToString());
                    // Parity and stop bits arrive as numbers and are cast to the enums, e.g.
                    // parity "0" is Parity.None and stopBits "1" is StopBits.One.
                    Parity spParity = (Parity)int.Parse(jobj["parity"].ToString());
                    StopBits _spStopBits = (StopBits)int.Parse(jobj["stopBits"].ToString()); 
                    string scaleName = jobj["scaleName"].ToString();
                    _rs232 = new RS232(spPortName, spBaudRate, _spDataBits, spParity, _spStopBits, scaleName);
                    _rs232.Script = jobj["script"].ToString();
                    // Readings arrive through ExecuteResponse into Rs232_ExecuteResponseAsync.
                    _rs232.ExecuteResponse += new ExecuteResponseHandle(Rs232_ExecuteResponseAsync);
                }
                else
                {
                    if (_rs232 != null)
                    {
                        _rs232.ClosePort();
                        _rs232 = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        //获取电子秤名称列表
        public string getScaleList()
        {
            // Returns an empty string if the scale list cannot be read.
            string scalejson = string.Empty;
            try
            {
                scalejson = JsonConvert.SerializeObject(ElectronicScaleHelper.GetAllElectronicScale());
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }

            return scalejson;

        }

        //获取串口列表
        public string[] getPortNames()
        {
            return System.IO.Ports.SerialPort.GetPortNames();

        }

        //客显
        public void customerdisplay(object param, IJavascriptCallback funsuccess = null, IJavascriptCallback funfail = null)
        {
            try
            {
                // Fails at once with "客显设备异常" when App.hasCustomerDisplay is false.
                if (!App.hasCustomerDisplay)
                {
                    if (funfail != null)
                    {
                        funfail.ExecuteAsync("客显设备异常");
                    }

                    return;
                }
                string jsonText = JsonConvert.SerializeObject(param);
                JObject jobj = JObject.Parse(jsonText);
                string spPortName = jobj["port"].ToString();
                int spBaudRate = System.Convert.ToInt32(jobj["baudrate"].ToString());
                int _spDataBits = System.Convert.ToInt32(jobj["databits"].ToString());
                // Unlike in execScale, stop bits are passed on as text, and a new CustomerDisplay
                // is built for each call.
                string _spStopBits = jobj["stopBits"].ToString();

                CustomerDisplay customerDisplay = new CustomerDisplay(spPortName, spBaudRate, _spStopBits, _spDataBits);
                // displaytype and displaydata are optional; without displaydata an empty string is
                // shown.
                if (jobj["displaytype"] != null)
                {
                    customerDisplay.DispiayType = (CustomerDispiayType)System.Convert.ToInt32(jobj["displaytype"].ToString());
                }
                string displaydata = "";
                if (jobj["displaydata"] != null)
                {
                    displaydata = jobj["displaydata"].ToString();
                }
                customerDisplay.DisplayData(displaydata);
                if (funsuccess != null)
                {
                    funsuccess.ExecuteAsync("success");
                }
            }
            catch (Exception ex)
            {
                if (funfail != null)
                {
                    funfail.ExecuteAsync(ex.Message);
                }
            }
        }

        //设置会员读卡模式
        public void SetVipCardReader(int useCardReader, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                // The mode is passed on as text. The callback reports start for 1 and stop for any
                // other value.
                UserHelper.ReadCard_init($"{useCardReader}");
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync(useCardReader == 1 ? "SetVipCardReader_Start success" :"SetVipCardReader_Stop success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }


        /// <summary>
        /// 播放语音 
        /// </summary>
        /// <param name="voice"></param>
        /// <param name="onfail"></param>
        /// <example>
        /// NetHelper.execjs({class:'notify',method:'PlayVoice',param:['晚上好']})
        /// </example>
        public void PlayVoice(string voice, IJavascriptCallback onfail = null)
        {
            try
            {
                if (synth == null)
                {
                    synth = new SpeechSynthesizer();
                }
                if (iv == null)
                {
                    // Picks the first enabled voice whose culture name is zh-CN, in any letter
                    // case.
                    foreach (var o in synth.GetInstalledVoices())
                    {
                        if (o.Enabled && "zh-cn".Equals(o.VoiceInfo.Culture.Name.ToLower()))
                        {
                            iv = o;
                            break;
                        }
                    }
                }
                // If no such voice exists, iv is still null and this line throws. The message goes
                // to onfail and the log, and the next call searches again.
                synth.SelectVoice(iv.VoiceInfo.Name);
                // SpeakAsync queues the text on the shared synthesizer and returns before speech
                // ends, so overlapping calls are spoken one after another.
                synth.SpeakAsync(voice);

                Log.WriterNormalLog(voice);

            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
                Log.WriterExceptionLog(ex.Message);
            }
        }

        //关闭第二屏
        public void closeSecondScreen()
        {
            try
            {
                // Also used by CloseMainForm; it does nothing when there is no second screen.
                if (App.browserBackObj != null)
                {
                    App.browserBackObj.CloseAll();
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        //获取海报信息
        public void getPoster(IJavascriptCallback onsuccess = null)
        {
            try
            {
                // The poster list is only loaded when there is a callback to receive it.
                if (onsuccess != null)
                {
                    List<Poster> list = UserHelper.getPoster();
                    string json = JsonConvert.SerializeObject(list);
                    onsuccess.ExecuteAsync(json);
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        //更新设置参数
        public string updateSetting(string sql, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            string results;
            try
            {
                // The SQL from the page runs as given, and the reader's result text is returned to
                // the caller.
                results = SQLiteHelper.ExecuteReader(sql);
                if (successback != null)
                {
                    // The callback runs on a background task with the result plus
                    // UserHelper.UpdateSetinng() as a second argument, and then the second screen
                    // reloads its settings. The using block disposes the callback afterwards.
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                        {
                            await successback.ExecuteAsync(results, UserHelper.UpdateSetinng());
                            if (App.browserBackObj != null) App.browserBackObj.Reload_FromUpSetting();
                        }
                    });
                }

            }
            catch (Exception ex)
            {
                // Errors become JSON of the form {"code":"<HResult>","message":"<escaped text>"},
                // with CR LF pairs removed, for the error callback.
                results = "{\"code\":\"" + ex.HResult + "\",\"message\":" + JsonConvert.ToString(ex.Message) + "}";
                //使signalr对象监控不到信息
                results = results.Replace("\r\n", "");
                if (errorBack != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (errorBack)
                        {
                            await errorBack.ExecuteAsync(results);
                        }
                    });
                }
                // The exception is still rethrown after the error callback is scheduled, so the
                // caller sees it as well.
                throw ex;
            }
            return results;
        }
    }
}

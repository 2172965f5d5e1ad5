/*
 * Prints through the program's printing calls to two queues, then reads what came out. "PDF"
 * writes a file into PdfDir, and "Drawer" appends raw bytes to RawOut. A PDF test lists the files
 * before it prints and then polls for a new file whose text, extracted with pdftotext, contains
 * every expected part. The cash-box test reads only the bytes added after the length it recorded
 * at the start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace lanrilin.Tests
{
    [Collection("program")]
    public class PrintTests
    {
        const string PdfDir = "/root/PDF";
        const string RawOut = "/tmp/lanrilin-raw.bin";
        /// <summary>
        /// string.Format template for a one-item label array: {0} is the name and {1} the code, and
        /// the doubled braces are literal JSON braces.
        /// </summary>
        const string Label = "[{{\"name\":\"{0}\",\"code\":\"{1}\",\"sale_price\":\"12.50\",\"commodityDate\":\"2024-05-01\",\"commodityEndDate\":\"180\"}}]";
        readonly ProgramFixture program;

        public PrintTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void LabelsPrintAsOnePdfPageEach()
        {
            var before = PdfFiles();
            var ok = new Callback();
            program.External.PrintLabel("PDF", string.Format(Label, "标签六十", "6901234567892"), ok, new Callback());
            // Printing can be slow, so the callback is given up to 60 seconds.
            Assert.Equal("PrintLabel success", ok.Next(60)[0]);
            string text = NewPdf(before, "标签六十", "商品售价：￥12.50", "生产日期：2024-05-01", "保质期：180天");
            // pdftotext ends each page with a form feed, so exactly one '\f' means the label
            // printed as one page.
            Assert.Equal(1, text.Count(c => c == '\f'));

            before = PdfFiles();
            program.External.PrintLabel40("PDF", string.Format(Label, "标签四十", "6901234567892"), ok, new Callback());
            Assert.Equal("PrintLabel success", ok.Next(60)[0]);
            // The shelf-life text is checked as two separate parts, so the test passes even if the
            // two pieces are not next to each other in the extracted text.
            text = NewPdf(before, "标签四十", "商品售价：￥12.50", "生产日期：2024-05-01", "保质", "180天");
            Assert.Equal(1, text.Count(c => c == '\f'));
        }

        [Fact]
        public void PrinttipPrintsEachTicket()
        {
            var before = PdfFiles();
            var ok = new Callback();
            program.External.printtip("PDF", "[{\"title\":\"提示甲\",\"lines\":[\"桌号：8\"]},{\"title\":\"提示乙\",\"lines\":[\"奶茶 少冰\"]}]", ok, new Callback());
            Assert.Equal("printtip success", ok.Next(60)[0]);
            // Both searches use the same before list, so each ticket is found whether the two land
            // in one PDF or in separate ones.
            NewPdf(before, "提示甲", "桌号：8");
            NewPdf(before, "提示乙", "奶茶 少冰");
        }

        [Fact]
        public void PrintPosPrintsTheReceipt()
        {
            var before = PdfFiles();
            var ok = new Callback();
            program.External.PrintPOS("{\"printname\":\"PDF\",\"width\":58,\"title\":\"收银小票\",\"lines\":[\"单号：A1001\"],"
                + "\"items\":[{\"name\":\"矿泉水\",\"qty\":\"2\",\"price\":\"1.50\",\"amt\":\"3.00\"}],\"totals\":[{\"name\":\"合计\",\"value\":\"3.00\"}]}", ok, new Callback());
            Assert.Equal("PrintPOS success", ok.Next(60)[0]);
            NewPdf(before, "收银小票", "单号：A1001", "矿泉水", "1.50", "合计", "3.00");
        }

        [Fact]
        public void OpenCashBoxSendsEscPToTheRawQueue()
        {
            // Records the raw output's current length so that bytes from earlier runs are skipped.
            long from = File.Exists(RawOut) ? new FileInfo(RawOut).Length : 0;
            var ok = new Callback();
            program.External.OpenCashBox("Drawer", ok, new Callback());
            Assert.Equal("OpenCashBox success", ok.Next(30)[0]);
            ProgramFixture.Wait(() => File.Exists(RawOut) && new FileInfo(RawOut).Length > from, 30);
            byte[] added = File.ReadAllBytes(RawOut).Skip((int)from).ToArray();
            // The appended data must start with ESC p, the cash drawer command.
            Assert.Equal(new byte[] { 0x1B, 0x70 }, added.Take(2));
        }

        [Fact]
        public void ListPrintersNamesBoth()
        {
            var names = program.External.ListPrinters().Split(',');
            Assert.Contains("PDF", names);
            Assert.Contains("Drawer", names);
        }

        [Fact]
        public void BadInputAnswersThroughOnfailAndNonEanCodesStillPrint()
        {
            var ok = new Callback();
            var fail = new Callback();
            program.External.PrintLabel("PDF", "[]", ok, fail);
            // An empty label array is rejected through onfail with "data is null".
            Assert.Equal("data is null", fail.Next()[0]);
            program.External.PrintLabel("NoSuchPrinter", string.Format(Label, "无", "6901234567892"), ok, fail);
            Assert.Contains("NoSuchPrinter", (string)fail.Next()[0]);
            program.External.OpenCashBox("NoSuchPrinter", ok, fail);
            Assert.Contains("NoSuchPrinter", (string)fail.Next()[0]);
            // Called(0) checks without waiting that none of the bad inputs reached the success
            // callback.
            Assert.False(ok.Called(0));

            var before = PdfFiles();
            // A code that is not an EAN number still prints the label.
            program.External.PrintLabel("PDF", string.Format(Label, "自编码", "ABC-123"), ok, fail);
            Assert.Equal("PrintLabel success", ok.Next(60)[0]);
            NewPdf(before, "自编码", "商品售价：￥12.50");
            Assert.False(fail.Called(0));
        }

        /// <summary>
        /// Returns an empty list when the folder does not exist yet, so Except works before the
        /// first PDF is printed.
        /// </summary>
        static string[] PdfFiles() => Directory.Exists(PdfDir) ? Directory.GetFiles(PdfDir, "*.pdf") : new string[0];

        /// <summary>The text of a PDF that was not among <paramref name="before"/> and holds every part.</summary>
        static string NewPdf(string[] before, params string[] parts)
        {
            string found = null;
            ProgramFixture.Wait(() =>
            {
                // Extracts the text of every new file on each poll and keeps the first one that
                // contains all the parts.
                found = PdfFiles().Except(before).Select(PdfText).FirstOrDefault(t => parts.All(t.Contains));
                return found != null;
            }, 60);
            return found;
        }

        static string PdfText(string path)
        {
            var p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + path + "\" -") { RedirectStandardOutput = true, UseShellExecute = false });
            string text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // Failed extraction gives empty text, which matches no part, so NewPdf keeps polling
            // until its 60 seconds run out.
            return p.ExitCode == 0 ? text : "";
        }
    }
}

/*
 * These xUnit tests drive the WizGenHelper library through its public calls and check the results
 * on disk, on the console and in the returned values. The areas covered are log rolling and level
 * filtering, text and XML escaping, a password crypt round trip, image scaling and byte
 * conversion, file and folder deletion, a modal input box, a settings file, a command-line parser,
 * a stopwatch and NTFS alternate data streams. Scratch files go under folders made by Temp. The
 * one shared state is WLog's static settings, which the logging test restores when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WizGenHelper;
using Xunit;

namespace WizRenameRecording.Tests
{
    public class GenHelperTests : OnInstall
    {
        /// <summary>
        /// Creates the named folder and any missing parents under PvrInstall.Root's genhelper
        /// folder, or reuses it with whatever files it already holds.
        /// </summary>
        static string Temp(string name)
        {
            string dir = Path.Combine(PvrInstall.Root, "genhelper", name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void WLogWritesBesideTheExecutableByLevelAndRolls()
        {
            string logs = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "logs");
            Directory.CreateDirectory(logs);
            string log = Path.Combine(logs, "WLogTest.log");
            // Seeding a 0x40000-byte (256 KiB) log and an existing .1 lets the test see the roll
            // that setLogFilePrefix is expected to make: the full log becomes .1 and the old .1
            // becomes .2.
            File.WriteAllText(log, new string('x', 0x40000));
            File.WriteAllText(log + ".1", "older");

            WLog.setLogFilePrefix("WLogTest");
            Assert.Equal(0x40000, new FileInfo(log + ".1").Length);
            Assert.Equal("older", File.ReadAllText(log + ".2"));

            // WLog's settings are static. The finally block puts back console echo off, level
            // VERBOSE and the real Console.Out even if a call throws, so later tests log as
            // before.
            TextWriter console = Console.Out;
            StringWriter echo = new StringWriter();
            try
            {
                Console.SetOut(echo);
                WLog.WriteToConsole = true;
                WLog.setLogLevel(WLog.LOGLVL.INFO);
                // At level INFO this verbose message is expected to be dropped. After the switch
                // to OFF even the error message below is dropped.
                WLog.LogMessage("Plug", "Method", "verbose line");
                WLog.LogInfoMessage("Plug", "Method", "info line");
                WLog.setLogLevel(WLog.LOGLVL.OFF);
                WLog.LogErrorMessage("Plug", "Method", "off line");
            }
            finally
            {
                WLog.WriteToConsole = false;
                WLog.setLogLevel(WLog.LOGLVL.VERBOSE);
                Console.SetOut(console);
            }
            string text = File.ReadAllText(log);
            Assert.DoesNotContain("verbose line", text);
            Assert.DoesNotContain("off line", text);
            // Expects a time with milliseconds, two spaces, the padded level, then the bracketed
            // plug-in and method names before the message.
            Assert.Matches(@"\d\d:\d\d:\d\d\.\d{3}  INFO    \[Plug\] +\[Method\] +info line", text);
            // The console echo holds only the bare text of the one message that passed the level.
            Assert.Equal("info line" + Environment.NewLine, echo.ToString());
        }

        [Fact]
        public void WUtilsTextImagesCryptAndFiles()
        {
            // Each of these path characters is expected to become a space.
            Assert.Equal("a b c d e f g h i j", WUtils.RemoveSpecialCharacters("a\\b/c:d*e?f$g\"h<i>j"));
            Assert.Equal("Show more", WUtils.RemoveSpecialCharacters("Show {x}[y]more"));
            // Parenthesised and bracketed groups are expected to be removed with the surrounding
            // spaces, leaving only "Title".
            Assert.Equal("Title", WUtils.RemoveSpecialCharacters("Title (2009)"));
            Assert.Equal("Title", WUtils.RemoveSpecialCharacters("[HD] Title"));
            Assert.Equal("&lt;a href=&quot;x&quot;&gt;Tom &amp; Jerry&apos;s&lt;/a&gt;", WUtils.MakeXmlSafeString("<a href=\"x\">Tom & Jerry's</a>"));
            Assert.True(WUtils.IsNumeric("0123"));
            Assert.False(WUtils.IsNumeric("12a"));

            // Passing true encrypts and passing false decrypts. Decrypting with the wrong password
            // must not give back the plain text.
            string secret = WUtils.Crypt("my secret", "pass", true);
            Assert.NotEqual("my secret", secret);
            Assert.Equal("my secret", WUtils.Crypt(secret, "pass", false));
            Assert.NotEqual("my secret", WUtils.Crypt(secret, "wrong", false));

            string dir = Temp("wutils");
            string big = Path.Combine(dir, "big.png");
            using (Bitmap bmp = new Bitmap(400, 200)) bmp.Save(big, ImageFormat.Png);
            // A 400 by 200 picture is expected back at 100 by 50, keeping its 2:1 shape. The 200
            // by 100 one below keeps its size, and a missing file gives null.
            using (Image thumb = WUtils.GetImageFromFile(big))
                Assert.Equal(new Size(100, 50), thumb.Size);
            string small = Path.Combine(dir, "small.png");
            using (Bitmap bmp = new Bitmap(200, 100)) bmp.Save(small, ImageFormat.Png);
            using (Image same = WUtils.GetImageFromFile(small))
                Assert.Equal(new Size(200, 100), same.Size);
            Assert.Null(WUtils.GetImageFromFile(Path.Combine(dir, "missing.png")));

            using (Image img = Image.FromFile(small))
            using (Image back = WUtils.ImageFromByteArray(WUtils.ImageToByteArray(img)))
                Assert.Equal(img.Size, back.Size);
            // An empty array is expected to give null rather than an exception.
            Assert.Null(WUtils.ImageFromByteArray(new byte[0]));

            Assert.True(WUtils.DeleteFiles(dir, "*.png"));
            Assert.Empty(Directory.GetFiles(dir));
            Assert.True(WUtils.DeleteDirectory(dir));
            Assert.False(Directory.Exists(dir));
            // Deleting a folder that is already gone reports false.
            Assert.False(WUtils.DeleteDirectory(dir));
            Assert.Contains("WizGenHelper", WUtils.GetAssemblyListInfo());
        }

        [Fact]
        public void InputBoxReturnsTheTypedTextOnOk()
        {
            string value = "start";
            // InputBox blocks in its own modal loop, so Dialogs.Answer finds the form captioned
            // "Title" on a timer tick, types the text and clicks OK. The using block disposes that
            // timer once InputBox returns.
            using (Dialogs.Answer(f => f.Text == "Title", box =>
            {
                box.Controls.OfType<TextBox>().First().Text = "typed";
                box.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            }))
                Assert.Equal(DialogResult.OK, WUtils.InputBox("Title", "Prompt", ref value));
            // The ref argument is overwritten with the typed text.
            Assert.Equal("typed", value);
        }

        [Fact]
        public void ConfigUtilGetsSetsAndRemoves()
        {
            string file = Path.Combine(Temp("config"), "settings.xml");
            ConfigUtil cfg = new ConfigUtil(file);
            Assert.Equal("dflt", cfg.CfgGetString("Name", "dflt"));
            Assert.True(cfg.CfgSetString("Name", "value"));
            Assert.True(cfg.CfgSetString("Flag", true));

            // A new instance reads the file afresh, which shows the values were saved to disk and
            // not only kept in memory.
            ConfigUtil reread = new ConfigUtil(file);
            Assert.Equal("value", reread.CfgGetString("Name", "dflt"));
            Assert.True(reread.CfgGetBool("Flag", false));
            Assert.True(reread.CfgRemoveProperty("Name"));
            Assert.False(reread.CfgRemoveProperty("Name"));
            Assert.Equal("dflt", new ConfigUtil(file).CfgGetString("Name", "dflt"));
            // A property name containing a space is expected to give the default.
            Assert.Equal("dflt", reread.CfgGetString("bad name", "dflt"));
        }

        [Fact]
        public void CommandLineParserKeysValuesAndCase()
        {
            // A key's value is expected to be the following words joined by spaces up to the next
            // key. A lone "-" or "/" counts as a value, not a key. That gives five keys: -file,
            // /Quiet, -dash, /slash and -LAST.
            CommandLineParser p = new CommandLineParser(new[] { "-file", "my", "long", "name", "/Quiet", "-dash", "-", "/slash", "/", "-LAST" });
            Assert.Equal("my long name", p.GetValueForKey("-file"));
            Assert.True(p.KeyExists("/Quiet"));
            Assert.Equal("", p.GetValueForKey("/Quiet"));
            Assert.Equal("-", p.GetValueForKey("-dash"));
            Assert.Equal("/", p.GetValueForKey("/slash"));
            Assert.True(p.KeyExists("-last"));
            Assert.Equal("my long name", p.GetValueForKey("-File"));
            Assert.Equal("", p.GetValueForKey("-missing"));
            Assert.Equal(5, p.GetParms().Count);
            Assert.False(new CommandLineParser(new[] { "-File" }).KeyExists("-file"));
        }

        [Fact]
        public void StopWatchReportsElapsedTime()
        {
            Assert.Equal("N/A", new WizGenHelper.StopWatch().ElapsedTime());
            WizGenHelper.StopWatch sw = new WizGenHelper.StopWatch(true);
            // Sleeping 1100 ms puts the reading at one second plus some milliseconds, in the
            // minutes:seconds:milliseconds form checked below.
            System.Threading.Thread.Sleep(1100);
            sw.Stop();
            string elapsed = sw.ElapsedTime();
            Assert.Matches(@"^00m:01s:\d{2,3}ms$", elapsed);
            System.Threading.Thread.Sleep(50);
            // After Stop the reading is frozen, so a later call returns the same text.
            Assert.Equal(elapsed, sw.ElapsedTime());
        }

        [Fact]
        public void AdsFileWritesReadsAndTestsAStream()
        {
            string file = Path.Combine(Temp("ads"), "video.mpg");
            File.WriteAllText(file, "video");
            Assert.False(ADSFile.ADSStreamExists(file, "thumb"));
            // Writing "hello" reports 5. The checks below show the named stream is separate from
            // the file's main content, which stays "video".
            Assert.Equal(5u, ADSFile.Write("hello", file, "thumb"));
            Assert.True(ADSFile.ADSStreamExists(file, "thumb"));
            Assert.Equal("hello", ADSFile.Read(file, "thumb"));
            ADSStreamNotFoundException e = Assert.Throws<ADSStreamNotFoundException>(() => ADSFile.Read(file, "other"));
            Assert.Equal("Stream \"other\" not found in \"" + file + "\"", e.Message);
            Assert.Equal("video", File.ReadAllText(file));
        }
    }
}

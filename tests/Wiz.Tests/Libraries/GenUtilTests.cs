/*
 * Exercises GenUtil helpers on the shared install. These cover title-filter patterns kept as
 * numbered TitleFilterPatternN and TitleFilterReplaceN settings in the WizUtilities section, title
 * cleaning, XML escaping, keyed encryption round trips, image byte conversion, resolving
 * assemblies from Plugins/common, Wake-on-LAN packets and the input dialog. The tests share
 * config.xml and the registry, so the filter test resets the stored patterns at its end and the
 * registry test moves the install key back in a finally block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using Microsoft.Win32;
using WizUtilities;
using Xunit;

namespace WizRenameRecording.Tests
{
    /// <summary>
    /// Inherits OnInstall, whose constructor makes sure the install exists before GenUtil or
    /// WizInfo reads any configuration.
    /// </summary>
    public class GenUtilTests : OnInstall
    {
        [Fact]
        public void TitleFilterDefaultsAreWrittenReadAndReset()
        {
            // Reset deletes the stored entries, so entry 1 reads back as the given default "none"
            // until the patterns are read.
            GenUtil.resetTitleFilterPatternsToDefaultValues();
            Assert.Equal("none", WizInfo.cfgGetString("WizUtilities", "TitleFilterPattern1", "none"));

            // Reading with nothing stored returns the four built-in pattern and replacement pairs
            // and writes them to config; a single space is stored as the token [space] and turned
            // back into a space on read.
            PatternReplaceEntry[] patterns = GenUtil.TitleFilterPatterns;
            Assert.Equal(new[] { "[-|_]$|^[-|_]", @"\[.+\]", "[\\.|_]", @"\s+" }, patterns.Select(p => p.Pattern).ToArray());
            Assert.Equal(new[] { "", "", " ", " " }, patterns.Select(p => p.ReplaceString).ToArray());
            Assert.Equal("[space]", WizInfo.cfgGetString("WizUtilities", "TitleFilterReplace3", ""));

            WizInfo.cfgCreateOrUpdatePluginProperty("WizUtilities", "TitleFilterPattern5", "x+");
            WizInfo.cfgCreateOrUpdatePluginProperty("WizUtilities", "TitleFilterReplace5", "y");
            // A fifth entry written beside the stored four is not picked up, and the count stays
            // 4.
            Assert.Equal(4, GenUtil.TitleFilterPatterns.Length);
            GenUtil.resetTitleFilterPatternsToDefaultValues();
            WizInfo.cfgCreateOrUpdatePluginProperty("WizUtilities", "TitleFilterPattern1", "x+");
            WizInfo.cfgCreateOrUpdatePluginProperty("WizUtilities", "TitleFilterReplace1", "y");
            // After a reset, one stored pair is returned alone instead of the defaults, and the
            // reset also removed the fifth entry.
            Assert.Equal(new PatternReplaceEntry("x+", "y"), GenUtil.TitleFilterPatterns.Single());
            Assert.Equal("none", WizInfo.cfgGetString("WizUtilities", "TitleFilterPattern5", "none"));
            // Leaves no stored patterns behind for later tests.
            GenUtil.resetTitleFilterPatternsToDefaultValues();
        }

        [Fact]
        public void TextImagesAndCrypt()
        {
            // Bracketed tags and a leading year in parentheses are dropped, and a colon becomes a
            // space, with the leftover gaps trimmed.
            Assert.Equal("Title", GenUtil.removeSpecialCharacters("Title [HD]"));
            Assert.Equal("Title", GenUtil.removeSpecialCharacters("(2009) Title"));
            Assert.Equal("a b", GenUtil.removeSpecialCharacters("a:b"));
            Assert.Equal("&lt;&quot;Tom&quot; &amp; &apos;Jerry&apos;&gt;", GenUtil.makeXmlSafeString("<\"Tom\" & 'Jerry'>"));

            // Crypt encrypts when the flag is true and decrypts when it is false, and only the
            // same key restores the text. The result differs from WizGenHelper.WUtils.Crypt for
            // the same input, so the two are not interchangeable.
            string secret = GenUtil.Crypt("plug-in password", "key", true);
            Assert.Equal("plug-in password", GenUtil.Crypt(secret, "key", false));
            Assert.NotEqual("plug-in password", GenUtil.Crypt(secret, "other", false));
            Assert.NotEqual(WizGenHelper.WUtils.Crypt("plug-in password", "key", true), secret);

            // A 12 by 7 bitmap keeps its size through the bytes and back, and a null image gives
            // null bytes rather than an exception.
            using (Bitmap bmp = new Bitmap(12, 7))
            using (Image back = GenUtil.ImageFromByteArray(GenUtil.ImageToByteArray(bmp)))
                Assert.Equal(new Size(12, 7), back.Size);
            Assert.Null(GenUtil.ImageToByteArray(null));
        }

        [Fact]
        public void ResolveAssemblyLoadsFromPluginsCommon()
        {
            // AssemblyMaker writes an empty WizPluginProbe.dll into the install's Plugins/common
            // folder.
            string common = PvrInstall.InstallDir + "Plugins/common";
            WizInfoTests.AssemblyMaker.Save("WizPluginProbe", common);

            // Only the requested full name, with version and culture, is given; the handler finds
            // the install folder through the registry and loads the file by its simple name.
            Assembly found = GenUtil.ResolveAssemblyEventHandler(null, new ResolveEventArgs("WizPluginProbe, Version=0.0.0.0, Culture=neutral"));

            Assert.Equal("WizPluginProbe", found.GetName().Name);
            Assert.Equal(Path.GetFullPath(common + "/WizPluginProbe.dll"), Path.GetFullPath(found.Location));

            // a 64-bit system keeps the install's key under Wow6432node only
            using (RegistryKey software = Registry.LocalMachine.OpenSubKey("SOFTWARE", true))
            {
                // The key moves under Wow6432node so the handler has to find it there, and the
                // finally block puts it back for the other tests.
                MoveKey(software, "devnz", "Wow6432node\\devnz");
                try
                {
                    found = GenUtil.ResolveAssemblyEventHandler(null, new ResolveEventArgs("WizPluginProbe, Version=0.0.0.0, Culture=neutral"));
                    Assert.Equal(Path.GetFullPath(common + "/WizPluginProbe.dll"), Path.GetFullPath(found.Location));
                }
                finally
                {
                    MoveKey(software, "Wow6432node\\devnz", "devnz");
                }
            }
        }

        /// <summary>
        /// Copies only the values of the key itself, not its subkeys, then deletes the whole source
        /// tree; parent must be open for writing.
        /// </summary>
        static void MoveKey(RegistryKey parent, string from, string to)
        {
            using (RegistryKey source = parent.OpenSubKey(from))
            using (RegistryKey target = parent.CreateSubKey(to))
                foreach (string name in source.GetValueNames())
                    target.SetValue(name, source.GetValue(name));
            parent.DeleteSubKeyTree(from);
        }

        [Fact]
        public void WakeUpSendsTheMagicPacketToTheSetAddress()
        {
            // A MAC of three bytes is refused with false.
            Assert.False(GenUtil.WakeUp("00-11-22"));
            WizInfo.cfgCreateOrUpdatePluginProperty("WizUtilities", "WakeUpBroadcastAddress", "127.0.0.1");
            // Pointing the broadcast address at loopback lets this listener on port 40000 catch
            // the packet, and the receive timeout turns a missing packet into an exception rather
            // than a hang.
            using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 40000)))
            {
                listener.Client.ReceiveTimeout = 5000;
                Assert.True(GenUtil.WakeUp("00-1a-2B-3c-4D-5e"));
                IPEndPoint from = null;
                byte[] packet = listener.Receive(ref from);
                byte[] mac = { 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E };
                // Mixed-case hex is accepted, and the packet is 6 bytes of 0xFF followed by the
                // six MAC bytes 16 times, 102 bytes in all.
                Assert.Equal(Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(m => m)).ToArray(), packet);
            }
        }

        [Fact]
        public void InputBoxKeepsTheValueOnCancel()
        {
            string value = "kept";
            // The callback given to Dialogs.Answer for the form titled like the box types into its
            // first text box and clicks Cancel. InputBox must then return Cancel and leave the ref
            // value as it was.
            using (Dialogs.Answer(f => f.Text == "GenUtil box", box =>
            {
                box.Controls.OfType<TextBox>().First().Text = "typed";
                box.Controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick();
            }))
                Assert.Equal(DialogResult.Cancel, GenUtil.InputBox("GenUtil box", "Prompt", ref value));
            Assert.Equal("kept", value);
        }
    }
}

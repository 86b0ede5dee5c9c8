/*
 * Drives Form1 end to end through the file system. The constructor rebuilds a fixed SW/ layout of
 * config, page buffers and a CNTL active list. Each test then starts the form, changes those files
 * and pumps the message loop with Until. It waits until the labels, the button text, the
 * PreloadOFF flag and the log show the expected reaction. A static counter gives each CNTL rewrite
 * its own timestamp, and Dispose closes whatever form a test opened.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WindowsFormsApplication1
{
    // Form1 reads SW/ beside its own assembly: each test lays out there the files it needs, plays the
    // RIP by writing, renaming and deleting them, and lets the form's timer tick. One class, so the
    // tests run one at a time.
    public class Form1Tests : IDisposable
    {
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string Pgb = Path.Combine(Dir, "SW/PageBuffers/");
        static readonly string Flag = Path.Combine(Dir, "SW/Devices/Brivevik/PreloadOFF");
        static readonly string LogFile = Path.Combine(Dir, "DraveLor.log");
        /// <summary>
        /// Static, so it keeps rising across test instances. Every Cntl call moves the file's time
        /// one minute further from a fixed base, so no rewrite ever repeats an earlier time.
        /// </summary>
        static int Rewrites;
        /// <summary>
        /// Stays null until Start, which is why Dispose checks it.
        /// </summary>
        Form1 form;

        public Form1Tests()
        {
            Directory.CreateDirectory(Pgb);
            Directory.CreateDirectory(Path.GetDirectoryName(Flag));
            // Only files are deleted, not subfolders. This keeps buffers from an earlier test,
            // such as the burst files or 00000004.PGB, out of this one.
            foreach (string file in Directory.GetFiles(Pgb)) File.Delete(file);
            File.Delete(Flag);
            // With both logs gone, Log()[0] is always the first line written by this test's form.
            File.Delete(LogFile);
            File.Delete(Path.Combine(Dir, "DraveLor_old.log"));
            // The default layout has buffers 1 and 2 both Gloss and buffer 3 Matte, with CNTL
            // listing 1 then 2. An untouched form therefore settles ON, with Leaflet current and
            // Poster next.
            Config("PGBPrefix (PageBuffers/)");
            Buffer(Pgb, "00000001.PGB", "Leaflet", "Gloss");
            Buffer(Pgb, "00000002.PGB", "Poster", "Gloss");
            Buffer(Pgb, "00000003.PGB", "Catalog", "Matte");
            Cntl(Pgb, "1", "2");
        }

        public void Dispose()
        {
            // Close, not Dispose, so the form's closing handler runs. DoEvents lets the close
            // finish before the next constructor deletes files.
            if (form != null && !form.IsDisposed) form.Close();
            Application.DoEvents();
        }

        static void Config(string line)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "SW/Config"));
            // Replaces the whole file each time: a comment line, then the single setting line.
            File.WriteAllText(Path.Combine(Dir, "SW/Config/ConfigureRIP"), "% RIP settings\n" + line + "\n");
        }

        static void Buffer(string folder, string file, string name, string selection)
        {
            // A null selection leaves out the OpegVirtualSelection key, giving a buffer with no
            // selection.
            File.WriteAllText(Path.Combine(folder, file), "<<\n/JobNameUTF8 (" + name + ")\n"
                + (selection == null ? "" : "/OpegVirtualSelection (" + selection + ")\n") + ">>\n");
        }

        // Each rewrite gets its own last-write time, as the RIP's later rewrite would.
        static void Cntl(string folder, params string[] active)
        {
            string cntl = Path.Combine(folder, "CNTL");
            // Each active entry goes on its own line inside the brackets; with no arguments the
            // list is empty.
            File.WriteAllText(cntl, "/Active\n[\n" + string.Join("\n", active) + "\n]\n");
            File.SetLastWriteTime(cntl, new DateTime(2026, 1, 1).AddMinutes(++Rewrites));
        }

        // Renames as the RIP does. Mono's File.Move reaches a watcher as a new and a deleted file, not
        // as a rename.
        [DllImport("libc")]
        static extern int rename(string from, string to);

        // Plays the RIP from its own thread, a step every 2 ms, while the form's timer ticks.
        static void Burst(Action<int> step)
        {
            // Runs i from 16 to 215, 200 steps, matching the 200 .tmp files. From 16, the X8 names
            // start at 00000010, above the single-digit buffer names.
            Thread rip = new Thread(() => { for (int i = 16; i < 216; i++) { step(i); Thread.Sleep(2); } });
            rip.Start();
            // Until pumps the UI loop while the thread runs, so timer ticks and watcher events are
            // handled mid-burst.
            Until(() => !rip.IsAlive);
            // Extra pumping lets the form catch up with the last events before the log is read.
            Wait(1.5);
        }

        static string[] Log()
        {
            // Keeps only the text after the first tab. A line with no tab gets IndexOf of -1 plus
            // 1, which is 0, so the whole line is kept.
            return File.ReadAllLines(LogFile).Select(l => l.Substring(l.IndexOf('\t') + 1)).ToArray();
        }

        static bool Until(Func<bool> done, double seconds = 5)
        {
            // Checks before the deadline, so a condition already true returns true at once.
            // Otherwise it pumps messages every 20 ms until the deadline passes.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done()) {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        static void Wait(double seconds)
        {
            // The condition is never true, so this always pumps for the full time; tests use it to
            // show that nothing changes.
            Until(() => false, seconds);
        }

        void Start()
        {
            // A new instance on every call, so a test can close one form and start another.
            form = new Form1();
            form.Show();
        }

        string Text(string control)
        {
            // Looks only at the form's direct children by Name; any other name returns null and
            // throws.
            return form.Controls[control].Text;
        }

        CheckBox AutoMode
        {
            get { return (CheckBox)form.Controls["checkBox1"]; }
        }

        /// <summary>
        /// PerformClick raises Click synchronously, so the new state can be asserted without
        /// pumping.
        /// </summary>
        void Press()
        {
            ((Button)form.Controls["button1"]).PerformClick();
        }

        [Fact]
        public void StartUpSitsBottomLeftWithTitleBarButtonsHiddenAndLogsItsStart()
        {
            Start();
            Assert.Equal(0, form.Left);
            // Bottom-left of the primary screen's working area.
            Assert.Equal(Screen.PrimaryScreen.WorkingArea.Height - form.Height, form.Top);
            Assert.False(form.ControlBox);
            Assert.Equal("---------------", Log()[0]);
            Assert.Equal("Preloading", Text("label1"));
        }

        [Fact]
        public void AutoModeTurnsPreloadingOnForTheSameSelectionAndOffForAnother()
        {
            Start();
            Assert.True(Until(() => Text("button1") == "ON"));
            Assert.Equal("[Gloss] Leaflet", Text("l_Curr"));
            Assert.Equal("[Gloss] Poster", Text("l_Next"));
            Assert.False(File.Exists(Flag));
            // The log line carries the count of active buffers read from CNTL.
            Assert.Contains("cntl changed 2", Log());

            // The next job becomes Matte while the current stays Gloss, so auto mode turns OFF and
            // creates the flag.
            Cntl(Pgb, "1", "3");
            Assert.True(Until(() => Text("button1") == "OFF"));
            Assert.Equal("[Matte] Catalog", Text("l_Next"));
            Assert.True(File.Exists(Flag));
            Assert.Contains("OFF:", Log());

            Cntl(Pgb, "2", "1");
            Assert.True(Until(() => Text("button1") == "ON"));
            Assert.False(File.Exists(Flag));
            // The log line records the shared selection, then the current and next job names.
            Assert.Contains("ON:Gloss : Poster/Leaflet", Log());
        }

        [Fact]
        public void RenamedBufferIsAddedAndDeletedBufferRemoved()
        {
            // With only buffer 2 active, the single job leaves preloading OFF before the new
            // buffer appears.
            Cntl(Pgb, "2");
            Start();
            Assert.True(Until(() => Text("button1") == "OFF"));
            Buffer(Pgb, "new.tmp", "Booklet", "Gloss");
            // libc rename, so the watcher sees a real rename.
            rename(Pgb + "new.tmp", Pgb + "00000004.PGB");
            Assert.True(Until(() => Text("button1") == "ON"));
            // The last number is the active count after the change: one active buffer plus one
            // added gives 2.
            Assert.Contains("+1 2", Log());
            Assert.Equal("[Gloss] Booklet", Text("l_Next"));

            // Deleting the current buffer leaves Booklet alone, and fewer than two jobs means OFF.
            File.Delete(Pgb + "00000002.PGB");
            Assert.True(Until(() => Text("button1") == "OFF"));
            Assert.Contains("-1 1", Log());
            Assert.Equal("[Gloss] Booklet", Text("l_Curr"));

            // A burst while the timer ticks: every buffer is added once, then removed.
            for (int i = 16; i < 216; i++) Buffer(Pgb, i + ".tmp", "Job" + i, "Gloss");
            Burst(i => rename(Pgb + i + ".tmp", Pgb + i.ToString("X8") + ".PGB"));
            // Booklet plus 200 burst buffers gives 201, which holds only if each rename was
            // counted once.
            Assert.EndsWith(" 201", Log().Last(l => l.StartsWith("+")));
            Burst(i => File.Delete(Pgb + i.ToString("X8") + ".PGB"));
            Assert.EndsWith(" 1", Log().Last(l => l.StartsWith("-")));
        }

        [Fact]
        public void ButtonTogglesAtOnceAndLeavesAutoMode()
        {
            Start();
            Assert.True(Until(() => Text("button1") == "ON"));
            // The manual press flips the state at once and clears auto mode, so the back colour
            // drops to Control.
            Press();
            Assert.Equal("OFF", Text("button1"));
            Assert.True(File.Exists(Flag));
            Assert.False(AutoMode.Checked);
            Assert.Equal(SystemColors.Control, form.BackColor);

            Press();
            Assert.Equal("ON", Text("button1"));
            Assert.False(File.Exists(Flag));
        }

        [Fact]
        public void TickingAutoModeRereadsCntlAndUntickingStopsTheTimer()
        {
            Start();
            Assert.True(Until(() => Text("button1") == "ON"));
            Press();
            AutoMode.Checked = true;
            Assert.True(Until(() => Text("button1") == "ON"));
            // Re-ticking rereads CNTL even though it did not change, so the same line appears a
            // second time.
            Assert.Equal(2, Log().Count(l => l == "cntl changed 2"));
            Assert.Equal(SystemColors.GradientActiveCaption, form.BackColor);

            // With auto mode off, a CNTL change that would turn preloading OFF is ignored, and the
            // button and next label stay as they were.
            AutoMode.Checked = false;
            Cntl(Pgb, "1", "3");
            Wait(1.5);
            Assert.Equal("ON", Text("button1"));
            Assert.Equal("[Gloss] Poster", Text("l_Next"));
        }

        [Fact]
        public void ClickOnTheFormShowsAndHidesTitleBarButtons()
        {
            Start();
            // OnClick is protected on Control, so reflection raises it as a real click on the form
            // would.
            MethodInfo onClick = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);
            onClick.Invoke(form, new object[] { EventArgs.Empty });
            Assert.True(form.ControlBox);
            onClick.Invoke(form, new object[] { EventArgs.Empty });
            Assert.False(form.ControlBox);
        }

        [Fact]
        public void ClosingLogsCompleteAndRemovesPreloadOff()
        {
            // The two listed jobs differ in selection, so the flag exists before closing.
            Cntl(Pgb, "1", "3");
            Start();
            Assert.True(Until(() => File.Exists(Flag)));
            form.Close();
            Assert.Equal("Complete", Log().Last());
            Assert.False(File.Exists(Flag));
        }

        [Fact]
        public void PgbPrefixLineNamesAnotherFolderOnlyWhenItExists()
        {
            // The folder is what follows the line's 13-character head, up to the last character.
            string other = Path.Combine(Dir, "Other/");
            // Other/none/ does not exist, so the form keeps the default folder and shows Leaflet.
            Config("PGBPrefix   (" + other + "none/)");
            Start();
            Assert.True(Until(() => Text("l_Curr") == "[Gloss] Leaflet"));
            form.Close();

            Directory.CreateDirectory(other);
            Buffer(other, "00000001.PGB", "Flyer", "Silk");
            Buffer(other, "00000002.PGB", "Menu", "Silk");
            Cntl(other, "1", "2");
            // This folder exists, so its own CNTL and Silk buffers are used.
            Config("PGBPrefix   (" + other + ")");
            Start();
            Assert.True(Until(() => Text("l_Curr") == "[Silk] Flyer"));
            Assert.Equal("ON", Text("button1"));
        }

        [Fact]
        public void ActiveListKeepsBuffersWithASelectionOrTheStopMarkerAndSkipsBadLines()
        {
            // Buffer 4 has no selection and its name lacks the stop marker, so it is dropped. The
            // x9 line is skipped, leaving 1 and 5 for a logged count of 2.
            Buffer(Pgb, "00000004.PGB", "Proof", null);
            Buffer(Pgb, "00000005.PGB", "▲STOP▲ Proof", null);
            Cntl(Pgb, "1", "x9", "4", "5");
            Start();
            Assert.True(Until(() => Log().Contains("cntl changed 2")));
            Assert.Equal("[---] ▲STOP▲ Proof", Text("l_Next"));
            // The marker job shows its selection as ---, unlike Gloss, so the form turns OFF.
            Assert.Equal("OFF", Text("button1"));
        }

        [Fact]
        public void DisplayCutsLongSelectionsAndNamesOverTwentyEightShiftJisBytes()
        {
            // The 11-character selection shows as 9 characters plus ?, while 10 characters fit.
            // Fifteen kana at 2 Shift_JIS bytes each make 30 bytes, over 28, so the first ten and
            // last four are joined by " .. ".
            Buffer(Pgb, "00000004.PGB", "あいうえおかきくけこさしすせそ", "ABCDEFGHIJK");
            // This name is exactly 28 bytes and is shown whole.
            Buffer(Pgb, "00000005.PGB", "Twenty-eight bytes long name", "ABCDEFGHIJ");
            Cntl(Pgb, "4", "5");
            Start();
            Assert.True(Until(() => Text("l_Curr") == "[ABCDEFGHI?] あいうえおかきくけこ .. しすせそ"));
            Assert.Equal("[ABCDEFGHIJ] Twenty-eight bytes long name", Text("l_Next"));
        }

        [Fact]
        public void FewerThanTwoJobsTurnPreloadingOff()
        {
            // With one active job there is no next one, so it shows ---, turns OFF and creates the
            // flag.
            Cntl(Pgb, "1");
            Start();
            Assert.True(Until(() => Text("button1") == "OFF"));
            Assert.Equal("---", Text("l_Next"));
            Assert.True(File.Exists(Flag));

            // An empty list leaves no current job either.
            Cntl(Pgb);
            Assert.True(Until(() => Text("l_Curr") == "---"));
            Assert.Equal("OFF", Text("button1"));
        }

        [Fact]
        public void UnreadableCntlIsLoggedAndReadAgain()
        {
            // Without the /Active head the read fails: a line is logged, but not the count line.
            File.WriteAllText(Pgb + "CNTL", "[\n1\n2\n]\n");
            Start();
            Assert.True(Until(() => Log().Length > 1));
            Assert.DoesNotContain("cntl changed", Log()[1]);
            Cntl(Pgb, "1", "2");
            Assert.True(Until(() => Text("button1") == "ON"));
        }

        [Fact]
        public void BufferRenamedTwiceIsAddedOnce()
        {
            Start();
            Assert.True(Until(() => Text("button1") == "ON"));
            Buffer(Pgb, "new.tmp", "Booklet", "Gloss");
            // Two active buffers plus this one give the count of 3.
            rename(Pgb + "new.tmp", Pgb + "00000009.PGB");
            Assert.True(Until(() => Log().Contains("+1 3")));
            // Renaming away and back within the wait must add no further log line.
            rename(Pgb + "00000009.PGB", Pgb + "new.tmp");
            rename(Pgb + "new.tmp", Pgb + "00000009.PGB");
            Wait(1.5);
            Assert.Equal("+1 3", Log().Last());
        }

        [Fact]
        public void LogOverAMillionBytesIsMovedAside()
        {
            // One byte over a million. Start moves the file whole to the _old log and begins a new
            // one.
            File.WriteAllText(LogFile, new string('x', 1000001));
            Start();
            Assert.Equal(1000001, new FileInfo(Path.Combine(Dir, "DraveLor_old.log")).Length);
            Assert.Equal("---------------", Log()[0]);
        }

        [Fact]
        public void JapaneseCultureShowsJapaneseLabels()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // Set before Start, so the form loads Japanese strings. The finally block restores the
            // culture for later tests.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
            try {
                Start();
                Assert.True(Until(() => Text("button1") == "有効"));
                Assert.Equal("プリローディング", Text("label1"));
                // A single job turns preloading off, shown with the Japanese off label.
                Cntl(Pgb, "1");
                Assert.True(Until(() => Text("button1") == "無効"));
            }
            finally {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}

/*
 * Keeps a marker file in sync with a print queue, so that preloading is switched off unless the
 * next job uses the same virtual selection as the current one. At load it finds the page-buffer
 * folder and the CNTL file, then a 250 ms timer rereads CNTL whenever its last-write time changes.
 * The timer also applies page-buffer files that file-system events queued as added or deleted.
 * PgbNm, JobNm and Vmgzn are parallel lists in queue order: index 0 is the current job and index 1
 * is the next. Clicking the button toggles the state by hand and leaves auto mode, which stops the
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Drawing;
using System.Threading;

namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
        string PreloadOffFile;
        string PgbPath;
        string CntlFile;
        bool   AutoMode;
        bool   PreloadOff;
        bool   CntlChanged;
        /// <summary>
        /// Last-write time of CNTL as text. The timer compares the new value with this one to spot
        /// a change.
        /// </summary>
        string CntlTimeStmp;
        FileSystemWatcher CntlWatcher;
        FileSystemWatcher PgbWatcher;
        /// <summary>
        /// Paths from rename events waiting to be read on the next tick. DlLst holds paths from
        /// delete events waiting to be removed.
        /// </summary>
        List<string> AdLst;
        List<string> DlLst; 
        List<string> JobNm;
        List<string> PgbNm;
        List<string> Vmgzn;
        string Msg_ON,Msg_OFF;
        string LogFile;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            Msg_ON = "ON";Msg_OFF = "OFF";
            // Only the ja-JP UI culture gets translated label and button texts. Every other
            // culture keeps the English defaults.
            if ( System.Threading.Thread.CurrentThread.CurrentUICulture.Name=="ja-JP"){
                label1.Text = "プリローディング";
                Msg_ON="有効"; Msg_OFF="無効";
            }
            AdLst = new List<string>();
            DlLst = new List<string>();
            JobNm = new List<string>();
            PgbNm = new List<string>();
            Vmgzn = new List<string>();
            string APath=System.AppDomain.CurrentDomain.BaseDirectory;

            // Must run before the watchers and CntlTimeStmp are set up, because it fills PgbPath
            // and CntlFile.
            setPGBfolder(APath);

            string DtPath = Path.Combine(APath,"SW\\Devices\\Brivevik");
            if ( !Directory.Exists( DtPath )){
                MessageBox.Show("Not found "+DtPath);
                this.Close();
                return;
            }
            // The presence of this file means preloading is off. SetToOff creates it, and SetToOn
            // and closing the form delete it.
            PreloadOffFile = Path.Combine(DtPath,"PreloadOFF");


            CntlWatcher = new FileSystemWatcher();
            CntlWatcher.Path         = this.PgbPath;
            CntlWatcher.Filter       = "CNTL";
            CntlWatcher.NotifyFilter = System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.LastAccess | System.IO.NotifyFilters.CreationTime;
            CntlWatcher.Changed     += new System.IO.FileSystemEventHandler(_CntlChanged);
            CntlWatcher.EnableRaisingEvents = false;
            CntlTimeStmp = System.IO.File.GetLastWriteTime( CntlFile).ToString();

            PgbWatcher = new FileSystemWatcher();
            PgbWatcher.Path         = this.PgbPath;
            PgbWatcher.Filter       = "*.PGB";
            PgbWatcher.NotifyFilter = System.IO.NotifyFilters.FileName;
            PgbWatcher.Renamed      += new System.IO.RenamedEventHandler(_PgbAdded);
            PgbWatcher.Deleted      += new System.IO.FileSystemEventHandler(_PgbDeleted);
            PgbWatcher.SynchronizingObject = this;

            PgbWatcher.EnableRaisingEvents = true;

            // CntlChanged starts true, so the first tick reads CNTL even if its timestamp has not
            // changed.
            this.AutoMode     = true; this.CntlChanged = true;
            this.StartPosition= FormStartPosition.Manual;
            this.Left         = 0;
            // Places the window at the bottom-left corner of the primary screen's working area.
            this.Top          = Screen.PrimaryScreen.WorkingArea.Height - this.Height;

            LogFile = Path.Combine(APath,"DraveLor.log");
            try{
                System.IO.FileInfo fi = new FileInfo(LogFile);
                // A log over 1,000,000 bytes is moved to the _old name, replacing any earlier one.
                // If the log does not exist, the exception from Length is swallowed.
                if ( fi.Length>1000000 ){
                    string OldFile = Path.Combine(APath,"DraveLor_old.log");
                    if ( System.IO.File.Exists(OldFile) )  System.IO.File.Delete(OldFile);
                    System.IO.File.Move(LogFile,OldFile);
                }
            }
            catch{}
            _toLog("---------------"); 
            timer1.Interval=250; timer1.Enabled=true;
            // Hides the window's control box. Form1_Click toggles it back on.
            ControlBox=false;
        }
        /// <summary>
        /// Uses the default PageBuffers folder unless the config file has a PGBPrefix line naming
        /// another folder that exists. If the file has no such line, the defaults stay.
        /// </summary>
        private void setPGBfolder( string ApPath){
            PgbPath = Path.Combine(ApPath,"SW/PageBuffers/");
            CntlFile= Path.Combine(ApPath,"SW\\PageBuffers\\CNTL");
            string conf =  Path.Combine(ApPath, "SW\\Config\\ConfigureRIP");
            string s;
            using(StreamReader reader = System.IO.File.OpenText(conf)){
                while(true){
                    s=reader.ReadLine();
                    if ( s==null ) return;
                    if( s.Contains("PGBPrefix") ) break;
                }
            }
            s = s.Trim();
            if ( s== "PGBPrefix (PageBuffers/)" ) return;
            // Drops the first 13 characters and the last one of the trimmed line, then turns each
            // '%' into ':'.
            s = s.Substring(13, s.Length - 14);
            s = s.Replace( '%', ':');
            if ( !Directory.Exists( s ))  return;
            PgbPath = s.Replace('/', Path.DirectorySeparatorChar);
            CntlFile= Path.Combine(PgbPath,"CNTL");
        }

        private void SetToOn(){
            // Logs only on a real transition from off to on, so repeated ticks that keep the state
            // add no log lines.
            if ( PreloadOff ){
                PreloadOff=false;
                string s="ON:";
                // Index 1 is the next job. The log line shows its virtual selection and the
                // current and next job names.
                if ( JobNm.Count>1 ) s = s+Vmgzn[1] +" : "+ JobNm[0]+"/"+JobNm[1];
                _toLog(s);
            }
            button1.Text      = Msg_ON;
            button1.BackColor = SystemColors.GradientActiveCaption;
            try{
                if ( File.Exists(PreloadOffFile))  File.Delete(PreloadOffFile);
            }
            catch(Exception ex){                _toLog(ex.ToString());
            }

        }

        private void SetToOff(){
            if ( !PreloadOff ){
                PreloadOff=true;
                _toLog("OFF:");
            }
            button1.Text      = Msg_OFF;
            button1.BackColor = Color.PeachPuff;

            try{
                if ( !File.Exists(PreloadOffFile) ){
                    FileStream fs = File.Create(PreloadOffFile);
                    fs.Close();
                }
            }
            catch(Exception ex){                _toLog(ex.ToString());
            }
        }

/* ファイルの追加監視 */
        private void _PgbAdded(object source, System.IO.FileSystemEventArgs e)
        {
        string FName = e.FullPath;
        string ext = System.IO.Path.GetExtension(FName).ToUpper();
            if ( ext != ".PGB" ) return;
            for( int i=0; i<PgbNm.Count; i++){
                if ( FName == PgbNm[i] ) return;
            }
            for( int i=0; i<AdLst.Count; i++){
                if ( FName == AdLst[i] ) return;
            }
            AdLst.Add(FName);
        }

/* ファイルの削除監視 */
        private void _PgbDeleted(object source, System.IO.FileSystemEventArgs e)
        {
        string FName = e.FullPath;
            // Queues the path only if it is tracked. Untracked deletions are ignored.
            for( int i=0; i<PgbNm.Count; i++){
                if ( FName == PgbNm[i] ){
                    DlLst.Add(FName);
                }
            }
        }

        private void _CntlChanged(object source, System.IO.FileSystemEventArgs e)
        {
            CntlChanged = true;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Unchecking fires checkBox1_CheckedChanged, which stops the timer, so the hand-set
            // state is not overwritten on the next tick.
            if ( AutoMode ) checkBox1.Checked=false;
            if ( PreloadOff == true ) {
                SetToOn();
            }
            else {
                SetToOff();
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if ( checkBox1.Checked == true ){
                AutoMode = true;
                this.BackColor   = SystemColors.GradientActiveCaption;
                timer1.Enabled   = true;
                // Forces a full CNTL reread when auto mode resumes, because the queue may have
                // changed while the timer was off.
                this.CntlChanged = true;
            }
            else{
                AutoMode     = false;
                this.BackColor = SystemColors.Control;
                timer1.Enabled = false;
            }
        }

        private void Form1_Click(object sender, EventArgs e)
        {
            ControlBox = !ControlBox;
        }

        /// <summary>
        /// Rebuilds the three lists from CNTL. It looks for the "/Active" line, then "[", then
        /// reads one decimal id per line until "]". For example, "255" becomes PgbPath +
        /// "000000FF.PGB". The lists are cleared before parsing, so their order follows CNTL. It
        /// returns false after logging any exception.
        /// </summary>
        private bool GetCntlJobs(){
        
            try{
                FileStream fs = new FileStream(CntlFile,FileMode.Open,FileAccess.Read);
                PgbNm.Clear(); JobNm.Clear(); Vmgzn.Clear();
                using(StreamReader reader = new StreamReader(fs,System.Text.Encoding.UTF8))
                {
                    string s;
                    while(true){
                        s = reader.ReadLine().Trim();
                        if (s == "/Active") break;
                        if (s == null) return false;
                    }
                    while(true){
                        s = reader.ReadLine().Trim();
                        if (s == "[") break;
                        if (s == null) return false ;
                    }
                    while(true){
                        s=reader.ReadLine().Trim();
                        if ( s=="]"   ) break;
                        string Fname = "";
                        try{  
                            // If a line is not a number, Fname stays empty, and _getPgbData then
                            // returns because that file does not exist.
                            Fname =PgbPath + Int32.Parse(s).ToString("X8")+".PGB";
                        }catch{}
                        _getPgbData(Fname);
                    }
                }
            }
            catch ( Exception e){
               _toLog(e.Message );
               return false;
            }
            return true;

        }

        /// <summary>
        /// Reads the header of one page-buffer file up to the virtual selection line, "&gt;&gt;" or
        /// the end of the file.
        /// The buffer is appended only if it has a virtual selection or its job name contains the
        /// stop marker. PgbNm, JobNm and Vmgzn must stay index-aligned, so all three are added
        /// together.
        /// </summary>
        private void _getPgbData( string Fname ){
            if ( !File.Exists( Fname ))  return;

            string Jnm=""; string virtSel="---";
            try{
                FileStream fs = new FileStream(Fname,FileMode.Open,FileAccess.Read,FileShare.ReadWrite);
                using(StreamReader reader = new StreamReader(fs))
                {
                string s;
                    while(true){
                        if ( reader.EndOfStream ) break;
                        s = reader.ReadLine().Trim();
                        if ( s.Contains("/JobNameUTF8 (")) {
                            // "/JobNameUTF8 (" is 14 characters long. This keeps the text between
                            // it and the closing ')', which assumes the marker starts the trimmed
                            // line.
                            Jnm = s.Substring(14,s.Length-15);
                        }
                        if ( s.Contains("/OpegVirtualSelection")) {
                            // "/OpegVirtualSelection (" is 23 characters long. As with the job
                            // name, the last character is dropped.
                            virtSel = s.Substring(23,s.Length-24);
                        break;}
                        if ( s.Contains(">>")) {
                            break;}
                    }
                }
                if ( virtSel!="---" || Jnm.Contains("▲STOP▲") ){
                    PgbNm.Add( Fname);
                    JobNm.Add( Jnm);
                    Vmgzn.Add( virtSel);
                }
            }catch{
            }
        }



        

        /// <summary>
        /// Each line is a "MM/dd HH:mm:ss" timestamp, a tab and the message, appended to LogFile.
        /// Write failures are ignored.
        /// </summary>
        private void _toLog( string s){
            try{
                StreamWriter sw = new StreamWriter(LogFile,true);
                sw.WriteLine(DateTime.Now.ToString("MM/dd HH:mm:ss")+"\t"+s);
                sw.Close();
            }catch{}
        }



        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            _toLog("Complete");
            // Deletes the marker when the form closes, so preloading is not left switched off.
            if ( File.Exists(PreloadOffFile) ) 
            {
                try{ 
                    File.Delete(PreloadOffFile);
                }catch{}
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {

            try{
            // CNTL changes are detected by comparing its last-write time on each tick. CntlWatcher is
            // created with events off.
            string csts=System.IO.File.GetLastWriteTime( CntlFile).ToString();
                // A change already flagged by the watcher or by checkBox1 skips the comparison. In
                // that case the stored stamp stays as it was until a later tick sees a difference.
                if ( !CntlChanged )
                    if ( CntlTimeStmp != csts ){
                        CntlChanged = true;
                        CntlTimeStmp = csts;     
                    } 

            if ( CntlChanged ) {

                // On failure the tick ends with CntlChanged still true and the queues untouched,
                // so the next tick, 250 ms later, tries again.
                if ( !GetCntlJobs() ) return;
                _toLog( "cntl changed "+JobNm.Count.ToString());
                     
            }

            // Watcher callbacks are marshalled to the UI thread and only queue paths in AdLst and
            // DlLst. The lists are applied here, so no callback runs while they are read or cleared.
            if ( AdLst.Count != 0) {
                foreach(string s in AdLst){
                    _getPgbData(s);
                }
                _toLog("+"+AdLst.Count.ToString()+" "+JobNm.Count.ToString()  );
            }
            if ( DlLst.Count != 0) {
                for( int i=0; i<DlLst.Count; i++){
                    string s = DlLst[i];
                    // Removes the first matching entry at the same index in all three lists, which
                    // keeps them aligned.
                    for( int j=0; j<PgbNm.Count; j++){
                        if ( s == PgbNm[j] ){
                            PgbNm.RemoveAt(j);
                                 JobNm.RemoveAt(j);
                                 Vmgzn.RemoveAt(j);
                            break;
                        }
                    }
                }
                _toLog("-"+DlLst.Count.ToString()+" "+JobNm.Count.ToString()  );
            }

            // Labels and the on/off state are recomputed only when something changed on this tick.
            if ( CntlChanged==false && AdLst.Count==0 && DlLst.Count==0  ){
                // 何もしない
                }
            else{
                    CntlChanged = false;
                    AdLst.Clear();      DlLst.Clear();
                    if (JobNm.Count > 0 ) {
                        l_Curr.Text =  _SetJobDisp(Vmgzn[0],JobNm[0]);
                    }
                    else{
                        l_Curr.Text   =  "---";    l_Next.Text   =  "---";
                    }
                    if (JobNm.Count > 1 ) {
                        l_Next.Text =  _SetJobDisp(Vmgzn[1],JobNm[1]);
                        // Preloading stays on only when the next job has a virtual selection and
                        // it equals the current job's. For example, "A" and "A" turn it on, while
                        // "A" and "---" turn it off. With fewer than two jobs it is always off.
                        if ( Vmgzn[1]!="---" && Vmgzn[0]==Vmgzn[1] ) {
                            SetToOn();
                        }else{
                            SetToOff();
                        }
                    }
                    else{
                        l_Next.Text="---";
                        SetToOff();
                    }
            }
            }
            catch ( Exception ex){
               _toLog(ex.ToString() );
            }

        }
        /// <summary>
        /// Builds a label such as "[name] job". A selection name over 10 characters is cut to 9
        /// plus "?". Backslashes are removed from the job name. If the name is over 28 bytes in
        /// Shift_JIS, it becomes its first 20 bytes, " .. " and its last 8 bytes. For a 40-byte
        /// name that is bytes 0–19 and 32–39.
        /// </summary>
        private string _SetJobDisp( string MgnNm, string JobNm){
            if ( MgnNm.Length > 10 ){
                MgnNm =  MgnNm.Substring(0,9)+"?";
            }
            string T1 = "["+MgnNm+"] ";
            string T2 = JobNm.Replace("\\",string.Empty );
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("Shift_JIS");
            byte[] bs = enc.GetBytes(T2);
            if( bs.Length>28) {
                string T21 = enc.GetString(bs,0,20);
                string T22 = enc.GetString(bs,bs.Length-8,8);
                T2 = T21 + " .. "+ T22;
            }

            return T1 + T2;
        }
    }
}

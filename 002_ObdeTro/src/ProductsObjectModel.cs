using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace ObdeTro
{
    /// <summary>
    /// Base component in which all other prereq components inherit from
    /// </summary>
    public class IComponent
    {
        public bool Only64 { get; set; }//must be 64
        public bool Only32 { get; set; }//must be 32
        public string DisplayName { get; set; }//display name for the prereq
        public string RegKeyToFind { get; set; }//A registry key to search for
        public string RegValuesToFind { get; set; }//Registry key properties to verify compliance (sub key/value like Version/9.0.2.0; ...)

        /// <summary>
        /// Detects this is prereq is installed
        /// </summary>
        /// <returns>True if the prereq is installed</returns>
        public virtual bool Detect() { return true; }

        /// <summary>
        /// Downloads a prereq from a specified url
        /// </summary>
        /// <returns>True if the prereq finished downloading, false if otherwise</returns>
        public virtual bool Download() { return true; }

        /// <summary>
        /// Installs this prereq
        /// </summary>
        /// <returns>True if the install worked</returns>
        public virtual bool Install(bool isFinalMsi = false) { return true; }
    }

    /// <summary>
    /// Registry object dervied from Icomponent
    /// </summary>
    public class RegObject : IComponent
    {
        public string ProductCode { get; set; }//registry identifier of this prereq
        public string URL { get; set; }//http location of this prereq which will be downloaded if not there
        public bool IsNineGBackupUpdate { get; set; }//determines if we need special installation parameters for this prereq
        public string FileName { get; set; }//filename of the prereq

        /// <summary>
        /// Status of the download for this prereq
        /// </summary>
        public bool DownloadCompleted
        {
            get
            {
                return cogdownload.Status;
            }
        }

        /// <summary>
        /// Error message attached to the download if a problem occurrs
        /// </summary>
        public string DownloadError
        {
            get
            {
                return cogdownload.Error;
            }
        }

        /// <summary>
        /// Indicates the progress of the download for this prereq
        /// </summary>
        public int ProgPercent
        {
            get
            {
                return cogdownload.ProgPercent;
            }
        }

        /// <summary>
        /// Handles the Download Complete event
        /// </summary>
        public event EventHandler DownloadComplete;

        /// <summary>
        /// Handles the Download Progress event
        /// </summary>
        public event EventHandler DownloadProgress;

        /// <summary>
        /// Current installation directory which could get passed to this prereq installer
        /// </summary>
        public string CurrentDirectory { get; set; }

        CogDownloadManager cogdownload;//aggregate download manager

        /// <summary>
        /// detect in the registry if this prereq is installed
        /// </summary>
        /// <returns></returns>
        public override bool Detect()
        {
            bool ret = false;

            //1.  Check the OS Bitness
            if (OperatingSystem.Is64())
            {
                if (Only32) return ret = true;
            }
            else
            {
                if (Only64) return ret = true;
            }

            if (RegValuesToFind != "")
            {
                string[] split = null;
                split = RegValuesToFind.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (string o in split)
                {
                    string[] split1 = o.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    CogRegManager regmanager = new CogRegManager();
                    string version = regmanager.GetRegValue(RegKeyToFind, "HKLM", split1[0]);
                    int val = version.CompareTo(split1[1]);
                    if (split1[0].CompareTo("Version") == 0)
                    {
                        if (val >= 0) continue;
                        else
                            return false;
                    }
                    else
                    {
                        if (val != 0)
                            return false;
                    }
                }
                return true;
               
            }
            //detect the product through the registry
            if (this.ProductCode != "00000000-0000-0000-0000-000000000000")
            {
                CogRegManager rr = new CogRegManager("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{" + ProductCode + "}", "HKLM");
                ret = rr.FindRegKey();
                if (ret) return ret;

                if (OperatingSystem.Is64())
                {
                    CogRegManager exe = new CogRegManager("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{" + ProductCode + "}", "HKLM");
                    return exe.FindRegKey();
                }
            }

            return ret;
        }

        /// <summary>
        /// Installs this prereq
        /// </summary>
        /// <returns>True, the prereq installed</returns>
        public override bool Install(bool isFinalMsi = false)
        {
            string extension = Path.GetExtension(this.FileName);
            string actdir = Path.GetTempPath();
            string path = string.Empty;
            string prereqpath = Directory.GetCurrentDirectory() + "\\Prereqs\\";

            if (isFinalMsi)
            {
                path = Path.Combine(Directory.GetCurrentDirectory(), this.FileName);
            }
            else
            {
                if (File.Exists(Path.Combine(prereqpath, this.FileName)))
                {
                    path = Path.Combine(prereqpath, this.FileName);
                }
                else 
                {
                    path = Path.Combine(actdir, this.FileName);
                }
            }

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.UseShellExecute = true;
            psi.WorkingDirectory = actdir;

            switch (extension)
            {
                case ".msi":
                    psi.FileName = "msiexec.exe";
                    psi.Verb = "Open";
                    if (isFinalMsi) { psi.Arguments = "/i " + "\"" + path + "\""; break; }
                    switch (this.DisplayName)
                    {
                        case "Microsoft SQL Native Client":
                            psi.Arguments = "/i " + "\"" + path + "\" /qb IACCEPTSQLNCLILICENSETERMS=YES";
                            break;
                        case "9G Backup":
                            if(IsNineGBackupUpdate)
                                psi.Arguments = "/i " + "\"" + path + "\" /qb ALRAREX=\"" + this.CurrentDirectory + "\"";
                            else
                                psi.Arguments = "/i " + "\"" + path + "\"";
                            break;
                        default:
                            psi.Arguments = "/i " + "\"" + path + "\" /qb";
                            break;
                    }
                    break;
                case ".exe":
                    if (isFinalMsi) break;
                    if (FileName.StartsWith("vcredist")) { psi.FileName = path; psi.Verb = "Open"; psi.Arguments="/install /passive";}
                    else
                    {psi.FileName = path; psi.Verb = "Open"; psi.Arguments = "";}
                    break;
            }
            psi.ErrorDialog = true;

            try
            {
                Process p = Process.Start(psi);
                p.WaitForExit();
                int exitCode = p.ExitCode;

                return true;
            }
            catch { return false; }

        }

        /// <summary>
        /// Downloads this prereq
        /// </summary>
        /// <returns>True if this prereq downloaded, false if any exceptions occurred</returns>
        public override bool Download()
        {
            string msg = string.Empty;
            string prereqpath = Directory.GetCurrentDirectory() + "\\Prereqs\\";


            if (!File.Exists(Path.Combine(prereqpath,this.FileName)))
            {
                cogdownload = new CogDownloadManager(URL, FileName, true, true);
                cogdownload.DownloadComplete += new EventHandler(EventChain);
                cogdownload.DownloadProgress += new EventHandler(EventChainProg);
            }
            else return true;
            return false;
        }

        void EventChain(object sender, EventArgs e)
        {
            if (this.DownloadComplete != null) { DownloadComplete.Invoke(this, e); }
        }

        void EventChainProg(object sender, EventArgs e)
        {
            if (this.DownloadProgress != null) { DownloadProgress.Invoke(this, e); }
        }

    }

    /// <summary>
    /// A file object derived from Icomponent
    /// </summary>
    public class FileObject : IComponent
    {
        public string Fpath { get; set; }
        public override bool Detect() { return true;}
        public override bool Install(bool isfinalMsi = false) { return false;}
        public override bool Download() { return false;}
    }

    /// <summary>
    /// An exe object derived from Icomponent
    /// </summary>
    public class ExeObject : IComponent
    {
        public string Fpath { get; set; }//path to the executable
        public override bool Detect() { return false; }//not implemented yet
        public override bool Install(bool isfinalMsi = false) { return false; }//not implemented yet
        public override bool Download() { return false; }//not implemented yet

    }

    /// <summary>
    /// Represents a SQL Native Client (while the download process is different)
    /// </summary>
    public class NativeClientObject : RegObject
    {
        public List<RegObject> NativeClients;//List of native clients for a given OS

        public int SelectedItem { get; set; }//selected item to install from the semi-populated list above - contains more than one choice

        /// <summary>
        /// Constructor
        /// </summary>
        public NativeClientObject()
        {
            NativeClients = new List<RegObject>();//populate a semi-populated list of native clients based on the RegObject's placeholder values

            RegObject r = new RegObject();//SQL Server 2008
            r.URL = "http://source.example/downloads/SQL%20Native%20Clients/sqlncli10x86-2008.msi";
            r.DisplayName = "Microsoft SQL Native Client";
            r.FileName="sqlncli10x86-2008.msi";
            r.Only32= false;
            r.ProductCode= "D9D937B0-E842-4130-9588-B948E876904A";
            r.Only64= false;
            r.RegKeyToFind = "";
            r.RegValuesToFind = "";
            NativeClients.Add(r);

            RegObject r1 = new RegObject();//SQL Server 2008R2
            r1.URL = "http://source.example/downloads/SQL%20Native%20Clients/sqlncli_x86-2008r2.msi";
            r1.DisplayName = "Microsoft SQL Native Client";
            r1.FileName="sqlncli_x86-2008r2.msi";
            r1.Only32= false;
            r1.ProductCode= "EEB0EFE8-61EB-4C42-929A-CE25D3FBC0C6";
            r1.Only64= false;
            r1.RegKeyToFind = "";
            r1.RegValuesToFind = "";
            NativeClients.Add(r1);

            RegObject r2 = new RegObject();//SQL Server 2012
            r2.URL = "http://source.example/downloads/SQL%20Native%20Clients/sqlncli_x86-2012.msi";
            r2.DisplayName = "Microsoft SQL Native Client";
            r2.FileName="sqlncli_x86-2012.msi";
            r2.Only32= false;
            r2.ProductCode= "544ACD54-9FAA-4A60-A1E7-B2EC3AA75D24";
            r2.Only64= false;
            r2.RegKeyToFind = "";
            r2.RegValuesToFind = "";
            NativeClients.Add(r2);

            RegObject r3 = new RegObject();//SQL Server 2008
            r3.URL = "http://source.example/downloads/SQL%20Native%20Clients/sqlncli10x64-2008.msi";
            r3.DisplayName = "Microsoft SQL Native Client";
            r3.FileName="sqlncli10x64-2008.msi";
            r3.Only32= false;
            r3.ProductCode= "C79A7EAB-9D6F-4072-8A6D-F8F54957CD93";
            r3.Only64= false;
            r3.RegKeyToFind = "";
            r3.RegValuesToFind = "";
            NativeClients.Add(r3);

            RegObject r4 = new RegObject();//SQL Server 2008R2
            r4.URL = "http://source.example/downloads/SQL%20Native%20Clients/sqlncli_x64-2008r2.msi";
            r4.DisplayName = "Microsoft SQL Native Client";
            r4.FileName="sqlncli_x64-2008r2.msi";
            r4.Only32= false;
            r4.ProductCode= "79A2C6E8-C727-4D12-B4B3-19790C181DEA";
            r4.Only64= false;
            r4.RegKeyToFind = "";
            r4.RegValuesToFind = "";
            NativeClients.Add(r4);

            RegObject r5 = new RegObject();//SQL Server 2012
            r5.URL = "http://source.example/downloads/SQL%20Native%20Clients/sqlncli_x64-2012.msi";
            r5.DisplayName = "Microsoft SQL Native Client";
            r5.FileName="sqlncli_x64-2012.msi";
            r5.Only32= false;
            r5.ProductCode= "D411E9C9-CE62-4DBF-9D92-4CB22B750ED5";
            r5.Only64= false;
            r5.RegKeyToFind = "";
            r5.RegValuesToFind = "";
            NativeClients.Add(r5);

            this.SelectedItem = -1;//nothing is selected
        }

        public string Fpath { get; set; }

        /// <summary>
        /// Tests that one of the native clients choices in this object are detected
        /// </summary>
        /// <returns>True if detection from one of the semi-populated natives clients from the NativeClient list succeeded</returns>
        public override bool Detect()
        {
            bool ret = false;

            for (int i = 0; i < NativeClients.Count; i++)//loops though each native client
            {
                if(NativeClients[i].Detect())//searches the registry for this native client - if detection worked
                {
                    ret = true;//we break because we found an installed native client already
                    break;
                }
            }


            if (!ret)//if we didn't find the native client at all, then we select a default based on the OS
            {

                this.SelectedItem = 0;
                string code = OperatingSystem.OSVersion.Major.ToString() + OperatingSystem.OSVersion.Minor.ToString();
                if (OperatingSystem.Is64())
                {
                    switch (code)
                    {
                        case "61"://Windows 7
                            this.SelectedItem = 5;
                            break;
                        case "62"://Windows 8
                            this.SelectedItem = 5;
                            break;
                        case "60": //Windows Vista
                            this.SelectedItem = 5;
                            break;
                        case "52"://Server 2003 R2
                            this.SelectedItem = 4;
                            break;
                        case "51"://Windows XP 
                            this.SelectedItem = 4;
                            break;
                        default:
                            this.SelectedItem = 5;
                            break;
                    }
                }
                else 
                {
                    switch (code)
                    {
                        case "63"://Windows 8.1
                            this.SelectedItem = 2;
                            break;
                        case "61"://Windows 7
                            this.SelectedItem = 2;
                            break;
                        case "62"://Windows 8
                            this.SelectedItem = 2;
                            break;
                        case "60": //Windows Vista
                            this.SelectedItem = 1;
                            break;
                        case "52"://Server 2003 R2
                            this.SelectedItem = 1;
                            break;
                        case "51"://Windows XP 
                            this.SelectedItem = 1;
                            break;
                        default:
                            this.SelectedItem = 2;
                            break;
                    }

                
                }
                
            }

            return ret;
        }

        /// <summary>
        /// Installs the selected native client
        /// </summary>
        /// <param name="isfinalMsi"></param>
        /// <returns>True if the install succeeded</returns>
        public override bool Install(bool isfinalMsi = false)
        {
            return this.NativeClients[this.SelectedItem].Install(isfinalMsi);
        }

        /// <summary>
        /// Downloads the selected native client
        /// </summary>
        /// <returns>True if the native client already exists in the prereqs folder, false if it is downloading it now (use the DownloadComplete event to test if this is true)</returns>
        public override bool Download()
        {
            return this.NativeClients[this.SelectedItem].Download();
        }
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ObdeTro;
using System.Diagnostics;
using System.ServiceProcess;

namespace ZenveVio
{
    public partial class Form1 : Form
    {
        private EventWaitHandle FileDownloadComplete = new EventWaitHandle(false, EventResetMode.AutoReset);
        private EventWaitHandle InnerFileDownloadComplete = new EventWaitHandle(false, EventResetMode.AutoReset);
        private int _XferCount = 0;
        private volatile int _State = 0;
        string productmsi = String.Empty;
        string currentdir = String.Empty;
        bool isngupdate = false;       
        // Constructor
        public Form1()
        {
            InitializeComponent();
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                if (arg.StartsWith("NGUpdate=", StringComparison.CurrentCultureIgnoreCase))
                {
                    string sValue = arg.Substring(arg.IndexOf('=') + 1);
                    if (sValue != string.Empty)
                        isngupdate = Convert.ToBoolean(sValue);
                }

                if (arg.StartsWith("CurDir=", StringComparison.CurrentCultureIgnoreCase))
                {
                    string sCurDir = arg.Substring(arg.IndexOf('=') + 1);
                    if (sCurDir != string.Empty)
                        currentdir = sCurDir;
                }
            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            bool is64BitOS = ObdeTro.OperatingSystem.Is64();
            // ------- Deserialize the bootstrap
            BootInst inst = new BootInst();
            inst.ReadXml("bootstrap.xml");

            // ------- Populate UI
            listView1.Columns.Add("Requirements", (int)(listView1.Width * 0.53), HorizontalAlignment.Left);
            listView1.Columns.Add("Status", (int)(listView1.Width * 0.20), HorizontalAlignment.Left);
            listView1.Columns.Add("Message", (int)(listView1.Width * 0.25), HorizontalAlignment.Left);

            foreach (BootInst.PreReqRegRow regUtilAbilityRow in inst.PreReqReg.Rows)
            {
                RegObject reg = new RegObject();
                if (regUtilAbilityRow.ProdFileName == "NativeClient")
                {
                    reg = new NativeClientObject();
                    foreach (RegObject regobj in (reg as NativeClientObject).NativeClients)
                    {
                        regobj.DownloadComplete += new EventHandler(EventDownloadComplete);
                        regobj.DownloadProgress += new EventHandler(EventDownProg);
                    }
                }
                if (regUtilAbilityRow.ProdFileName.StartsWith("9GSetup"))
                {
                    reg.IsNineGBackupUpdate = isngupdate;
                    reg.CurrentDirectory = "\"" + currentdir + "\"";
                }
                else
                {
                    reg.IsNineGBackupUpdate = false;
                }
                reg.ProductCode = regUtilAbilityRow.ProdGuid.ToString();
                reg.DisplayName = regUtilAbilityRow.DisplayName;
                reg.URL = regUtilAbilityRow.ProdURL;
                reg.FileName = regUtilAbilityRow.ProdFileName;
                reg.Only64 = regUtilAbilityRow.Only64;
                reg.Only32 = regUtilAbilityRow.Only32;
                reg.RegKeyToFind = regUtilAbilityRow.ProdRegKey;
                reg.RegValuesToFind = regUtilAbilityRow.ProdRegValue;
                reg.DownloadComplete += new EventHandler(EventDownloadComplete);
                reg.DownloadProgress += new EventHandler(EventDownProg);
                if (is64BitOS) // 64 bit processor, must be 64 bit if required.
                {
                    if (!reg.Only32)
                        AddComponentToView(reg);
                }
                else // 32 bit processor, must be 32 bit if required.
                {
                    if (!reg.Only64)
                        AddComponentToView(reg);
                }
            }

            pictureBox1.BackgroundImage = byteArrayToImage(inst.ProductInfo[0].ProdBanner);
            this.Icon = byteArrayToIcon(inst.ProductInfo[0].ProdIcon);
            this.Text = inst.ProductInfo[0].ProdName.ToString() + " Setup";
            this.productmsi = inst.ProductInfo[0].ProdFileName;

            if (isngupdate)
                StopServicesAndPrograms();

            clockticker.Start();
        }

        private void AddComponentToView(ObdeTro.IComponent comp)
        {
            ListViewItem item = new ListViewItem(comp.DisplayName);
            item.Name = comp.DisplayName;
            item.SubItems.Add("Unknown");
            item.SubItems.Add("");

            item.Tag = comp;

            this.listView1.Items.Add(item);
        }

        private void clockticker_Tick(object sender, EventArgs e)
        {
            switch (_State)
            {
                case 0: // Detect
                    DetectAll();
                    _State = 1;
                    break;
                case 1: // Download
                    DownloadAll();
                    this.UseWaitCursor = true;
                    _State = 2;
                    break;
                case 2: // Wait to download complete
                    if (_XferCount == 0)
                    {
                        this.UseWaitCursor = false;
                        _State = 3;
                    }
                    break;
                case 3: // Install all the prereqs and the .msi
                    _State = 4;
                    clockticker.Stop();
                    InstallAll();
                    this.Close();
                    break;

            }
        }

        /// <summary>
        /// Test code to generate the initial XML file for deployment
        /// </summary>
        public void TestDataCreate()
        {
            // Create the bootstrap
            BootInst inst = new BootInst();

            BootInst.ProductInfoRow prodrow = inst.ProductInfo.NewProductInfoRow();

            Image prodbanner = Image.FromFile(@"..\..\BootStrapBanner.jpg");
            Image prodicon = Image.FromFile(@"..\..\UtilAbility.ico");

            prodrow.ProdBanner = imageToByteArray(prodbanner, System.Drawing.Imaging.ImageFormat.Jpeg);
            prodrow.ProdIcon = imageToByteArray(prodicon, System.Drawing.Imaging.ImageFormat.Png);
            prodrow.ProdName = "UtilAbility";
            prodrow.ProdVersion = "4.0.0.0";

            // Add PreReqs
            BootInst.PreReqRegRow reg1 = inst.PreReqReg.NewPreReqRegRow();
            reg1.DisplayName = "Crystal Library Runtime";
            reg1.ProdFileName = "crystal.msi";
            reg1.ProdGuid = new Guid("{94678A96-FD7C-41E6-AEB4-69BFA10CCBC6}");
            reg1.ProdURL = "http://files.example/downloads/etcprotopackage.zip";
            reg1.Only64 = false;
            inst.ProductInfo.Rows.Add(prodrow);
            inst.PreReqReg.Rows.Add(reg1);
            inst.AcceptChanges();

            inst.WriteXml(@"C:\Dravelor\bootstrap.xml");
        }

        private void DetectAll()
        {
            Cursor.Current = Cursors.WaitCursor;
            foreach (ListViewItem item in listView1.Items)
            {
                // We saved the IComponent interface to the tag of the list item.
                ObdeTro.IComponent componentTest = (ObdeTro.IComponent)item.Tag;
                // Use the IComponent interface to detect if the product is installed
                if (componentTest.Detect())
                    item.SubItems[1].Text = "Installed";
                else
                    item.SubItems[1].Text = "Not Installed";
            }
            Cursor.Current = Cursors.Default;
        }

        private bool InstallAll()
        {
            int failedInstallCount = 0;
            Cursor.Current = Cursors.WaitCursor;

            foreach (ListViewItem item in listView1.Items)
            {
                item.Selected = true;

                // We saved the IComponent interface to the tag of the list item.
                ObdeTro.IComponent componentTest = (ObdeTro.IComponent)item.Tag;

                // Use the IComponent interface to detect if the product is installed
                bool isInstalled = componentTest.Detect();

                if (!isInstalled)
                {
                    // If not installed then install it.
                    componentTest.Install(false);
                    if (componentTest.Detect())
                        item.SubItems[1].Text = "Installed";
                    else
                    {
                        Cursor.Current = Cursors.Default;
                        failedInstallCount++;
                    }
                }
                item.Selected = false;
            }

            // If any install failed, report it or ask the user whether to continue.
            if (failedInstallCount > 0)
            {
                if (productmsi == null || productmsi.Length == 0)
                {
                    MessageBox.Show("Installation failed for one or more install packages.\r\nIf the issue persists, please contact support for assistance.", "Installation Failed",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else if (MessageBox.Show("Installation failed on one or more prerequisites.\r\nIf the issue persists, please contact support for assistance.\r\n\r\n Do you wish to proceed anyway?"
                    , "Installation Failed", MessageBoxButtons.YesNo, MessageBoxIcon.Error) != DialogResult.Yes)
                {
                    return false;
                }
            }

            // Install our .msi, "productmsi", the product we are actually installing now we have our prereqs.

            if (productmsi != null && productmsi.Length != 0)
            {
                RegObject theItemThatICreate = new RegObject();
                theItemThatICreate.FileName = productmsi;
                this.Hide();
                theItemThatICreate.Install(true);
            }
            Cursor.Current = Cursors.Default;

            return true;
        }

        private void DownloadAll()
        {
            foreach (ListViewItem item in listView1.Items)
            {
                // We saved the IComponent interface to the tag of the list item.
                ObdeTro.IComponent componentTest = (ObdeTro.IComponent)item.Tag;
                // Use the IComponent interface to detect if the product is installed
                bool isInstalled = componentTest.Detect();
                // Download only if needed
                if (!isInstalled)
                {
                    item.SubItems[2].Text = "Downloading";
                    if (!componentTest.Download())
                    {
                        _XferCount++;
                    }
                    else
                    {
                        item.SubItems[2].Text = "Downloaded";
                    }
                }
            }
        }

        private void EventDownloadComplete(object sender, EventArgs e)
        {
            _XferCount--;

            RegObject component = (RegObject)sender;
            ListViewItem[] items = listView1.Items.Find(component.DisplayName, true);
            if (items.Length > 0)
            {
                if (component.DownloadError == null)
                    items[0].SubItems[2].Text = "Downloaded";
                else
                    items[0].SubItems[2].Text = "Download Failed";
            }
            else
            {
                MessageBox.Show("An error has occurred.");
            }

        }

        private void EventDownProg(object sender, EventArgs e)
        {
            RegObject component = (RegObject)sender;
            int intProgressPercent = component.ProgPercent;
            ListViewItem[] items = listView1.Items.Find(component.DisplayName, true);
            if (items.Length > 0)
            {
                items[0].SubItems[2].Text = intProgressPercent + "% Downloaded";
            }
            else
            {
                MessageBox.Show("An error has occurred.");
            }
        }

        /// <summary>method to convert an image to a byte array</summary>
        /// <param name="imageIn">image object that will be converted to a byte array</param>
        /// <param name="format">format the image is encoded in</param>
        private byte[] imageToByteArray(System.Drawing.Image imageIn, System.Drawing.Imaging.ImageFormat format)
        {
            MemoryStream ms = new MemoryStream();
            imageIn.Save(ms, format);
            return ms.ToArray();
        }

        /// <summary>method to convert a byte array to an image</summary>
        /// <param name="byteArrayIn">byte array that will be converted to an image</param>
        private Image byteArrayToImage(byte[] byteArrayIn)
        {
            MemoryStream ms = new MemoryStream(byteArrayIn);
            Image result = Image.FromStream(ms);
            return result;
        }

        /// <summary>method to convert an byte[] binary object to an icon</summary>
        /// <param name="byteArrayIn">byte array that will be converted to an icon</param>
        private Icon byteArrayToIcon(byte[] byteArrayIn)
        {
            MemoryStream ms = new MemoryStream(byteArrayIn);

            Image result = Image.FromStream(ms);
            Bitmap bitmap = new Bitmap(result);

            Icon UIIcon = Icon.FromHandle(bitmap.GetHicon());

            return UIIcon;
        }

        private bool DoesServiceExist(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();

            foreach (ServiceController service in services)
            {
                if (service.ServiceName == serviceName)
                {
                    return true;
                }
            }
            return false;
        }

        public bool StopServicesAndPrograms()
        {
            if (DoesServiceExist("NGService"))
            {
                try
                {
                    ServiceController m_Controller = new ServiceController("NGService");
                    m_Controller.Refresh();
                    Application.DoEvents();
                    if (m_Controller.Status == ServiceControllerStatus.Running)
                    {
                        m_Controller.Stop();

                        TimeSpan timeout = new TimeSpan(0, 2, 0);
                        try
                        {
                            m_Controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        }

                        catch (System.ServiceProcess.TimeoutException)
                        {
                            return false;
                        }
                    }
                    Application.DoEvents();
                    // Get a list of all processes.
                    Process[] allProcesses = Process.GetProcesses();
                    foreach (Process proc in allProcesses)
                    {
                        // If the current process matches what we're looking for...
                        if (String.Compare(proc.ProcessName, "9GBackup", true) == 0)
                            proc.Kill();
                        if (String.Compare(proc.ProcessName, "9GMain", true) == 0)
                            proc.Kill();
                        if (String.Compare(proc.ProcessName, "NineGBackup", true) == 0)
                            proc.Kill();
                    }
                    Application.DoEvents();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (isngupdate && DoesServiceExist("NGService"))
            {
                try
                {
                    ServiceController m_Controller = new ServiceController("NGService");
                    m_Controller.Refresh();
                    if (m_Controller.Status == ServiceControllerStatus.Stopped)
                    {
                        m_Controller.Start();
                        TimeSpan timeout = new TimeSpan(0, 2, 0);
                        try
                        {
                            m_Controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                        }

                        catch (System.ServiceProcess.TimeoutException)
                        {
                        }
                    }

                    m_Controller.Refresh();
                    m_Controller.ExecuteCommand(129);  ////////// Reread the Scope and Entity settings from the datastore. 
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

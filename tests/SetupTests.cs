using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObdeTro;
using Xunit;

namespace ZenveVio.Tests
{
    public class SetupTests
    {
        /// <summary>A prerequisite as Form1_Load builds it from a bootstrap row with the defaults</summary>
        private static RegObject Prereq(Guid code, string displayName = "Prereq")
        {
            return new RegObject { ProductCode = code.ToString(), DisplayName = displayName, FileName = code + ".msi", RegKeyToFind = "", RegValuesToFind = "" };
        }

        private static void AddPrereq(BootInst inst, string name, Guid code, string url, bool only64 = false, bool only32 = false)
        {
            inst.PreReqReg.AddPreReqRegRow(name, code + ".msi", code, url, "", "", only64, only32);
        }

        [Fact]
        public void Start_ShowsTheProductAndThePrerequisitesOfThisBitness()
        {
            using (Sandbox box = new Sandbox())
            {
                BootInst inst = Sandbox.Sample();
                AddPrereq(inst, "Both", box.NewCode(), "");
                AddPrereq(inst, "Only 64", box.NewCode(), "", only64: true);
                AddPrereq(inst, "Only 32", box.NewCode(), "", only32: true);
                inst.WriteXml("bootstrap.xml");
                FormRun.OnUiThread(() =>
                {
                    using (Form1 form = new Form1())
                    {
                        form.Show();
                        Assert.Equal("UtilAbility Setup", form.Text);
                        Assert.Equal(new Size(800, 140), ((PictureBox)form.Controls["pictureBox1"]).BackgroundImage.Size);
                        Assert.Equal(new Size(32, 32), form.Icon.Size);
                        string[] rows = ((ListView)form.Controls["listView1"]).Items.Cast<ListViewItem>().Select(i => i.Text + "/" + i.SubItems[1].Text).ToArray();
                        Assert.Equal(new[] { "Both/Unknown", ObdeTro.OperatingSystem.Is64() ? "Only 64/Unknown" : "Only 32/Unknown" }, rows);
                    }
                });
            }
        }

        [Fact]
        public void Detect_FindsTheProductCodeUnderUninstall()
        {
            using (Sandbox box = new Sandbox())
            {
                Guid code = box.NewCode(), wow = Guid.NewGuid();
                box.Key(Sandbox.Uninstall + "{" + code + "}").Close();
                box.Key(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{" + wow + "}").Close();
                Assert.True(Prereq(code).Detect());
                Assert.Equal(ObdeTro.OperatingSystem.Is64(), Prereq(wow).Detect());
                Assert.False(Prereq(box.NewCode()).Detect());
            }
        }

        [Theory]
        [InlineData("Version,9.0.1.0;Name,value", true)]
        [InlineData("Version,9.0.3.0", false)]
        [InlineData("Version,9.0.2.0;Name,other", false)]
        public void Detect_ComparesTheValuesOfTheRegistryKey(string values, bool installed)
        {
            using (Sandbox box = new Sandbox())
            {
                string name = @"SOFTWARE\ZenveVio.Tests\{" + Guid.NewGuid() + "}";
                using (Microsoft.Win32.RegistryKey key = box.Key(name))
                {
                    key.SetValue("Version", "9.0.2.0");
                    key.SetValue("Name", "value");
                }
                RegObject reg = Prereq(Guid.Empty);
                reg.RegKeyToFind = name;
                reg.RegValuesToFind = values;
                Assert.Equal(installed, reg.Detect());
            }
        }

        [Fact]
        public void Download_FetchesWhatIsNotInPrereqsAndReportsAFailure()
        {
            using (Sandbox box = new Sandbox())
            using (PackageServer server = new PackageServer())
            {
                Guid served = box.NewCode(), missing = box.NewCode(), local = box.NewCode();
                server.Files[served + ".msi"] = Sandbox.PackageOf(served);
                Sandbox.Package(Path.Combine("Prereqs", local + ".msi"), local);
                BootInst inst = Sandbox.Sample();
                inst.ProductInfo[0].ProdFileName = "";
                AddPrereq(inst, "Served", served, server.Url + served + ".msi");
                AddPrereq(inst, "Missing", missing, server.Url + missing + ".msi");
                AddPrereq(inst, "Local", local, server.Url + local + ".msi");

                FormRun run = FormRun.Run(inst, "OK");

                Assert.Matches(@"^\d+% Downloaded$", run.Messages["Served"].First());
                Assert.Equal("Downloaded", run.Messages["Served"].Last());
                Assert.Equal(new[] { "Download Failed" }, run.Messages["Missing"]);
                Assert.Empty(run.Messages["Local"]);
                Assert.Equal("Installed/Downloaded", run.Status["Served"]);
                Assert.Equal("Not Installed/Download Failed", run.Status["Missing"]);
                Assert.Equal("Installed/Downloaded", run.Status["Local"]);
                // with no product package the failure is reported and the setup stops
                Assert.Equal(new[] { "Installation Failed:OK" }, run.Boxes);
            }
        }

        [Fact]
        public void NativeClient_PicksOneForThisSystemAndInstallsIt()
        {
            using (Sandbox box = new Sandbox())
            {
                NativeClientObject native = new NativeClientObject { RegKeyToFind = "", RegValuesToFind = "" };
                Assert.False(native.Detect());
                // this system's version is no Windows version: the default of its bitness
                Assert.Equal(ObdeTro.OperatingSystem.Is64() ? 5 : 2, native.SelectedItem);
                RegObject picked = native.NativeClients[native.SelectedItem];
                Guid code = box.Track(new Guid(picked.ProductCode));
                Sandbox.Package(Path.Combine("Prereqs", picked.FileName), code);
                Assert.True(native.Download());
                native.Install(false);
                Assert.True(native.Detect());
                Assert.Equal("IACCEPTSQLNCLILICENSETERMS=YES;UILevel=3", Sandbox.Installed(code));
            }
        }

        [Theory]
        [InlineData("Crystal Library Runtime", false, false, "UILevel=3")]
        [InlineData("9G Backup", true, false, "ALRAREX={dir};UILevel=3")]
        [InlineData("9G Backup", false, false, "UILevel=5")]
        [InlineData("UtilAbility", false, true, "UILevel=5")]
        public void Install_PassesTheArgumentsOfEachPackage(string displayName, bool update, bool finalMsi, string registered)
        {
            using (Sandbox box = new Sandbox())
            {
                Guid code = box.NewCode();
                RegObject reg = Prereq(code, displayName);
                reg.IsNineGBackupUpdate = update;
                reg.CurrentDirectory = "\"" + box.Dir + "\"";
                Sandbox.Package(finalMsi ? reg.FileName : Path.Combine("Prereqs", reg.FileName), code);
                Assert.True(reg.Install(finalMsi));
                Assert.Equal(registered.Replace("{dir}", box.Dir), Sandbox.Installed(code));
            }
        }

        [Fact]
        public void Install_OfAPackageInNeitherPrereqsNorTemp_FailsDetection()
        {
            using (Sandbox box = new Sandbox())
            {
                RegObject reg = Prereq(box.NewCode());
                reg.Install(false);
                Assert.False(reg.Detect());
            }
        }

        [Fact]
        public void Run_OfTheExeAlone_DetectsDownloadsInstallsThenInstallsTheProduct()
        {
            using (Sandbox box = new Sandbox())
            using (PackageServer server = new PackageServer())
            {
                Guid prereq = box.NewCode(), product = box.NewCode();
                server.Files[prereq + ".msi"] = Sandbox.PackageOf(prereq);
                BootInst inst = Sandbox.Sample();
                inst.ProductInfo[0].ProdFileName = Sandbox.Package("UtilAbility.msi", product);
                AddPrereq(inst, "Crystal Library Runtime", prereq, server.Url + prereq + ".msi");
                inst.WriteXml("bootstrap.xml");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenveVio.exe"), "ZenveVio.exe");

                using (Process setup = Process.Start(new ProcessStartInfo("mono", "ZenveVio.exe") { UseShellExecute = false }))
                {
                    Assert.True(setup.WaitForExit(60000));
                    Assert.Equal(0, setup.ExitCode);
                }
                Assert.Equal("UILevel=3", Sandbox.Installed(prereq));
                Assert.Equal("UILevel=5", Sandbox.Installed(product));
            }
        }

        [Theory]
        [InlineData("No", null)]
        [InlineData("Yes", "UILevel=5")]
        public void Run_AfterAFailedPrerequisite_AsksBeforeInstallingTheProduct(string answer, string registered)
        {
            using (Sandbox box = new Sandbox())
            using (PackageServer server = new PackageServer())
            {
                Guid missing = box.NewCode(), product = box.NewCode();
                BootInst inst = Sandbox.Sample();
                inst.ProductInfo[0].ProdFileName = Sandbox.Package("UtilAbility.msi", product);
                AddPrereq(inst, "Missing", missing, server.Url + missing + ".msi");

                FormRun run = FormRun.Run(inst, answer);

                Assert.Equal(new[] { "Installation Failed:Yes,No" }, run.Boxes);
                Assert.Equal(registered, Sandbox.Installed(product));
            }
        }
    }
}

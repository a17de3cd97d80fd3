using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PlatformType = DRAVEVIO.Robotics.RIM.PlatformType;
using DRAVEVIO.Robotics.RIM.DiskAccess;
using Tests.RIM;
using Tests.SoldeVex;
using Xunit;

namespace Tests.DiskAccess
{
    /// <summary>
    /// Disks written from backups through the robot disk stand-in, whose disk is the folder named by
    /// RIM_STANDIN_DISK_DIR (the tests of this class run one after another).
    /// </summary>
    public class DiskFromBackupTests
    {
        /// <summary>Records statuses and plays the user: inserts a blank disk and takes out the written one.</summary>
        private class User : IStatusUpdate
        {
            /// <summary>
            /// Seen is locked because SetStatus runs on the service's worker while the test may
            /// read it.
            /// </summary>
            public readonly List<(StateT State, Status Status, string More)> Seen = new List<(StateT, Status, string)>();
            public readonly ManualResetEventSlim Idle = new ManualResetEventSlim();
            public readonly ManualResetEventSlim AskedForDisk = new ManualResetEventSlim();
            public string Disk, Written;

            public void SetStatus(StateT state, Status status, string additional = "")
            {
                lock (Seen) Seen.Add((state, status, additional));
                if (status == Status.INSERT_DISK)
                {
                    AskedForDisk.Set();
                    // When Written is unset, no disk is ever inserted, so the worker keeps waiting
                    // for one.
                    if (Written != null) Directory.CreateDirectory(Disk);
                }
                // Moving the disk away keeps its content for the assertions and leaves no disk
                // folder behind.
                if (status == Status.REMOVE_DISK && Directory.Exists(Disk)) Directory.Move(Disk, Written);
                // Run waits on this, so a status that never reaches IDLE makes Run fail after its
                // timeout.
                if (state == StateT.IDLE) Idle.Set();
            }
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own temporary root.
        /// </summary>
        private readonly string root = TestCert.TempDir();

        private DiskFromBackup Run(User user, string backup, params string[] productFolders)
        {
            var disk = new DiskFromBackup(user);
            user.Disk = Path.Combine(root, "disk");
            // The variable is process-wide and is read by the service, so it is set again before
            // every start.
            Environment.SetEnvironmentVariable("RIM_STANDIN_DISK_DIR", user.Disk);
            disk.InitiateDiskService(backup, productFolders, PlatformType.RC, "");
            // The 60-second bound turns a hung worker into a failure instead of a blocked run.
            Assert.True(user.Idle.Wait(TimeSpan.FromSeconds(60)));
            return disk;
        }

        private static string Product(string dir, string id, string name, string version)
        {
            RimData.Manifest(dir, id, name, version, RimData.Package(name + ".rpk", "00"));
            return RimData.Rpk(dir, name + ".rpk");
        }

        private string Backup(params string[] products)
        {
            string backup = Path.Combine(root, "Sys1"), info = Path.Combine(backup, "backinfo");
            Directory.CreateDirectory(Path.Combine(info, "license"));
            File.WriteAllText(Path.Combine(backup, "system.xml"), "<SystemProperties><SystemName>Sys1</SystemName></SystemProperties>");
            // Each product is given as "id name version" split on spaces, so none of the three
            // parts may contain a space.
            File.WriteAllText(Path.Combine(info, "controller.rsf"), "<Settings Version='1.0'><Products>" +
                string.Concat(products.Select(p => p.Split(' ')).Select(p => $"<Product Id='{p[0]}' Name='{p[1]}' Version='{p[2]}'/>")) + "</Products></Settings>");
            // Each file holds its own name as content. Only whether it exists is checked later.
            foreach (string file in new[] { "rw6system.xml", "key.id", "program.id", "template.guid", "license/x.rlf" })
            {
                File.WriteAllText(Path.Combine(info, file), file);
            }
            return backup;
        }

        [Fact]
        public void BackupAndProductsAreWrittenToTheDisk()
        {
            string rw = Path.Combine(root, "p1", "rw"), a = Path.Combine(root, "p2", "a");
            Product(rw, "dravevio.robotics.robotware", "RobotWare", "6.10");
            // The bootserver package beside RobotWare is what yields
            // internal/ctrl/bootserver_db.xml on the disk.
            RimData.Rpk(rw, "dravevio.robotics.robotware.bootserver_6.10.rpk");
            Product(a, "IRC.a", "AddA", "1.0");
            string backup = Backup("dravevio.robotics.robotware RobotWare 6.10", "IRC.a AddA 1.0");
            string written = Path.Combine(root, "written");

            var user = new User { Written = written };
            Run(user, backup, Path.Combine(root, "p1"), Path.Combine(root, "p2"));

            // DONE carries the system name read from system.xml.
            Assert.Equal((StateT.IDLE, Status.DONE, "Sys1"), user.Seen.Last());
            foreach (string file in new[] { "Sys1/INTERNAL/ctrl/AddA_1.0/product_db.xml", "Sys1/INTERNAL/ctrl/RobotWare_6.10/package_db.xml",
                "Sys1/PRODUCTS/AddA_1.0/AddA.rpk", "Sys1/PRODUCTS/AddA_1.0/AddA.rmf", "Sys1/PRODUCTS/RobotWare_6.10/RobotWare.rpk",
                "internal/ctrl/bootserver_db.xml", "BACKUP/Sys1/backinfo/key.id", "Sys1/INTERNAL/key.id", "Sys1/INTERNAL/license/x.rlf" })
            {
                Assert.True(File.Exists(Path.Combine(written, file)), file);
            }
            string startup = File.ReadAllText(Path.Combine(written, "INBOX", "startup.cmd"));
            Assert.Contains("BootsupAddSystem -format char*,char* -str1 \"Sys1\" -str2 \"Sys1/PRODUCTS/RobotWare_6.10\"", startup);
            Assert.Contains("BootsupSetControllerId -format char* -str1 \"Serial number not set\"", startup);
            // The post-startup action restores from the backup copy written to BACKUP/Sys1.
            Assert.Contains("-path \"/hd0a/BACKUP/Sys1\" -all_settings", File.ReadAllText(Path.Combine(written, "Sys1", "INTERNAL", "post_startup_action.cmd")));
        }

        [Fact]
        public void CleanDiskTakesTheNewestBootServerOfAllFolders()
        {
            // Versions 1.0, 1.5 and 2.0 sit at different depths. 2.0 lies in a subfolder of p3, so
            // the search must go into subfolders.
            foreach (var (dir, version) in new[] { ("p1/a", "1.0"), ("p3", "1.5"), ("p3/c", "2.0") })
            {
                string folder = Path.Combine(root, dir);
                Product(folder, "dravevio.robotics.robotware.bootserver", "BootServer", version);
                RimData.Rpk(folder, "dravevio.robotics.robotware.bootserver_" + version + ".rpk");
            }
            // p2 holds no usable manifest: one that does not parse, one without media entries
            RimData.Manifest(Path.Combine(root, "p2"), "dravevio.robotics.robotware.bootserver", "BootServer", "3.0");
            File.WriteAllText(Path.Combine(root, "p2", "bad.rmf"), "<Product");
            string written = Path.Combine(root, "written");

            var user = new User { Written = written };
            Run(user, "Clean Disk",
                new[] { "p1", "p2", "p3" }.Select(p => Path.Combine(root, p)).ToArray());

            Assert.Equal((StateT.IDLE, Status.DONE, "Disk Cleanup"), user.Seen.Last());
            // The result is 2.0, not 3.0: the p2 manifests are skipped even though their version
            // is higher.
            Assert.Contains("<bootserver_version>2.0<", File.ReadAllText(Path.Combine(written, "internal", "ctrl", "bootserver_db.xml")));
            Assert.True(File.Exists(Path.Combine(written, "PRODUCTS", "BootServer_2.0", "BootServer.rpk")));
        }

        [Fact]
        public void MissingProductsAndUnreadableFoldersAreReported()
        {
            Product(Path.Combine(root, "p1", "a"), "IRC.a", "AddA", "1.0");
            string backup = Backup("IRC.a AddA 1.0", "IRC.b AddB 2.0");
            var user = new User();
            var disk = Run(user, backup, Path.Combine(root, "p1"));
            // A missing product ends with PRODUCT_NOT_FOUND before any disk is asked for.
            Assert.Equal((StateT.IDLE, Status.PRODUCT_NOT_FOUND, ""), user.Seen.Last());
            Assert.Equal(new[] { "AddB_2.0" }, disk.MissingProducts);
            Assert.DoesNotContain(user.Seen, s => s.Status == Status.INSERT_DISK);

            user = new User();
            // The folder "none" is never created. Reading it is reported as WRITE_ERROR.
            Run(user, backup, Path.Combine(root, "none"));
            Assert.Equal(Status.WRITE_ERROR, user.Seen.Last().Status);
        }

        [Fact]
        public void DirectoryContainsProductSkipsUnusableManifests()
        {
            string dir = Path.Combine(root, "p1");
            Product(dir, "IRC.a", "AddA", "1.0");
            File.WriteAllText(Path.Combine(dir, "broken.rmf"), "<Product");
            // This is moved in as a second AddA manifest with version 0.9 and no media entries.
            File.Move(RimData.Manifest(Path.Combine(root, "p2"), "IRC.a", "AddA", "0.9"), Path.Combine(dir, "empty.rmf"));

            Assert.True(DiskFromBackup.DirectoryContainsProduct(dir, "AddA_1.0"));
            // A "_*" suffix matches any version of the product.
            Assert.True(DiskFromBackup.DirectoryContainsProduct(dir, "AddA_*"));
        }

        [Fact]
        public void StopServiceEndsAWorkerWaitingForADisk()
        {
            Product(Path.Combine(root, "p1", "a"), "IRC.a", "AddA", "1.0");
            var user = new User { Disk = Path.Combine(root, "disk") };
            Environment.SetEnvironmentVariable("RIM_STANDIN_DISK_DIR", user.Disk);
            var disk = new DiskFromBackup(user);

            // Written stays null here, so no disk ever arrives and the worker waits.
            disk.InitiateDiskService(Backup("IRC.a AddA 1.0"), new[] { Path.Combine(root, "p1") }, PlatformType.RC, "");
            Assert.True(user.AskedForDisk.Wait(TimeSpan.FromSeconds(60)));
            disk.StopService();

            // No IDLE status may be reported once StopService has returned.
            Assert.DoesNotContain(user.Seen, s => s.State == StateT.IDLE);
        }
    }
}

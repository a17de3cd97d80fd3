/*
 * Talks to a robot controller through an HTTP client to upload a deployment package folder, ask
 * the controller to apply it as a system update, and then poll the update status once a second
 * while reporting progress through events. It also reads controller information by downloading
 * configuration files from the controller's RAM disk into a local temp folder and parsing
 * products, licenses and settings from them. ConnectToController has to run first, because it
 * creates the client that every other request uses. Many requests clear the client's shared
 * default headers and set an xhtml Accept header, so header state carries over from one call to
 * the next.
 */
using DRAVEVIO.Robotics.RWS.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;

namespace DRAVEVIO.Robotics.RIM
{
    public class UpdateControllerSystem : IUpdateSystem, IGenerateControllerRSF
    {
        /// <summary>
        /// Created by TestConnection and null until ConnectToController has run; every request
        /// method depends on it.
        /// </summary>
        private RwsHttpClient client;

        private const int defaultPort = 443;

        /// <summary>
        /// This initial instance is replaced in SetTimer.
        /// </summary>
        private Timer aTimer = new Timer();

        public UpdateControllerSystem()
        {
            SetTimer();
        }

        /// <summary>
        /// Raised with null event args once a status poll returns anything other than "inprogress".
        /// </summary>
        public event EventHandler DownloadCompleted;
        public event InstallationProgress InstallationProgressStatus;

        private void SetTimer()
        {
            // Create a timer with an interval of one second
            aTimer = new Timer(1000);
            // Hook up the Elapsed event for the timer. 
            aTimer.Elapsed += ATimer_Elapsed;
            // Starts disabled. UpdateSystem enables it once the update is accepted;
            // OnDownloadProgressIncrement then polls the update status once a second until Ready.
            aTimer.AutoReset = true;
            aTimer.Enabled = false;
        }
        
        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, not on the thread that started
        /// the update.
        /// </summary>
        private void ATimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnDownloadProgressIncrement();
        }


        /// <summary>
        /// Copies the contents of input to output. Closes the output stream.
        /// </summary>
        private void CopyFileContents(Stream inputFile, Stream outputFile)
        {
            // Concatenating a null stream leaves the message ending in "File Not found : ".
            if (inputFile == null)
                throw new FileNotFoundException("File Not found : " + inputFile);
            try
            {
                // Copies in 8 KB chunks until Read returns 0: a 20000-byte stream is written as
                // 8192, 8192 and 3616 bytes.
                byte[] buffer = new byte[8192];
                int bytesRead;
                while ((bytesRead = inputFile.Read(buffer, 0, buffer.Length)) > 0)
                {
                    outputFile.Write(buffer, 0, bytesRead);
                }
            }
            finally
            {
                // The output is closed even if a read or write throws; the input stream is left
                // open.
                outputFile.Close();
            }
        }

        /// <summary>
        /// The root is normalised to exactly one trailing separator, so C:\Temp\SystemInfoX\a is
        /// not treated as inside C:\Temp\SystemInfo. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string candidate)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(candidate).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Mirrors a local folder tree onto the controller. Each file is sent with PUT to
        /// /fileservice plus the controller path plus the file name. Each subfolder is created with
        /// a POST to ".../create" and is then filled by a recursive call. Returns true, or throws
        /// on the first failed request.
        /// </summary>
        private async Task<bool> UploadSystemFiles(string systemSourcePath, string pathOnController)
        {
            string montiorUri = string.Empty;
            string previousPath = string.Empty;

            RWSRequest request = null;
            StreamReader streamReader = null;
            IResponse postResponse = null;

            await Task.Delay(1);
            // Raised on every call, including each recursive one, so listeners get one InProgress
            // report per uploaded folder.
            if (InstallationProgressStatus != null)
            {
                InstallProgress installProgress = new InstallProgress { Progress = Progress.InProgress };
                InstallationProgressStatus(this, installProgress);
            }

            try
            {
                //Upload Files
                foreach (var file in Directory.GetFiles(systemSourcePath))
                {
                    var filename = Path.GetFileName(file);
                    using (streamReader = new StreamReader(file))
                    {
                        // For pathOnController "/internal/system/temp/pkg" and file "a.xml" this
                        // gives "/fileservice/internal/system/temp/pkg/a.xml".
                        montiorUri = "/fileservice" + pathOnController + "/" + filename;
                        request = new RWSRequest(new Uri(montiorUri, UriKind.Relative));
                        request.AddHeader("Content-Type", "application/octet-stream;v=2.0");
                        // The entity is the open file stream; the PUT below finishes before the
                        // using block disposes it.
                        request.SetEntity(streamReader.BaseStream);

                        postResponse = Task.Run(() => { return client.DoPut(request); }).Result;

                        // Throws on an error response, which stops the whole upload at the first
                        // failed file.
                        HandleServerOutOfMemoryCondition(postResponse);
                    }
                }

                //Recursive call for all folders
                var folders = Directory.GetDirectories(systemSourcePath);
                foreach (var folder in folders)
                {
                    // Before every folder after the first, the parent path is restored. Tracing
                    // parent "/p" with folders A and B: A is created under "/p" and uploaded to
                    // "/p/A"; B then resets to "/p", is created there and is uploaded to "/p/B".
                    if (!string.IsNullOrEmpty(previousPath))
                    {
                        pathOnController = previousPath;
                    }
                    var folderName = Path.GetFileName(folder);
                    montiorUri = "/fileservice" + pathOnController + "/create";
                    request = new RWSRequest(new Uri(montiorUri, UriKind.Relative));
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded;v=2.0");
                    request.SetEntity("fs-newname=" + folderName);

                    postResponse = Task.Run(() => { return client.DoPost(request); }).Result;

                    HandleServerOutOfMemoryCondition(postResponse);

                    previousPath = pathOnController;
                    pathOnController = pathOnController + "/" + folderName;

                    // The recursive call reads the captured pathOnController. Blocking on Result
                    // finishes the whole subtree before the next iteration changes that variable.
                    var task = Task.Run(() => UploadSystemFiles(folder, pathOnController));
                    await Task.Delay(1);
                    var flag = task.Result;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return true;
        }

        /// <summary>
        /// For a 500 response the controller's event log is read, and if its first entry reports
        /// "Server out of memory", a full disk is turned into an OutOfMemoryException. Any other
        /// error status throws an exception naming it; a success returns false.
        /// </summary>
        private bool HandleServerOutOfMemoryCondition(IResponse postResponse)
        {
            // The status is matched by its enum name, so only HTTP 500 takes this branch.
            if (postResponse.GetStatus().ToString().Equals("InternalServerError"))
            {
                RWSRequest request = null;
                IResponse errorResponse;

                request = null;
                request = new RWSRequest(new Uri("/rw/elog/10", UriKind.Relative));

                // Clearing the shared default headers affects every later request on this client
                // until another method resets them.
                client.BaseClient.DefaultRequestHeaders.Clear();
                client.BaseClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "application/xhtml+xml;v=2.0");

                errorResponse = Task.Run(() => { return client.DoGet(request.GetUri()); }).Result;

                var state = Task.Run(() => { return errorResponse.ToAppState(); }).Result;
                var resourceArr = (state.State as DRAVEVIO.Robotics.RWS.Xhtml.ResourceState).resources;

                // Only the first log entry is examined, and ElementAt throws if the log returns no
                // entries.
                KeyValuePair<string, DRAVEVIO.Robotics.RWS.Xhtml.Resource> res = resourceArr.ElementAt(0);
                if (res.Value.properties.ContainsKey("arg1") && res.Value.properties["arg1"].Value.Contains("Server out of memory"))
                    throw new OutOfMemoryException("Controller has run out of disk space, failed to update system on controller");
            }
            // A 500 that is not out of memory also ends up here and throws the generic upload
            // error.
            if (postResponse.IsError())
            {
                throw new Exception("Failed to upload to controller: " + postResponse.GetStatus());
            }
            return false;
        }

        /// <summary>
        /// Creates the package folder in the controller's system-update temp area, uploads the
        /// local package into it, and returns the controller path. For sourcePath C:\pkg\MySys with
        /// no $SYSUPDATETEMP value, the path is "/internal/system/temp/MySys", and the folder is
        /// created with a POST to "/fileservice/internal/system/temp/create" carrying
        /// fs-newname=MySys.
        /// </summary>
        private async Task<string> CreatePackageDirectoryOnController(string sourcePath)
        {
            string systemPath = string.Empty;
            string environmentPath = string.Empty;
            string fileServicePath = null;

            var env = Task.Run(() => { return GetEnvValue("$SYSUPDATETEMP"); });
            var result = env.Result;
            // GetEnvValue returns an empty string for a non-OK response, which selects the
            // built-in default below.
            if (result.Length > 0)
            {
                environmentPath = result;
            }
            else
            {
                environmentPath = "/internal/system/temp/";
            }

            var filename = Path.GetFileName(sourcePath);
            // The environment value is joined to the name without a separator, so it has to end in
            // "/" like the default.
            systemPath = environmentPath + filename;

            fileServicePath = "/fileservice" + environmentPath + "create";
            RWSRequest request = new RWSRequest(new Uri(fileServicePath, UriKind.Relative));
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded;v=2.0");
            request.SetEntity("fs-newname=" + filename);

            client.BaseClient.DefaultRequestHeaders.Clear();

            var response = Task.Run(() => { return client.DoPost(request); }).Result;

            // The folder is created first so the uploaded files have a target. The returned path
            // is what UpdateSystem later passes as "path=".
            var postSystemResponse = Task.Run(() => { return UploadSystemFiles(sourcePath, systemPath); }).Result;

            await Task.Delay(1);
            return systemPath;
        }

        /// <summary>
        /// Reads /rw/panel/opmode, reduces the xhtml reply to its trimmed text, and returns it only
        /// for a 200 response; otherwise it returns an empty string.
        /// </summary>
        public async Task<string> GetControllerOperationMode()
        {
            string opModeText = string.Empty;
            IResponse response = null;
            var monitorUri = "/rw/panel/opmode";

            RWSRequest request = new RWSRequest(new Uri(monitorUri, UriKind.Relative));
            client.BaseClient.DefaultRequestHeaders.Clear();
            client.BaseClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "application/xhtml+xml;v=2.0");

            var responseTask = Task.Run(() => { return client.DoGet(request.GetUri()); });
            response = responseTask.Result;

            opModeText = GetOperationModeOrUpdateStatus(response.GetString().Result);
            opModeText = opModeText.Trim();

            await Task.Delay(1);
            if (response.GetStatus() == HttpStatusCode.OK)
            {
                return opModeText;
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolves a controller environment value: "$RAMDISK" is requested as "/ctrl/$RAMDISK".
        /// The text comes out the same way as the operation mode, and an empty string is returned
        /// for a non-OK status.
        /// </summary>
        private async Task<string> GetEnvValue(string envName)
        {
            string valueString = string.Empty;
            IResponse response = null;
            var monitorUri = "/ctrl/" + envName;

            RWSRequest request = new RWSRequest(new Uri(monitorUri, UriKind.Relative));
            client.BaseClient.DefaultRequestHeaders.Clear();
            client.BaseClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "application/xhtml+xml;v=2.0");

            var responseTask = Task.Run(() => { return client.DoGet(request.GetUri()); });
            response = responseTask.Result;

            valueString = GetOperationModeOrUpdateStatus(response.GetString().Result);
            valueString = valueString.Trim();

            await Task.Delay(1);
            if (response.GetStatus() == HttpStatusCode.OK)
            {
                return valueString;
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns an xhtml reply into plain text.
        /// "&lt;html&gt;&lt;body&gt;&lt;span&gt;auto&lt;/span&gt;&lt;/body&gt;&lt;/html&gt;"
        /// becomes "auto". Script and style blocks are removed first, because stripping tags alone
        /// would leave their contents behind as text.
        /// </summary>
        private string GetOperationModeOrUpdateStatus(string response)
        {
            string titleRegex = @"<.*?>";
            Regex styleRegex = new Regex(@"(\<script(.+?)\</script\>)|(\<style(.+?)\</style\>)",
                RegexOptions.Singleline | RegexOptions.IgnoreCase);

            response = styleRegex.Replace(response, String.Empty);
            response = Regex.Replace(response, titleRegex, String.Empty);
            // In Multiline mode this drops lines that hold only whitespace, along with their line
            // breaks.
            response = Regex.Replace(response, @"^\s+$[\r\n]*", "", RegexOptions.Multiline);
            response = response.Replace("&nbsp;", String.Empty);

            return response;
        }

        /// <summary>
        /// Asks the controller for system info on $RAMDISK/Configuration_Files. If that succeeds
        /// and $RAMDISK resolves to a value, every listed resource is downloaded into
        /// %TEMP%\SystemInfo and the files are parsed into one ControllerSystem2. Otherwise it
        /// throws.
        /// </summary>
        public async Task<ControllerSystem2> GetControllerInformation()
        {
            string systemFolder = "Configuration_Files";
            IResponse response = null;
            var ramdiskFound = false;

            try
            {
                var request = new RWSRequest(new Uri("ctrl/system/info", UriKind.Relative));
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded;v=2.0");
                request.SetEntity("path=$RAMDISK/" + systemFolder);

                var result = Task.Run(() => { return client.DoPost(request); });
                response = result.Result;

                string ramdiskString = "";
                if (response.IsOk())
                {
                    var ramdiskResult = Task.Run(() => { return GetEnvValue("$RAMDISK"); }).Result;
                    if (ramdiskResult.Length > 0)
                    {
                        ramdiskString = ramdiskResult;
                        ramdiskFound = true;
                    }
                }
                else
                {
                    ramdiskFound = false;
                }


                if (ramdiskFound)
                {
                    var controllerInfo = new ControllerSystem2("System", "7.x Controller System");

                    // The response still holds the system-info POST reply here; it has to be
                    // parsed before the download loop reuses the variable.
                    var state = Task.Run(() => { return response.ToAppState(); }).Result;
                    var resourceArray = (state.State as DRAVEVIO.Robotics.RWS.Xhtml.ResourceState).GetResources();

                    string path = Path.Combine(Path.GetTempPath(), "SystemInfo");
                    if (Directory.Exists(path))
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(path);
                        // Clears ReadOnly on the folder before the recursive delete; results from
                        // an earlier run are removed so they are not parsed again.
                        directoryInfo.Attributes &= ~FileAttributes.ReadOnly;
                        directoryInfo.Delete(true);
                    }

                    var flder = Directory.CreateDirectory(path);

                    string fileservicecall = "";
                    foreach (var resource in resourceArray)
                    {
                        string outputPath = Path.Combine(flder.FullName, resource.InstanceName);
                        // Instance names that resolve outside the folder, such as "..\other.rmf",
                        // are skipped without being downloaded.
                        if (!IsInsideFolder(flder.FullName, outputPath))
                        {
                            continue;
                        }

                        fileservicecall = "/fileservice" + ramdiskString + "/" + systemFolder + "/" + resource.InstanceName;
                        var fileResult = Task.Run(() => { return client.DoGet(new Uri(fileservicecall, UriKind.Relative)); });
                        response = fileResult.Result;

                        FileStream outputFile = File.Create(outputPath);
                        // CopyFileContents closes the local file after writing.
                        CopyFileContents(response.GetStream().Result, outputFile);
                    }

                    foreach (var file in flder.GetFiles())
                    {
                        switch (file.Extension)
                        {
                            case ".rmf":
                                controllerInfo.AddProduct(new ProductInformation(file.FullName));
                                break;
                            case ".rlf":
                                controllerInfo.AddLicense(new LicenseInformation(file.FullName));
                                break;
                            case ".rsf":
                                // Only .rsf files whose name contains "controller.rsf" are used;
                                // if several match, the last one enumerated wins.
                                if (file.Name.Contains("controller.rsf"))
                                {
                                    controllerInfo.SelectedSettings2 = new Settings2(file.FullName);
                                }
                                break;
                            default:
                                continue;
                        }
                    }

                    //Post processing of controller information to combine Installation Sequence and Distribition Identity
                    if (controllerInfo.SelectedSettings2?.Products != null)
                    {
                    // Copies InstallationSequence from settings products onto the first downloaded
                    // product that Equals it.
                    foreach (var product in controllerInfo.SelectedSettings2.Products)
                    {
                        foreach (var item in controllerInfo.GetProducts())
                        {
                            if (product.Equals(item))
                            {
                                item.InstallationSequence = product.InstallationSequence;
                                break;
                            }
                        }
                    }

                        // Copies DistributionIdentity only when it is set, matching products by Id
                        // and stopping at the first match.
                        foreach (var item in controllerInfo.SelectedSettings2.Products)
                        {
                            if (item.DistributionIdentity != null)
                            {
                                foreach (var product in controllerInfo.GetProducts())
                                {
                                    if (product.Id == item.Id)
                                    {
                                        product.DistributionIdentity = item.DistributionIdentity;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    await Task.Delay(1);
                    return controllerInfo;
                }
                else
                {
                    // Reached when the system-info POST failed or $RAMDISK resolved to an empty
                    // string.
                    throw new Exception("No connection to controller");
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uploads the package, impersonates the given uid, then posts the update request with the
        /// uploaded path. A 202 Accepted starts status polling and returns true. Any other update
        /// status returns false, and a failed impersonation throws.
        /// </summary>
        public async Task<bool> UpdateSystem(string deploymentPackagePath, int uid)
        {
            try
            {
                var result = Task.Run(() => { return CreatePackageDirectoryOnController(deploymentPackagePath); });
                var systemPathOnController = result.Result;
                bool impersonateOK = false;


                //Impersonate
                var request = new RWSRequest(new Uri("/users/impersonate", UriKind.Relative));
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded;v=2.0");
                request.SetEntity("uid=" + uid.ToString());
                var response = await client.DoPost(request).ConfigureAwait(false);
                
                if (response.GetStatus() == HttpStatusCode.OK)
                {
                    impersonateOK = true;
                }

                if (impersonateOK)
                {
                    //SystemUpdate
                    var updateRequest = new RWSRequest(new Uri("/ctrl/system/update", UriKind.Relative));
                    updateRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded;v=2.0");
                    updateRequest.SetEntity("path=" + systemPathOnController);
                    var updateResponse = await client.DoPost(updateRequest).ConfigureAwait(false);

                    if (updateResponse.GetStatus() == HttpStatusCode.Accepted)
                    {
                        // Starts the one-second polling that ends in DownloadCompleted.
                        aTimer.Enabled = true;
                        return true;
                    }
                }
                else
                {
                    throw new Exception("Failed to impersonate.");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return false;
        }

        public void OnDownloadCompleted()
        {
            DownloadCompleted?.Invoke(this, null);
        }

        /// <summary>
        /// Returns the markup-stripped update status text. Any exception is reported as
        /// "inprogress", so a failed poll keeps the timer running instead of ending the update.
        /// </summary>
        private async Task<string> GetStatus()
        {
            try
            {
                //Get Status
                var updateRequest = new RWSRequest(new Uri("/ctrl/system/update/status", UriKind.Relative));
                updateRequest.SetEntity(string.Empty);
                updateRequest.AddHeader("Content-Type", "application/x-www-form-urlencoded;v=2.0");
                var updateResponse = await client.DoGet(updateRequest.GetUri());

                return GetOperationModeOrUpdateStatus(updateResponse.GetString().Result);
            }
            catch
            {
            }

            return "inprogress";
        }

        /// <summary>
        /// Any trimmed status other than "inprogress", compared without regard to case, counts as
        /// Ready. The timer is stopped before DownloadCompleted is raised, and the progress event
        /// is raised on every poll.
        /// </summary>
        public void OnDownloadProgressIncrement()
        {
            var result = Task.Run(() => { return GetStatus(); }).Result;
            InstallProgress installProgress = new InstallProgress();

            if (result.Trim().Equals("inprogress", StringComparison.InvariantCultureIgnoreCase))
            {
                installProgress.Progress = Progress.InProgress;
            }
            else
            {
                installProgress.Progress = Progress.Ready;
                aTimer.Enabled = false;
                OnDownloadCompleted();
            }

            InstallationProgressStatus?.Invoke(this, installProgress);
        }

        /// <summary>
        /// Both overloads go through TestConnection; a call with three arguments binds to the
        /// overload without the optional port.
        /// </summary>
        public async Task<bool> ConnectToController(string ipAddress, string userName, string password, int portNo = 443)
        {
            return await TestConnection(ipAddress, portNo, userName, password);
        }

        public async Task<bool> ConnectToController(string ipAddress, string userName, string password)
        {
            return await TestConnection(ipAddress, defaultPort, userName, password);
        }

        /// <summary>
        /// Replaces the client, then checks the write-to-disk grant before pinging. A missing grant
        /// throws, so the ping is never sent. IPAddress.Parse accepts only a numeric address.
        /// Returns true only when the ping succeeds.
        /// </summary>
        private async Task<bool> TestConnection(string ipAddress, int portNo, string userName, string password)
        {
            client = new RwsHttpClient(ipAddress, portNo, userName, password, false);

            await Task.Delay(1);
            CheckForWriteToControllerDiskUASGrant();

            var ping = new System.Net.NetworkInformation.Ping();
            var result = ping.Send(IPAddress.Parse(ipAddress));
            return result.Status == System.Net.NetworkInformation.IPStatus.Success;
        }

        /// <summary>
        /// Writes the current robot settings to filePath in the version 2 format and returns a
        /// FileInfo for that path.
        /// </summary>
        public FileInfo GenerateRSF_V_2_0(string filePath)
        {
            FileInfo file = new FileInfo(filePath);
            SettingsManager.RobotSettings.SaveToFile_v2(file.FullName);
            return file;
        }

        /// <summary>
        /// Reads the user's grants and looks for "UAS_FILE_ACCESS_READ_WRITE" as a substring of the
        /// first property value of each resource. It returns true when the grant is found and
        /// throws otherwise, so a false result is never returned.
        /// </summary>
        private bool CheckForWriteToControllerDiskUASGrant()
        {
            bool uasGrantFlag = false;
            try
            {
                //get user uas grants
                var request = new RWSRequest(new Uri("/uas/users/" + client.GetUserName() + "/grants", UriKind.Relative));
                client.BaseClient.DefaultRequestHeaders.Clear();
                client.BaseClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "application/xhtml+xml;v=2.0");

                var errorResponse = Task.Run(() => { return client.DoGet(request.GetUri()); }).GetAwaiter().GetResult();
                var state = Task.Run(() => { return errorResponse.ToAppState(); }).Result;
                var resourceArr = (state.State as DRAVEVIO.Robotics.RWS.Xhtml.ResourceState).resources;

                foreach (var item in resourceArr)
                {
                    if (item.Value.properties.Values.First().Value.Contains("UAS_FILE_ACCESS_READ_WRITE"))
                    {
                        uasGrantFlag = true;
                        break;
                    }
                }

                if (!uasGrantFlag)
                {
                    throw new UnauthorizedAccessException(client.GetUserName() + " doesn't have WriteToControllerDisk UAS Grant.");
                }
            }
            catch
            {
                throw;
            }
            return uasGrantFlag;
        }
    }
}

/*
 * Runs a small updater window. A check fetches a version string from the configured UpdateServer
 * and compares it with Resources/CurrentVersion.txt, and reveals a path box and update button when
 * they differ. The update button downloads the server's master.zip into the chosen folder,
 * remembering that folder in Resources/FilePath.txt and in the filePath field. The
 * download-completed handler then extracts the archive there and records the fetched version as
 * current. The check must run before an update, since it fills githubVer and is the only code that
 * shows the update button, and closing the window launches LSharpAssemblyDatabase.exe found under
 * the path box's folder.
 */
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Diagnostics;
using SharpCompress.Archives;

namespace AssemblySearcherUpdater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// Holds each line read from CurrentVersion.txt in turn; once the read loop finishes it is
        /// left null.
        /// </summary>
        string currentVer = "";
        string p = "";
        string savedPath = "";
        /// <summary>
        /// Download folder chosen at update time; the completion handler reads this field rather
        /// than the text box, which is reset to the base directory before the download finishes.
        /// </summary>
        string filePath = "";
        /// <summary>
        /// Trimmed version string fetched by CheckForUpdate, written to CurrentVersion.txt after
        /// extraction.
        /// </summary>
        string githubVer = "";

        public MainWindow()
        {
            InitializeComponent();

            // The path controls stay hidden until CheckForUpdate finds a version mismatch.
            txtFilePath.Visibility = Visibility.Hidden;
            btnUpdateMe.Visibility = Visibility.Hidden;
            lblFilePath.Visibility = Visibility.Hidden;

            // The updater's own folder is the default root, which startSearcher also uses if the
            // window closes without any check.
            txtFilePath.Text = AppDomain.CurrentDomain.BaseDirectory;
        }

        //------------------------------------
        //Start Searcher
        //-------------------------------------
        private void startSearcher()
        {
            var filePath = txtFilePath.Text;
            // Searches the whole tree recursively; a nonexistent folder makes this throw and
            // nothing here catches it, so the text box must hold an existing directory when the
            // window closes.
            string[] allfiles = Directory.GetFiles(filePath, "LSharpAssemblyDatabase.exe", SearchOption.AllDirectories);
            if (allfiles.Length == 0)
            {
                return;
            }

            // Only the first match is used when several copies exist.
            var dir = Path.GetDirectoryName(allfiles[0]) + "\\";
            var res = new Process();
            res.StartInfo.FileName = "LSharpAssemblyDatabase.exe";
            res.StartInfo.WorkingDirectory = dir;

            res.Start();
        }

        //------------------------------------
        //Check For Update Button 
        //-------------------------------------
        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The version file URL is UpdateServer from the app settings plus a fixed path;
                // network errors and file errors from the check both end up in the message box
                // below.
                CheckForUpdate(System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] + "/master/Resources/CurrentVersion.txt");
            }
            catch (Exception w)
            {
                MessageBox.Show(w.ToString());
            }
        }


        //------------------------------------
        //Close Button
        //-------------------------------------
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //------------------------------------
        //Update Program
        //-------------------------------------
        private void btnUpdateMe_Click(object sender, RoutedEventArgs e)
        {

            // FileInfo.Length throws if Resources/FilePath.txt does not exist, so that file must
            // be present; relative Resources paths resolve against the process's current
            // directory, not the base directory. An empty text box with a non-empty file matches
            // no branch, so the click does nothing.
            if (txtFilePath.Text == "" && new System.IO.FileInfo("Resources/FilePath.txt").Length == 0) // The textbox is EMPTY > IE If you havnt selected a filepath
            {
                MessageBox.Show("Please Enter the file path to the LSharpAssembly Folder To Continue... ");

                return;
            }
            //Strings | ( 1st Button Click ) | File Directory | Update 
            //------------------------------
            else if (txtFilePath.Text != "" && new System.IO.FileInfo("Resources/FilePath.txt").Length == 0) //if textbox not empty - there is text and the filePath.txt is empty lets write the text to file!
            {

                // The filePath field is set below before the download starts, so the completion
                // handler extracts into the same folder even after the text box changes.
                try
                {
                    // First Time Running Update Software
                    //---------------------------------

                    //Current File Path - Where We Want To Download The File To
                    filePath = txtFilePath.Text;

                    //Writes the string directory into our Text file
                    System.IO.File.WriteAllText("Resources/FilePath.txt", filePath);



                    //Using Webclient
                    using (WebClient webc = new WebClient())
                    {
                        // The archive URL is UpdateServer plus /archive/master.zip, and the zip
                        // lands in the chosen folder under the fixed name that
                        // client_DownloadFileCompleted reopens.
                        Uri uriPath = new Uri(System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] + "/archive/master.zip");

                        // Returns at once; the completion event fires later, after this method has
                        // already reset the text box.
                        webc.DownloadFileAsync(uriPath, filePath + "\\AssemblySearcherLatest-master.zip");
                        //When Download is completed
                        webc.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);

                        lblCurrentVer.Visibility = Visibility.Hidden;
                        lblGithubVer.Content = "Downloading...";
                        lblFilePath.Visibility = Visibility.Hidden;
                        btnUpdateMe.Visibility = Visibility.Hidden;
                        txtFilePath.Visibility = Visibility.Hidden;

                        string cs_GetCurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;


                        // The text box goes back to the base directory while the filePath field
                        // keeps the download folder.
                        txtFilePath.Text = cs_GetCurrentDirectory;
                        // Overwrites the WriteAllText result with the same path plus a line break,
                        // so the file ends non-empty and later clicks take the third branch.
                        System.IO.StreamWriter file5 = new System.IO.StreamWriter("Resources/FilePath.txt");
                        file5.WriteLine(filePath);
                        file5.Close();


                    }
                }
                catch (Exception w)
                {
                    MessageBox.Show(w.ToString());
                }

            }
            //Strings | ( 2nd > from then on ) | File Directory | Update 
            //------------------------------
            else if (txtFilePath.Text != "" && new System.IO.FileInfo("Resources/FilePath.txt").Length != 0)
            {
                //Strings | 2nd time using Update
                //------------------------------
                try
                {
                    //Current File Path - Where We Want To Download The File To
                    filePath = txtFilePath.Text;

                    //Writes the string directory into our Text file
                    System.IO.File.WriteAllText("Resources/FilePath.txt", filePath);



                    //Using Webclient
                    using (WebClient webc = new WebClient())
                    {
                        // Same steps as the first-run branch; only the FilePath.txt length test
                        // differs.
                        Uri uriPath = new Uri(System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] + "/archive/master.zip");

                        webc.DownloadFileAsync(uriPath, filePath + "\\AssemblySearcherLatest-master.zip");
                        //When Download is completed
                        webc.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);

                        lblCurrentVer.Visibility = Visibility.Hidden;
                        lblGithubVer.Content = "Downloading...";
                        lblFilePath.Visibility = Visibility.Hidden;
                        btnUpdateMe.Visibility = Visibility.Hidden;
                        txtFilePath.Visibility = Visibility.Hidden;

                        string cs_GetCurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;


                        txtFilePath.Text = cs_GetCurrentDirectory;
                        System.IO.StreamWriter file5 = new System.IO.StreamWriter("Resources/FilePath.txt");
                        file5.WriteLine(filePath);
                        file5.Close();


                    }
                }
                catch (Exception w)
                {
                    MessageBox.Show(w.ToString());
                }
            }
        }
        
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On a failed download the error is shown and nothing is extracted or recorded.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.ToString());
                return;
            }
            MessageBox.Show("Update Download Complete! \nExtracting now..");
            lblGithubVer.Content = "Extracting Files Now...";

            //USING SHARP COMPRESS
            {
                var destPath = filePath + "\\AssemblySearcherLatest-master.zip";
                var outPath = filePath + "\\";

                // Entries keep their folder prefix because ExtractFullPath is true, and existing
                // files are overwritten.
                var archive = ArchiveFactory.Open(destPath);
                foreach (var entry in archive.Entries)
                {
                    // Directory entries are not written themselves; entries whose key would
                    // resolve outside outPath are skipped.
                    if (!entry.IsDirectory && IsInsideFolder(outPath, entry.Key))
                    {
                        entry.WriteToDirectory(outPath, new SharpCompress.Common.ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                    }
                }
                archive.Dispose();

                //---------------------------------
                //UPDATE LOCAL FILE TO MATCH GIT
                //---------------------------------
                System.IO.StreamWriter file8 = new System.IO.StreamWriter("Resources/CurrentVersion.txt");
                // Recording the fetched version makes the next check compare equal and report no
                // update; WriteLine adds a line break, which ReadLine strips when the file is read
                // back.
                file8.WriteLine(githubVer);
                file8.Close();

                MessageBox.Show("Extracting Files Completed... ENJOY!");
                lblGithubVer.Content = "Extraction completed!";
                lblStatus.Content = "Update Successful";
                string cs_GetCurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

                //------------------------
                string cs_GetFilePathUpFromUpdaterApp = System.IO.Directory.GetParent(cs_GetCurrentDirectory).ToString();
                txtFilePath.Text = cs_GetFilePathUpFromUpdaterApp;

                //------------------------
            }

        }


        /// <summary>
        /// Resolves the entry key against the base folder and reports whether the result still lies
        /// under it.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string entryKey)
        {
            string root = Path.GetFullPath(baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // Example: root C:\Tools\ with key sub/a.dll gives C:\Tools\sub\a.dll and passes,
            // while key ../a.dll gives C:\a.dll and fails; a null key resolves to the root itself,
            // which passes.
            string target = Path.GetFullPath(Path.Combine(root, entryKey ?? ""));
            // The comparison ignores case, and the trailing separator added above keeps a sibling
            // such as C:\ToolsX from passing.
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        //------------------------------------
        //Check For Update
        //-------------------------------------
        private void CheckForUpdate(string rawLink)
        {
            using (WebClient wc = new WebClient())
            {
                // Only the server value is trimmed; file lines are compared exactly as read, so a
                // trailing space or a different letter case counts as a mismatch.
                githubVer = wc.DownloadString(rawLink).Trim();
                // A missing CurrentVersion.txt throws here, and the exception reaches
                // btnCheck_Click's message box.
                using (StreamReader file = File.OpenText("Resources/CurrentVersion.txt"))
                {
                    // Each line is judged on its own; with several lines, the last one decides the
                    // final label state.
                    while ((currentVer = file.ReadLine()) != null)
                    {
                        // Each line is appended first, and both branches below then overwrite the
                        // label content.
                        lblCurrentVer.Content += " " + currentVer;
                        if (currentVer == githubVer)
                        {
                            lblCurrentVer.Visibility = Visibility.Visible;
                            lblCurrentVer.Content = "Current Version: " + currentVer;
                            lblGithubVer.Content = "Github Version: " + githubVer;
                            lblStatus.Content = "Status: No Update Required";

                            btnUpdateMe.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            // Each saved line in turn becomes the text box value, so the last one
                            // wins; with an empty file the text box keeps its earlier value.
                            using (StreamReader pathFile = File.OpenText("Resources/FilePath.txt"))
                            {
                                while ((savedPath = pathFile.ReadLine()) != null)
                                {
                                    txtFilePath.Text = savedPath;
                                    lblStatus.Content = "Status: Update Found!";
                                    lblGithubVer.Content = "Github Version: " + githubVer;
                                    lblCurrentVer.Content = "Current Version: " + currentVer;
                                    lblCurrentVer.Visibility = Visibility.Visible;
                                    txtFilePath.Visibility = Visibility.Hidden;
                                    btnUpdateMe.Visibility = Visibility.Hidden;



                                }

                                //if user hasnt entered a file path, we will show the hidden fields so they can do so!
                                //if their path file is empty, show those controls so user can enter the file path location
                                if ((savedPath = pathFile.ReadLine()) == null)
                                {
                                    // Runs on every mismatch: the loop above only ends when
                                    // ReadLine returns null, so the second read in the condition
                                    // is also at end of stream.
                                    lblGithubVer.Content = "Github Version: " + githubVer;
                                    lblStatus.Content = "Status: Update found!";
                                    txtFilePath.Visibility = Visibility.Visible;
                                    lblFilePath.Visibility = Visibility.Visible;
                                    btnUpdateMe.Visibility = Visibility.Visible;
                                }
                            }
                        }


                    }
                }
            }
        }

        /// <summary>
        /// Launches the searcher after every close, whether or not an update happened.
        /// </summary>
        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            //Start the software after the updater closes
             startSearcher();
        }

    }
}

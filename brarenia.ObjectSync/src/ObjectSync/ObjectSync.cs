/*
 * Runs a Windows service that, on a repeating timer, reloads its sync configuration, validates the
 * product license and then syncs each configured object type through SyncLink. OnStart reads the
 * config from the config folder under the base directory, checks the license, and starts a main
 * timer plus an optional quick-sync timer. Each timer callback stops both timers while it works
 * and restarts them afterwards, so one run does not start another. The config, the license and the
 * licensed datasource count live in static fields that all callbacks share. An assembly resolver
 * loads missing DLLs from the lib and bin folders beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using brarenia.Licensing;
using brarenia.Licensing.Base;
using log4net;
using log4net.Config;
using ServiceStack;
using ServiceStack.Text;
using System.ServiceProcess;
using System.Timers;
using System.Threading;
using System.Configuration;

namespace brarenia.ObjectSync
{
    class ObjectSync : ServiceBase
    {
        /// <summary>
        /// Rebuilt from the base directory in OnStart and again on every main timer run.
        /// </summary>
        private string configFilePath = string.Empty;
        #region Variables

        static readonly ILog _Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Main sync timer. It first fires 10 seconds after start, and each run then resets its
        /// interval to SyncInterval minutes from the reloaded config.
        /// </summary>
        System.Timers.Timer timerCheckIntervall = null;
        //20190321 Eingabe zur Inervallzeit des Quick-Sync im Config, 
        // soll unabghängig vom Zeitsync laufen, und auch z.B. alle 10 sekunden mit sich selber abgleichen
        System.Timers.Timer timerQuickSync = null;
        /// <summary>
        /// Replaced with a freshly loaded instance on each main run; the quick-sync thread gets
        /// whichever instance is current when it starts.
        /// </summary>
        static Config syncConfig;
        /// <summary>
        /// Starts at 1 and changes only through a successful license validation with a nonzero
        /// UserCount; SyncObjectData compares it with the number of distinct import types.
        /// </summary>
        private static int LicensedDatasources = 1;
        
        /// <summary>
        /// Set to the start time, so the first CheckLicense call always does a full validation;
        /// each success moves it one day ahead.
        /// </summary>
        private static DateTime nextLicenseCheck = DateTime.Now;
        /// <summary>
        /// Null until a validation succeeds, and reset to null at the start of every full
        /// validation; both sync paths do nothing while it is null.
        /// </summary>
        private static Licensing.License activatedLicense;
        private static AppDomain currentDomain = AppDomain.CurrentDomain;   //only for loading assemblies

        #endregion

        static void Main()
        {
            // Log4net is configured from the application config, and the resolver is hooked before
            // the service runs, so its dependencies can be found in lib or bin.
            XmlConfigurator.Configure();
            currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolverEventHandler);
            ServiceBase.Run(new ObjectSync());
        }

        /// <summary>
        /// Thread starts after Service starts
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            //register all dll in service\lib and service\bin
            currentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolverEventHandler);

            Version versionObj = Assembly.GetExecutingAssembly().GetName().Version;
            _Log.Info("**************** Service \"brarenia.ObjectSync\" is starting. ****************");
            _Log.InfoFormat("{0} Version {1}.{2}.{3}.{4}",
                Assembly.GetExecutingAssembly().GetName().Name,
                versionObj.Major,
                versionObj.Minor,
                versionObj.Build,
                versionObj.Revision);

            String rootPath = AppDomain.CurrentDomain.BaseDirectory;
            configFilePath = rootPath + "\\config\\brarenia.ObjectSync.config";

            syncConfig = new Config();

            // Without the config file, OnStart returns before any timer is created, so the service
            // stays running but never syncs.
            if (System.IO.File.Exists(configFilePath))
                syncConfig = Config.LoadFromFile(configFilePath);
            else
            {
                _Log.Error(String.Format("Configuration file not found. {0}", configFilePath));
                _Log.Info("Program will be closed.");
                return;
            }
            _Log.Debug("Load configuration successfully.");

            try
            {
                // The boolean result is ignored here and only an exception ends startup; an
                // unlicensed service still starts its timers, and their runs then skip work.
                CheckLicense();
            }
            catch (System.Exception ex)
            {
                _Log.Error(ex);
                return;
            }

            
            if (timerCheckIntervall == null)
            {
                // The first main run comes 10 seconds after start, whatever SyncInterval is set
                // to.
                timerCheckIntervall = new System.Timers.Timer(10*1000);
            }
            timerCheckIntervall.AutoReset = true;
            timerCheckIntervall.Start();
            timerCheckIntervall.Elapsed += new ElapsedEventHandler(timerCheckIntervall_Elapsed);


            // QuickSyncInterval is in seconds: a value of 10 gives a 10000 ms timer.
            if (syncConfig.QuickSync != null && syncConfig.QuickSync.QuickSyncActive)
            {
                //Additional Thread for QuickSync
                if (timerQuickSync == null)
                {
                    timerQuickSync = new System.Timers.Timer(syncConfig.QuickSync.QuickSyncInterval * 1000);
                }
                timerQuickSync.AutoReset = true;
                timerQuickSync.Start();
                timerQuickSync.Elapsed += new ElapsedEventHandler(timerQuickSync_Elapsed);
            }
            else
                _Log.Info("Function QuickSync disabled.");
        }

        /// <summary>
        /// Time was reached. Start the SnycData method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerCheckIntervall_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Both timers are stopped first so neither fires again while this run reloads the
            // config and syncs; the finally block restarts them even after an error.
            if (timerQuickSync != null)
                timerQuickSync.Stop();

            timerCheckIntervall.Stop();

            _Log.Info("**************** Timer elapsed. ****************");

            Version versionObj = Assembly.GetExecutingAssembly().GetName().Version;
            _Log.InfoFormat("{0} Version {1}.{2}.{3}.{4}",
                Assembly.GetExecutingAssembly().GetName().Name,
                versionObj.Major,
                versionObj.Minor,
                versionObj.Build,
                versionObj.Revision);

            //Load config again. In oder to apply any modifications.
            String rootPath = AppDomain.CurrentDomain.BaseDirectory;
            configFilePath = rootPath + "\\config\\brarenia.ObjectSync.config";


            try
            {
                // Reloading on each run picks up config edits without restarting the service.
                syncConfig = Config.LoadFromFile(configFilePath);
                // SyncInterval is in minutes: 15 gives 15 * 60 * 1000 = 900000 ms until the next
                // run. If loading throws, the previous interval stays.
                timerCheckIntervall.Interval = syncConfig.SyncInterval * 60 * 1000;

                if (CheckLicense())
                {
                    SyncObjectData();
                }
            }
            catch (System.Exception ex)
            {
                _Log.Error(string.Format("Internal error (ID:-100). {0}", ex.Message));
            }
            finally
            {
                _Log.DebugFormat("Next run at {0}", DateTime.Now.AddMilliseconds(timerCheckIntervall.Interval));
                timerCheckIntervall.Start();
                if (timerQuickSync != null)
                    timerQuickSync.Start();
            }
        }

        /// <summary>
        /// Runs the quick sync in a separate thread while the regular sync timer is paused.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerQuickSync_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Without an activated license the quick run is skipped and the timers keep running.
            if (activatedLicense == null)
                return;

            timerCheckIntervall.Stop();
            timerQuickSync.Stop();
            // QuickSyncThread takes its logger and config through static members, so they are set
            // right before each thread starts.
            QuickSyncThread.Log = _Log;
            QuickSyncThread.SyncConfig = syncConfig;
            Thread quickSyncThread = new System.Threading.Thread(new ThreadStart(QuickSyncThread.DoWork));
            quickSyncThread.Start();

            // Polling every 25 ms blocks this timer callback until the thread ends, so the timers
            // restart only after the quick sync has finished.
            while (quickSyncThread.IsAlive)
            {
                System.Threading.Thread.Sleep(25);
            }

            timerCheckIntervall.Start();
            timerQuickSync.Start();
        }

        /// <summary>
        /// This methode will be run every x minutes
        /// </summary>
        private void SyncObjectData()
        {
            if (activatedLicense == null)
                return;

            // No per-run row limit is applied.
            Int32 workLimit = int.MaxValue; //Number of rows to be processed per job run

            int tableCounter = 0;

            // Only the keys are used: they form the set of distinct import-type names across all
            // object types, active or not. For example, types with import types A, A and B give a
            // count of 2.
            Dictionary<String, String> importTypes = new Dictionary<string, string>();
            foreach (ObjectType tab in syncConfig.ObjectTypes)
            {
                if (!importTypes.ContainsKey(Enum.GetName(typeof(ImportType), tab.ImportType)))
                {
                    importTypes.Add(Enum.GetName(typeof(ImportType), tab.ImportType), "text");
                }
            }

            // When the configured datasources outnumber the licensed ones, a forced validation
            // with an empty activation key is tried once before giving up. CheckLicense catches
            // its own errors, so the catch here only logs.
            if (LicensedDatasources < importTypes.Count)
            {
                _Log.Debug("You have not enough license for your datasources.");
                try
                {
                    CheckLicense("",true);
                }
                catch (Exception exx)
                {
                    _Log.Warn(exx.Message);
                }
                
                if (LicensedDatasources < importTypes.Count)
                {
                    _Log.Error("You have not enough license for your datasources.");
                    // Stopping the service ends all further runs instead of syncing only a subset.
                    this.Stop();
                    return;
                }
                
            }

            _Log.Info(activatedLicense.Info());

            foreach (ObjectType tab in syncConfig.ObjectTypes)
            {
                try
                {
                    // A SyncLink is built for every type, inactive ones included, with the type's
                    // position in the list as its number.
                    SyncLink syncLink = new SyncLink(tab,_Log , syncConfig.WorkDirectory , tableCounter);

                    if (tab.IsActive == true)
                    {
                        _Log.InfoFormat("Start working on table {0} with number {1}.", tab.DocuvitaObjectName, tableCounter);
                        syncLink.DoWork(workLimit, tableCounter);
                        _Log.InfoFormat("Table {0} finished.", tab.DocuvitaObjectName);
                    }
                    else
                        _Log.InfoFormat("{0} is deactivated.", tab.DocuvitaObjectName);

                    // The counter follows list position, so reordering, adding or removing object
                    // types in the config changes the number each later type gets.
                    tableCounter++;
                }
                catch (Exception ex)
                {
                    _Log.ErrorFormat("Error on SyncData (ID:-101). {0}", ex.Message);
                    // A type that throws keeps its number too, so the types after it keep theirs.
                    tableCounter++;
                }
            }
        }

        /// <summary>
        /// Thread stops
        /// </summary>
        protected override void OnStop()
        {
            _Log.Info("**************** Service \"brarenia.ObjectSync\" is stopped. ****************");
            // Timers are disposed and cleared so a later OnStart creates fresh ones instead of
            // reusing these.
            if (timerCheckIntervall != null)
            {
                timerCheckIntervall.Stop();
                timerCheckIntervall.Dispose();
                timerCheckIntervall = null;
            }
            if (timerQuickSync != null)
            {
                timerQuickSync.Stop();
                timerQuickSync.Dispose();
                timerQuickSync = null;
            }
        }

        /// <summary>
        /// Thread restart
        /// </summary>
        protected override void OnContinue()
        {
            _Log.Info("**************** Service \"brarenia.OjectSync\" is restart. ****************");
            // Only the main timer is touched, matching OnPause.
            timerCheckIntervall.Start();
        }

        /// <summary>
        /// Thread is paused
        /// </summary>
        protected override void OnPause()
        {
            _Log.Info("**************** Service \"brarenia.ObjectSync\" is paused. ****************");
            // Only the main timer is paused; an active quick-sync timer keeps firing.
            timerCheckIntervall.Stop();
        }

        /// <summary>
        /// Returns true when the license validates, or when it was validated within the last day.
        /// Unless forcevalidation is set, the checkActivationKey argument is replaced by the
        /// ActivationKey from the executable's config file. A missing LicenseKey or ActivationKey
        /// setting throws and ends in the outer catch, which returns false.
        /// </summary>
        private static Boolean CheckLicense(string checkActivationKey = null , bool forcevalidation = false)
        {
            try
            {
                brarenia.Licensing.Validator.Log = _Log;

                //Open config file from licensing dll
                string assemblyLocation = Assembly.GetExecutingAssembly().Location;
                string baseFolder = Path.GetDirectoryName(assemblyLocation);
                string configFilePart =
                    baseFolder + "\\" + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + ".config";
                // The settings come from the executable's .config file next to the assembly,
                // opened as a mapped file so the activation key can be written back below.
                var configMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePart };
                System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configMap,
                    ConfigurationUserLevel.None);

                String currentLicwnseKey = config.AppSettings.Settings["LicenseKey"].Value;
                if (!forcevalidation)
                    checkActivationKey = config.AppSettings.Settings["ActivationKey"].Value;

                // Cached path: within a day of the last success, with a non-empty stored
                // activation key and no forced check, validation is skipped.
                if (DateTime.Now < nextLicenseCheck && !forcevalidation && !String.IsNullOrEmpty(checkActivationKey))
                    return true;


                
                // Cleared before validating, so any failure below leaves no license active.
                activatedLicense = null;

                try
                {
                    string LicenseTemplatePath = baseFolder + "\\config\\brarenia.ObjectSync.ltpl";
                    if (!File.Exists(LicenseTemplatePath))
                    {
                        throw new FileNotFoundException("License template not found");
                    }

                    brarenia.Licensing.Validator.Log = _Log;
                    Validator vdt = new Validator(LicenseTemplatePath, currentLicwnseKey, baseFolder, checkActivationKey, ProductIds.ObjectSync);
                    activatedLicense = vdt.GetLicense(true, 5);

                    if (activatedLicense == null)
                    {
                        return false;
                    }
                    checkActivationKey = activatedLicense.ActivationKey;
                    
                    // A UserCount of 0 leaves the previous datasource limit in place, which is 1
                    // on a fresh start.
                    if (activatedLicense.UserCount != 0)
                        LicensedDatasources = activatedLicense.UserCount;

                    int LicensedDocuvitaSystems = activatedLicense.DocuvitaSystemCount;

                    
                    // The activation key from the validator is written back only when it differs,
                    // so later non-forced checks read it from the config.
                    if (config.AppSettings.Settings["ActivationKey"].Value != checkActivationKey)
                    {
                        config.AppSettings.Settings["ActivationKey"].Value = checkActivationKey;
                        config.Save(ConfigurationSaveMode.Modified);
                    }
                }
                catch (Exception ex)
                {
                    _Log.ErrorFormat("Error on license activation. (ID:-102). {0}", ex.Message);
                    return false;
                }

                // Only a successful validation postpones the next full check, by one day.
                nextLicenseCheck = DateTime.Now.AddDays(1);
                return true;
            }
            catch (Exception ex)
            {
                _Log.ErrorFormat("Error on license validation. (ID:-103). {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Looks for the requested assembly's DLL by its simple name in each candidate location in
        /// turn and loads the first file found. Returning null lets the runtime report the load
        /// failure.
        /// </summary>
        public static System.Reflection.Assembly AssemblyResolverEventHandler(object sender, ResolveEventArgs args)
        {
            // Example: "Foo, Version=..." gives "Foo.dll", and a plain "Foo" too.
            string dllname = args.Name.Split(',')[0] + ".dll";
            string[] folders = new string[] {
                Assembly.GetExecutingAssembly().Location,
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\lib",
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\bin"};

            foreach (string folder in folders)
            {
                string dllLocation = folder + "\\" + dllname;
                if (File.Exists(dllLocation))
                {
                    _Log.Debug("Loading DLL: " + dllLocation);
                    System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(dllLocation);
                    if (asm != null)
                        return asm;
                }
            }
            _Log.Warn("Loading DLL failed: " + dllname);

            return null;
        }
    }


}

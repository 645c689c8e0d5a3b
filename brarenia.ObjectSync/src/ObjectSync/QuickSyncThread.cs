/*
 * Processes quick-sync request files: for every configured object type that is active and has a
 * QuickSyncFolder, each file name in that folder, without its extension, is handed to
 * SyncLink.DoQuickSearch, and the file is deleted afterwards. All state is static, so SyncConfig
 * has to be assigned before DoWork runs, and Log replaces the logger that is also passed to each
 * SyncLink.
 */
using System;
using System.Reflection;
using System.IO;

using log4net;


namespace brarenia.ObjectSync
{
    public class QuickSyncThread
    {
        public static ILog Log { set { log = value; } }
        public static Config SyncConfig { set { syncConfig = value; } }
        private static Config syncConfig;
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void DoWork()
        {
            foreach (ObjectType type in syncConfig.ObjectTypes)
            {
                #region SyncLink
                try
                {
                    SyncLink quickSyncLink = new SyncLink(type, log,syncConfig.WorkDirectory);

                    if (type.IsActive == true)
                    {
                        if (!string.IsNullOrEmpty(type.QuickSyncFolder) == true)
                        {
                            log.DebugFormat("Start quickSync on table {0}.", type.DocuvitaObjectName);

                            string[] quickSyncFiles = Directory.GetFiles(type.QuickSyncFolder);

                            foreach (string file in quickSyncFiles)
                            {
                                quickSyncLink.DoQuickSearch(Path.GetFileNameWithoutExtension(file));
                                
                                // Deleting only after the search means a failing search leaves
                                // this file and all later ones in place for the next run, because
                                // the exception ends this type's loop.
                                File.Delete(file);
                            } // foreach


                            log.DebugFormat("QuickSync {0} finished.", type.DocuvitaObjectName);


                        } // FilePath

                    }
                    else
                        log.DebugFormat("{0} is deactivated.", type.DocuvitaObjectName);

                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error on quickSync (ID:-101). {0}", ex.Message);
                }
                #endregion SyncLink
            }

        }




    }
}

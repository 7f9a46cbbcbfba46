/*
 * Loads and writes two stores. Global data goes through a binary file saver under one fixed name.
 * The game save goes through an encrypted JSON saver under a base name followed by a version
 * string. DoInit fills both from the default assets in the settings and blocks game saves, so
 * SaveGame does nothing until UnblockGameSaves is called. LoadSave tries the configured versions
 * from the last listed to the first, falls back to MigrationService if none loads, and raises
 * OnSaveLoaded on both paths. Writes always use the last listed version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telvivik.fluffyfall.data;
using telvivik.fluffyfall.missions;
using telvivik.fluffyfall.reward;
using telvivik.fluffyfall.services.save.v1_0_13;
using quarefen.core;
using quarefen.saver;
using UnityEngine;
using Save = telvivik.fluffyfall.services.save.v1_0_13.Save;

namespace telvivik.fluffyfall.services.save
{
    public class SaveService : Service<SaveServiceData>
    {
        private const string GLOBAL_SAVE_NAME = "global_data";
        /// <summary>
        /// Base of the game save file name; a version string from settings is appended to it.
        /// </summary>
        private const string SAVE_NAME = "save_data";

        public GlobalData Global { get; private set; }
        public Save Save { get; private set; }

        /// <summary>
        /// While true, SaveGame returns at once without writing and without invoking its callback.
        /// </summary>
        private bool blockSaves;

        private BinaryFileSaver<GlobalData.Content> globalSaver;
        private EncryptedJsonFileSaver<Save.Content> saver;

        protected override void DoInit()
        {
            Global = ScriptableObject.CreateInstance<GlobalData>();
            // keepIAP is false, so the new instance's own content is not consulted; its content is
            // rebuilt from the default asset.
            Global.CopyContent(settings.defaultGlobalData, false);
            Save = ScriptableObject.CreateInstance<Save>();
            Save.CopyContent(settings.defaultSave, false);
            globalSaver = new BinaryFileSaver<GlobalData.Content>();
            saver = new EncryptedJsonFileSaver<Save.Content>();
            
            // Saves stay blocked after init until UnblockGameSaves is called.
            blockSaves = true;
        }

        public void LoadGlobal(Action callback)
        {
            Kilogger.Info("SAVE SERVICE :: LOAD GLOBAL SAVE");
            globalSaver.Load(agent, GLOBAL_SAVE_NAME, (success, data) =>
            {
                if (success)
                { 
                    Kilogger.Info("SAVE SERVICE :: GLOBAL LOAD SUCCESS");
                    // Replaces the whole global content with the loaded object.
                    Global.content = data;

                    callback?.Invoke();
                }
                else
                {
                    Kilogger.Info("SAVE SERVICE :: LOAD OLD GLOBAL SAVE");
                    // Fallback load without a file name. What it finds, else the default, is then
                    // saved under the new name, and SaveGlobal invokes callback once.
                    globalSaver.Load(agent, (oldSuccess, oldData) =>
                    {
                        Kilogger.Info("SAVE SERVICE :: GLOBAL OLD LOAD SUCCESS");
                        
                        if (oldSuccess)
                        {
                            Global.content = oldData;
                        }
                        
                        SaveGlobal(callback);
                    });
                    // Logged right after the fallback load starts, which may be before that load
                    // finishes.
                    Kilogger.Warn(
                        "DATAMANAGER :: LOADGLOBALDATA :: NO GLOBAL DATA FOUND, TAKING DEFAULT");
                }
            });
        }

        /// <summary>
        /// The callback runs whether or not the write succeeded; a failure is only logged.
        /// </summary>
        public void SaveGlobal(Action callback)
        {
            Kilogger.Info("SAVE SERVICE :: SAVE GLOBAL DATA");
            
            globalSaver.Save(agent, GLOBAL_SAVE_NAME, Global.content,
                success =>
                {
                    if (!success)
                    {
                        Kilogger.Warn(
                            "DATAMANAGER :: SAVE GLOBALDATA :: FAILED TO SAVE GLOBAL DATA");
                    }

                    callback?.Invoke();
                });
        }

        /// <summary>
        /// Nothing is written here; SaveGlobal must follow for the reset to reach the file.
        /// </summary>
        public void ResetGlobalSave()
        {
            Global.CopyContent(settings.defaultGlobalData, true);
        }

        /// <summary>
        /// Raised after a successful load and after every migration attempt, including a failed
        /// one. In that case Save keeps the content it already had.
        /// </summary>
        public event Action OnSaveLoaded;

        public void LoadSave(Action<bool> callback)
        {
            Kilogger.Info("SAVE SERVICE :: LOADING LOCAL SAVE");
            
            // Pushing reverses the list, so the last listed version is popped and tried first. For
            // example, with saveVersions A then B, the files tried are save_dataB, then
            // save_dataA.
            Stack<string> versions = new Stack<string>();
            foreach (var version in settings.saveVersions)
            {
                versions.Push(version);
            }

            LoadRecursive(versions, success =>
            {
                if (success)
                {
                    Kilogger.Info("SAVE SERVICE :: LOAD SUCCESS");
                    OnSaveLoaded?.Invoke();
                    callback?.Invoke(true);
                }
                else
                {
                    Kilogger.Info("SAVE SERVICE :: LOAD DID NOT WORK, TRYING MIGRATIONS");
                    var migrationService = Services.GetService<MigrationService>();
                    // Only reached when no versioned file loaded. A migrated save replaces the
                    // content; otherwise the current content stays.
                    migrationService.Migrate((migrationSuccess, migratedSave) =>
                    {
                        if (migrationSuccess)
                        {
                            Save.SetContent(migratedSave);
                        }

                        OnSaveLoaded?.Invoke();
                        
                        callback?.Invoke(migrationSuccess);
                    });
                }
            });
        }

        /// <summary>
        /// Pops one version per attempt and recurses from the saver's callback on failure. The
        /// first success stops the chain, and an emptied stack reports false.
        /// </summary>
        private void LoadRecursive(Stack<string> versions, Action<bool> callback)
        {
            if (versions.Count == 0)
            {
                Kilogger.Warn("SAVE MANAGER :: LOAD OF ALL VERSIONS FAILED");
                callback(false);
            }
            else
            {
                var version = versions.Pop();
                Kilogger.Info("SAVE SERVICE :: LOAD OF VERSION " + version);
                var versionFilename = SAVE_NAME + version;

                saver.Load(agent, versionFilename, (success, save) =>
                {
                    if (success)
                    {
                        // The loaded object becomes the save's content; later versions left on the
                        // stack are not tried.
                        Save.SetContent(save);
                        callback?.Invoke(true);
                    }
                    else
                    {
                        LoadRecursive(versions, callback);
                    }
                });
            }
        }

        public void BlockGameSaves()
        {
            Kilogger.Info("SAVE SERVICES :: BLOCK GAME SAVES");
            blockSaves = true;
        }

        public void UnblockGameSaves()
        {
            Kilogger.Info("SAVE SERVICES :: UNBLOCK GAME SAVES");
            blockSaves = false;
        }

        /// <summary>
        /// The version counter rises before every write attempt, even one that then fails.
        /// Achievements are reported after the write finishes, unless reportAchivements is false.
        /// </summary>
        public void SaveGame(Action<bool> callback, bool reportAchivements = true)
        {
            Kilogger.Info("SAVE SERVICES :: SAVE GAME ");
            if (blockSaves)
            {
                Kilogger.Info("SAVE SERVICES :: GAME SAVE CANCELED UNTIL UNBLOCKED");
                return;
            }

            try
            {
                Save.UpdateContentVersion();
                // Always writes to the newest configured version's file. Last() throws on an empty
                // saveVersions list, which the catch below turns into a false result.
                string versionFilename = SAVE_NAME + settings.saveVersions.Last();
                saver.Save(agent, versionFilename, Save.GetContent(), (localSuccess) =>
                {
                    if (!localSuccess)
                    {
                        Kilogger.Warn("DATAMANAGER :: LOCAL SAVE FAILED");
                    }
                    
                    if (reportAchivements) MissionsAndAchievementsManager.Instance.ReportAchievements();
                    if (callback != null)
                    {
                        callback(localSuccess);
                    }
                });
            }
            catch (Exception e)
            {
                Kilogger.Warn(e);
                Kilogger.Warn("DATAMANAGER :: LOCAL SAVE FAILED");
                callback?.Invoke(false);
            }
        }

        public void ResetSave()
        {
            // keepIAP is true, so purchased skins survive the reset. The new content is only in
            // memory until SaveGame writes it.
            Save.CopyContent(settings.defaultSave, true);
        }
    }

    [CreateAssetMenu(menuName = "Services/Save Service data")]
    public class SaveServiceData : ServiceSettings
    {
        public GlobalData defaultGlobalData;
        public Save defaultSave;
        public List<string> saveVersions;
    }
}
